/*
 * Keeps acquired readings in three DataSets. store has one table per serial number and keeps a
 * rolling window of recent rows. prmstore has one table per channel, with one column per serial
 * number. store4Excel accumulates rows until they are written to an Excel file. Each Store call
 * appends to store and copies the row into store4Excel under a lock. Every RecordToSave records it
 * raises AutoSaveEvent, and SaveData snapshots and clears store4Excel, then writes the snapshot on
 * a background thread through ExcelOp. ChannelNames must be set before ChannelStatus, AddTable,
 * CreatePRMTables, Store or Store2, because all of them index channelNames.
 */
namespace LanroNo.DataModel
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;
    using LanroNo.Logger;
    using LanroNo.Protocol;

    public class DataStore
    {
        private Dictionary<string, bool> channelStatusMap;

        public int InstanceNumber;

        /// <summary>
        /// Size of the rolling window in each store and prmstore table. Adding row 61 removes the
        /// oldest row.
        /// </summary>
        private const int MaxRow = 60;

        private const int RecordToSave = 600;

        /// <summary>
        /// 2196 * 30 = 65880 records are written to one Excel file before a new file is started.
        /// The count covers Store calls across all tables.
        /// </summary>
        private const int MaxRecord = 2196 * 30;

        private string[] channelNames = new string[] { };

        private bool[] channelStatus = new bool[] { };

        private int recordNumber;

        private DataSet store;

        private DataSet prmstore;

        private DataSet store4Excel;

        private ExcelOp excelop;

        public const int DAQDURATIONTOEXTEND = 4;

        public event DataSavedEventHandler DataSavedEvent;

        public event DAQDurationExtendingEventHandler DAQDurationExtendingEvent;

        public event AutoSaveEventHandler AutoSaveEvent;

        public int TableCount { get => this.store.Tables.Count; }        

        public string[] ChannelNames
        {
            set
            {
                this.channelNames = value;
            }
        }

        public Dictionary<string, bool> ChannelStatus
        {
            set
            {
                this.channelStatusMap = value;
                this.excelop.ChannelStatus = value;

                // Filled in channelNames order. Every channel name must be a key in the map, and
                // the map must have at least as many entries as there are names, or this loop
                // throws.
                this.channelStatus = new bool[this.channelStatusMap.Count];
                for (int i = 0; i < this.channelNames.Length; ++i)
                {
                    this.channelStatus[i] = this.channelStatusMap[this.channelNames[i]];
                }
            }
        }

        public string ExcelFilePath { get; set; }

        public DataStore(int instanceNumber)
        {
            this.store = new DataSet("BlueSky2");
            this.prmstore = new DataSet("BlueSky2PRM");
            this.store4Excel = new DataSet("BlueSky2Excel");
            this.recordNumber = 0;
            this.InstanceNumber = instanceNumber;

            // SaveData is subscribed here, so every AutoSaveEvent raised in Store triggers a save.
            this.AutoSaveEvent += SaveData;
            this.excelop = new ExcelOp();
            this.excelop.SerializeFinishedEvent +=() =>
            {
                this.DataSavedEvent();
            };

            // Empty handlers are attached so that the events always have a subscriber and raising
            // them never meets a null delegate.
            DataSavedEvent += () =>
			{
			};
            DAQDurationExtendingEvent += (extend) =>
			{
			};			
        }

        public void RemoveAllTables()
        {
            this.store.Tables.Clear();
            this.prmstore.Tables.Clear();
            this.store4Excel.Tables.Clear();
            this.recordNumber = 0;
            this.ExcelFilePath = null;
        }

        public void SaveData()
        {            
            // The file and the pending rows are taken when the save is asked for, so a save asked
            // for at the rollover writes them to the file that was current then.
            string file = this.ExcelFilePath;
            // With no path set, nothing is copied or cleared, so rows keep accumulating in
            // store4Excel until a path is set.
            if (string.IsNullOrEmpty(file))
                return;
            DataSet ds = null;

            // Copying and clearing happen under the same lock that Store uses, so no row is added
            // between the copy and the clear and then lost.
            lock (this.store4Excel)
            {
                ds = this.store4Excel.Copy();
                foreach (var table in this.store4Excel.Tables)
                {
                    (table as DataTable).Rows.Clear();
                }
            }
            // Runs as a background thread, so a save still in progress does not keep the process
            // alive at exit.
            new Thread(() => ThreadSave(file, ds)) { IsBackground = true }.Start();
        }

        private void ThreadSave(string file, DataSet ds)
        {
            DateTime start = DateTime.Now;
            try
            {
                this.excelop.Serialize(file, ds, true);
                ds.Clear();

                int tic = (int)(DateTime.Now - start).TotalMilliseconds;
                LogHelper.WriteLog(this.GetType(), string.Format("ThreadSave: {0} ms.", tic));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex);
            }
        }        

        public void AddTable(string tableName)
        {
            try
            {
                if (!this.store.Tables.Contains(tableName))
                {
                    DataTable dtable = new DataTable(tableName);                    
                    // Every data table starts with REC, DATE and TIME, followed by one Int32
                    // column per channel that defaults to 0.
                    dtable.Columns.Add(new DataColumn("REC", Type.GetType("System.Int32")));
                    dtable.Columns.Add(new DataColumn("DATE", Type.GetType("System.String")));
                    dtable.Columns.Add(new DataColumn("TIME", Type.GetType("System.String")));

                    for (int i = 0; i < this.channelNames.Length; ++i)
                    {
                        dtable.Columns.Add(new DataColumn(channelNames[i], Type.GetType("System.Int32")) { DefaultValue = 0 });
                    }
                    this.store.Tables.Add(dtable);

                    // The clone has the same schema but no rows, so the Excel copy starts empty.
                    DataTable dt4excel = dtable.Clone();
                    this.store4Excel.Tables.Add(dt4excel);

                    // Once there are four or more tables, each new table raises the event with
                    // true again.
                    if (this.store.Tables.Count >= DAQDURATIONTOEXTEND)
                    {
                        DAQDurationExtendingEvent(true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex);
                // A failure here writes out all collected data and clears every table.
                this.Export(); 
            }
        }

        public void CreatePRMTables(string[] names)
        {
            this.prmstore.Tables.Clear();
            // Tables are named by channel and columns by the given names. A duplicate name throws
            // DuplicateNameException, which the empty catch swallows, so only the first occurrence
            // is kept.
            foreach (string tname in this.channelNames)
            {
                DataTable dtable = new DataTable(tname);
                dtable.Columns.Add(new DataColumn("REC", Type.GetType("System.Int32")));
                dtable.Columns.Add(new DataColumn("DATE", Type.GetType("System.String")));
                dtable.Columns.Add(new DataColumn("TIME", Type.GetType("System.String")));

                foreach (string cname in names)
                {
                    try
                    {
                        dtable.Columns.Add(new DataColumn(cname, Type.GetType("System.Int32")) { DefaultValue = 0 });
                    }
                    catch { }
                }
                this.prmstore.Tables.Add(dtable);
            }
        }        

        public DataTable GetDataTable2(string tableName)
        {
            return this.prmstore.Tables[tableName];
        }

        public DataTable GetDataTable(string tableName)
        {
            return this.store.Tables[tableName];
        }

        public Datalog Store(int rec, DateTime dt, string serialNumber, Datalog data)
        {
            // The table must already exist through AddTable, and channelNames must hold at least
            // 10 entries for the indexing below.
            DataTable dtable = this.store.Tables[serialNumber];
            
            DataRow row = dtable.NewRow();
            row["REC"] = rec;
            row["DATE"] = string.Format("{0}", dt.ToString("yyyy/MM/dd"));
            row["TIME"] = string.Format("{0}", dt.ToString("HH:mm:ss.fff"));
            row[this.channelNames[0]] = data.Gas1_Reading;
            row[this.channelNames[1]] = data.Gas1_Sig;
            row[this.channelNames[2]] = data.Gas2_Reading;
            row[this.channelNames[3]] = data.Gas2_Sig;
            row[this.channelNames[4]] = data.Gas3_Reading;
            row[this.channelNames[5]] = data.Gas3_Sig;
            row[this.channelNames[6]] = data.Gas4_Reading;
            row[this.channelNames[7]] = data.Gas4_Sig;
            row[this.channelNames[8]] = data.Det_Temp;
            row[this.channelNames[9]] = data.AirPressure;
            dtable.Rows.Add(row);

            if (dtable.Rows.Count > DataStore.MaxRow)
            {
                // RemoveAt removes the oldest row outright, so no deleted row is left in the
                // table.
                dtable.Rows.RemoveAt(0);
            }

            // Keeps a copy of data for serializing to Excel.
            lock (this.store4Excel)
            {
                // Rows are copied cell by cell because a DataRow cannot belong to two tables.
                DataTable dtable2 = this.store4Excel.Tables[serialNumber];
                DataRow temprow = dtable2.NewRow();
                for (int i = 0; i < row.ItemArray.Length; ++i)
                {
                    temprow[i] = row[i];
                }
                dtable2.Rows.Add(temprow);
            }

            this.recordNumber++;
            // On record 65881, this saves the pending rows to the current file, switches to a new
            // timestamped file and resets the count.
            if (this.recordNumber > DataStore.MaxRecord)
            {
                this.AutoSaveEvent();
                this.ExcelFilePath = NewExcelFile();
                this.recordNumber = 0;
            }
            // Because the count was just reset to 0, this check also fires on the rollover record,
            // so a second save to the new file follows at once. Otherwise it fires on every 600th
            // record.
            if (this.recordNumber % DataStore.RecordToSave == 0)
            {
                this.AutoSaveEvent();
            }

            return data.Clone();
        }

        public void Store2(int rec, DateTime dt, ref Controller ctrl, List<Datalog> datalogs)
        {
            foreach (string prm in this.channelNames)
            {
                DataTable dtable = this.prmstore.Tables[prm];

                DataRow row = dtable.NewRow();
                row["REC"] = rec;
                row["DATE"] = string.Format("{0}", dt.ToString("yyyy/MM/dd"));
                row["TIME"] = string.Format("{0}", dt.ToString("HH:mm:ss.fff"));
                
                foreach(Datalog datalog in datalogs)
                {
                    // The serial number found for the address must be one of the names passed to
                    // CreatePRMTables, or the row indexer throws.
                    string sn = ctrl.GetSNFromAddress(datalog.Address);
                    row[sn] = datalog.GetValue(prm);                   
                }
                
                dtable.Rows.Add(row);

                if (dtable.Rows.Count > DataStore.MaxRow)
                {
                    dtable.Rows.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Unlike SaveData, this serializes synchronously on the caller's thread and then clears
        /// every DataSet and the record count.
        /// </summary>
        public void Export()
        {
            if (string.IsNullOrEmpty(this.ExcelFilePath))
            {
                this.ExcelFilePath = NewExcelFile();
            }

            this.excelop.Serialize(this.ExcelFilePath, this.store4Excel, true);
            this.ClearData();
        }

        public string NewExcelFile()
        {
            DateTime now = DateTime.Now;

            // Produces BaseDirectory followed by Datalogs\Datalog YYYY-MM-DD hh-mm-ss.xlsx with
            // zero-padded fields, so two calls within the same second give the same name.
            return AppDomain.CurrentDomain.BaseDirectory
                        + "Datalogs\\"
                        + string.Format("Datalog {0:0000}-{1:00}-{2:00} {3:00}-{4:00}-{5:00}.xlsx", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        }

        private void ClearData()
        {
            foreach(DataTable dt in this.store.Tables)
            {
                dt.Rows.Clear();
            }
            foreach (DataTable dt in this.prmstore.Tables)
            {
                dt.Rows.Clear();
            }
            foreach (DataTable dt in this.store4Excel.Tables)
            {
                dt.Rows.Clear();
            }

            this.recordNumber = 0;
        }
    }
}
