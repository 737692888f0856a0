/*
 * Tests the storage side fed by datalogs: DataStore's per-sensor and per-parameter tables, its
 * Excel export, autosave and file rollover, AutoSaveThread's SQLite copy, the lookup-table
 * workbook round trip, SampleResult averaging and the lookup helpers. Log builds datalogs offline
 * from a 24-word block, so each channel's value is an offset from one chosen reading. Only the
 * first test uses the bus, to hand Store2 a connected Controller. Files go to fresh temporary
 * paths or to the test base directory, and every wait on a save is a bounded loop or timeout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using LanroNo.DataModel;
using LanroNo.Protocol;
using Xunit;

namespace LanroNo.Tests
{
    public class DataModelTests : IClassFixture<SensorBusFixture>
    {
        const string First = "1010002000011801", Second = "1010002000021801";
        /// <summary>
        /// Ten channel names shared by the stores below; the export leaves out any channel switched
        /// off in ChannelStatus.
        /// </summary>
        static readonly string[] Channels = { "Gas1_Reading", "Gas1_Sig", "Gas2_Reading", "Gas2_Sig", "Gas3_Reading", "Gas3_Sig", "Gas4_Reading", "Gas4_Sig", "Det_Temp", "AirPressure" };
        readonly SensorBusFixture bus;

        public DataModelTests(SensorBusFixture bus) { this.bus = bus; }

        /// <summary>
        /// Word i of the block holds reading + i. The asserts read Det_Temp as word 0, AirPressure
        /// as word 2 and Gas1_Reading as word 8, so Log(2, 5061) gives 5061, 5063 and 5069.
        /// </summary>
        static Datalog Log(int address, int reading)
        {
            Datalog log = new Datalog { Address = address };
            log.Decoding(MapTests.Block(Enumerable.Range(0, 24).Select(i => (object)(uint)(reading + i)).ToArray()));
            return log;
        }

        static DataStore NewStore()
        {
            DataStore store = new DataStore(1);
            store.ChannelNames = Channels;
            store.AddTable(First);
            store.AddTable(Second);
            return store;
        }

        static DataTable Sheet(string file, string name)
        {
            return new ExcelOp().DeSerialize(file).Tables[name];
        }

        static string TempXlsx()
        {
            return Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid(), "log.xlsx");
        }

        [Fact]
        public void StoreKeepsTheNewestSixtyRowsPerSensorAndPerParameter()
        {
            Controller controller = bus.Connect(1, 2);
            controller.DatalogStop();
            DataStore store = NewStore();
            store.CreatePRMTables(new[] { First, Second });
            // Feeds 61 records per sensor into both the per-sensor tables (Store) and the
            // per-parameter tables (Store2).
            for (int rec = 1; rec <= 61; rec++)
            {
                store.Store(rec, DateTime.Now, First, Log(1, 1000 + rec));
                store.Store(rec, DateTime.Now, Second, Log(2, 5000 + rec));
                store.Store2(rec, DateTime.Now, ref controller, new List<Datalog> { Log(1, 1000 + rec), Log(2, 5000 + rec) });
            }

            DataTable second = store.GetDataTable(Second);
            // One record over the limit of 60: the oldest row, REC 1, is gone and the last row is
            // REC 61.
            Assert.Equal(60, second.Rows.Count);
            Assert.Equal(2, second.Rows[0]["REC"]);
            Assert.Equal(5061 + 8, second.Rows[59]["Gas1_Reading"]);
            Assert.Equal(5061, second.Rows[59]["Det_Temp"]);
            DataTable airPressure = store.GetDataTable2("AirPressure");
            Assert.Equal(60, airPressure.Rows.Count);
            // The per-parameter table has one column per serial, filled from both datalogs of the
            // same Store2 call.
            Assert.Equal(1061 + 2, airPressure.Rows[59][First]);
            Assert.Equal(5061 + 2, airPressure.Rows[59][Second]);
        }

        [Fact]
        public void ExportAndAutosaveWriteEveryStoredRowToItsSensorsSheet()
        {
            DataStore store = NewStore();
            store.ChannelStatus = Channels.ToDictionary(c => c, c => c != "Gas4_Sig");
            store.ExcelFilePath = TempXlsx();
            for (int rec = 1; rec <= 61; rec++)
                store.Store(rec, DateTime.Now, First, Log(1, rec));
            // Export writes all 61 rows, though the in-memory table keeps 60; REC comes back from
            // the sheet as text.
            store.Export();
            DataTable exported = Sheet(store.ExcelFilePath, First);
            Assert.Equal(61, exported.Rows.Count);
            Assert.Equal("61", exported.Rows[60]["REC"]);
            Assert.False(exported.Columns.Contains("Gas4_Sig"));
            // A sheet exists for every added table, even one with no rows stored.
            Assert.Equal(0, Sheet(store.ExcelFilePath, Second).Rows.Count);

            ManualResetEvent saved = new ManualResetEvent(false);
            store.DataSavedEvent += () => saved.Set();
            for (int rec = 1; rec < 600; rec++)
                store.Store(rec, DateTime.Now, Second, Log(2, rec));
            // 599 stores for Second raise no save within 300 ms; the store of REC 600 does, and
            // the 20 s wait bounds how long that may take.
            Assert.False(saved.WaitOne(300));
            store.Store(600, DateTime.Now, First, Log(1, 600));
            Assert.True(saved.WaitOne(20000));
            Thread.Sleep(200);
            // First's sheet now holds the 61 exported rows plus REC 600, and Second's holds all
            // 599 of its rows.
            Assert.Equal(62, Sheet(store.ExcelFilePath, First).Rows.Count);
            Assert.Equal(599, Sheet(store.ExcelFilePath, Second).Rows.Count);
        }

        [Fact]
        public void RolloverWritesThePendingRowsToTheOldFile()
        {
            DataStore store = new DataStore(2);
            store.ChannelNames = Channels;
            store.AddTable(First);
            Datalog log = Log(1, 7);
            int saves = 0;
            store.DataSavedEvent += () => Interlocked.Increment(ref saves);
            string old = TempXlsx();
            for (int rec = 1; rec <= 65880; rec++)
            {
                // The path is set only at REC 65300, yet every stored row up to 65881 is expected
                // in that file.
                if (rec == 65300)
                    store.ExcelFilePath = old;
                store.Store(rec, DateTime.Now, First, log);
            }
            // Allows up to 20 s for the first save, then makes the 65881st store and allows up to
            // 20 s more until three saves in all.
            for (int i = 0; i < 200 && saves < 1; i++) Thread.Sleep(100);
            store.Store(65881, DateTime.Now, First, log);
            for (int i = 0; i < 200 && saves < 3; i++) Thread.Sleep(100);

            // The store moves to a new file whose sheet starts empty, while the old file holds
            // every row, including the one stored after the first save.
            Assert.NotEqual(old, store.ExcelFilePath);
            DataTable rows = Sheet(old, First);
            Assert.Equal(65881, rows.Rows.Count);
            Assert.Equal("65881", rows.Rows[rows.Rows.Count - 1]["REC"]);
            Assert.Equal(0, Sheet(store.ExcelFilePath, First).Rows.Count);
        }

        [Fact]
        public void AutoSaveThreadPutsTheLastRowsOfEachTableIntoSqlite()
        {
            DataSet data = new DataSet();
            foreach (string sn in new[] { First, Second })
            {
                DataTable table = data.Tables.Add(sn);
                table.Columns.Add("REC", typeof(int));
                table.Columns.Add("TIME", typeof(string));
                for (int rec = 1; rec <= 5; rec++)
                    table.Rows.Add(rec, "10:00:0" + rec);
            }
            // Instance number 7 gives the database name autosave-Instance7.db in the test base
            // directory.
            AutoSaveThread autosave = new AutoSaveThread(ref data, 7);
            autosave.CreateTables();
            // Save(2) keeps the last two rows of each table, REC 4 and 5 of rows 1 to 5.
            autosave.Save(2);

            string db = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "autosave-Instance7.db");
            List<string> saved = new List<string>();
            // Polls for up to 100 × 100 ms = 10 s, rereading both tables each time until four rows
            // are seen.
            for (int i = 0; i < 100 && saved.Count < 4; i++)
            {
                Thread.Sleep(100);
                saved.Clear();
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + db))
                {
                    connection.Open();
                    foreach (string sn in new[] { First, Second })
                        using (SQLiteCommand query = new SQLiteCommand("SELECT REC, TIME FROM '" + sn + "' ORDER BY REC", connection))
                        using (SQLiteDataReader reader = query.ExecuteReader())
                            while (reader.Read())
                                saved.Add(sn + ":" + reader.GetInt32(0) + " " + reader.GetString(1));
                }
            }
            Assert.Equal(new[] { First + ":4 10:00:04", First + ":5 10:00:05", Second + ":4 10:00:04", Second + ":5 10:00:05" }, saved);

            // Creating the tables again keeps the old database as a backup.
            string dir = Path.GetDirectoryName(db);
            // Backups left by earlier runs are removed so that Single below sees only the one this
            // CreateTables makes.
            foreach (string old in Directory.GetFiles(dir, "autosave-Instance7-*"))
                File.Delete(old);
            new AutoSaveThread(ref data, 7).CreateTables();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Directory.GetFiles(dir, "autosave-Instance7-*-Backup.db").Single()))
            {
                connection.Open();
                // The backup keeps Second's two saved rows.
                using (SQLiteCommand query = new SQLiteCommand("SELECT COUNT(*) FROM '" + Second + "'", connection))
                    Assert.Equal(2L, query.ExecuteScalar());
            }
        }

        [Fact]
        public void LookupTablesGoToAWorkbookAndBackIntoTheModel()
        {
            Sensor sensor = new Sensor(First);
            sensor.SampleModel.DAQChamberTempLookupTable.SetValue(2, 0, 29815);
            sensor.SampleModel.ConcentrationVector[1].SetValue(0, 4, 500);
            sensor.SampleModel.DetLookupTable[1].SetValue(3, 4, 123456);
            sensor.SampleModel.BLookupTable[3].SetValue(7, 19, 42);
            DataSet data = new DataSet();
            data.Tables.Add(sensor.GetDataTable());

            ExcelInterOp interop = new ExcelInterOp();
            string created = null;
            interop.NewExcelFileCreatedEvent += file => created = file;
            // With a null path the instance picks the file itself and reports its name through
            // NewExcelFileCreatedEvent.
            interop.GenerateSamplingSheets(data, null);
            Assert.Contains("DAQ Lookup Table", created);
            // Instances with no subscribers write and read as well.
            string copy = Path.Combine(Path.GetDirectoryName(created), Guid.NewGuid() + ".xlsx");
            new ExcelInterOp().GenerateSamplingSheets(data, copy);

            Sensor read = new Sensor(First);
            // The workbook read back fills a fresh model; the four cells set above are checked,
            // plus one that was never set.
            read.DataTableToModel(interop.RetrieveDataSet(copy).Tables[First]);
            Assert.Equal(29815u, read.SampleModel.DAQChamberTempLookupTable.GetValue(2, 0));
            Assert.Equal(500u, read.SampleModel.ConcentrationVector[1].GetValue(0, 4));
            Assert.Equal(123456u, read.SampleModel.DetLookupTable[1].GetValue(3, 4));
            Assert.Equal(42u, read.SampleModel.BLookupTable[3].GetValue(7, 19));
            // A cell that was never set reads uint.MaxValue after the round trip.
            Assert.Equal(uint.MaxValue, read.SampleModel.RefLookupTable[0].GetValue(0, 0));
        }

        [Fact]
        public void SampleResultAveragesUntilItsDurationThenStops()
        {
            SampleResult sample = new SampleResult(First, "Gas1", 29815, 500) { Duration = 3 };
            uint[] finished = null;
            sample.SampleFinishingEvent += (det, reference) => finished = new[] { det, reference };
            // With Duration 3, the third set finishes the sample, and the event gets det (19996 +
            // 19998 + 20000) / 3 = 19998 and reference 24998.
            sample.CountNewSet(19996, 24996, 2950, 3010);
            sample.CountNewSet(19998, 24998, 2951, 3011);
            Assert.Null(finished);
            sample.CountNewSet(20000, 25000, 2952, 3012);
            // A set after the finish leaves the reported result unchanged.
            sample.CountNewSet(999, 999, 0, 0);

            Assert.Equal(new uint[] { 19998, 24998 }, finished);
            Assert.True(sample.IsFinished);
            // LampTemp is the fourth value of the last set counted, 3012, not the average 3011.
            Assert.Equal(3012u, sample.LampTemp);
            Assert.Equal(799983u, sample.BAverage);
        }

        [Fact]
        public void LookupHelpersFindAndConvertValues()
        {
            LookupTableAbstract table = new LookupTableAbstract(8, 20);
            table.SetValue(3, 5, 77);
            // Find gives the cell as {second index, first index}; a value that is not present
            // gives 0xFF, 0xFF.
            Assert.Equal(new byte[] { 5, 3 }, table.Find(77));
            Assert.Equal(new byte[] { 0xff, 0xff }, table.Find(78));
            // Each walk over the table starts again at its first cell.
            Assert.Equal(77u, table.Cast<uint>().ElementAt(43));
            Assert.Equal(160, table.Cast<uint>().Count());
            // ToBytes puts the most significant byte first.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new LookupNode(0x01020304).ToBytes());
            // Text that is not a number gives 0.
            Assert.Equal(0u, new LookupNode("x").Value);
            Assert.Equal(new byte[] { 0x6A, 0xA4 }, Temp.DefaultTemp.ToBytes());
            Assert.Equal(0, new Temp("70000").Value);
        }
    }
}
