/*
 * Console driver that takes a serial port name, probes a fixed set of station addresses and reads
 * each found sensor's information and user calibration. It then logs datalogs from every sensor
 * through a DataStore until a round count or a timeout is reached. Finally it opens a tabbed
 * window of property grids for the first sensor. The Controller is shared by all three steps, and
 * the devices it found in the first step drive the other two.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BitMap.Protocol;
using LanroNo.DataModel;
using LanroNo.Protocol;

namespace LanroNo.Example
{
    /// <summary>
    /// Finds the sensors on a serial bus, logs a few rounds of their readings to .xlsx, then shows
    /// the first sensor's maps in property grids.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The reading columns the DataStore receives; the same list is used for every sensor's
        /// table.
        /// </summary>
        static readonly string[] Channels = { "Gas1_Reading", "Gas1_Sig", "Gas2_Reading", "Gas2_Sig", "Gas3_Reading", "Gas3_Sig", "Gas4_Reading", "Gas4_Sig", "Det_Temp", "AirPressure" };
        /// <summary>
        /// Logging stops after this many DatalogsCollectedEvent calls, or after 60 seconds if those
        /// come first.
        /// </summary>
        const int Rounds = 5;

        [STAThread]
        static void Main(string[] args)
        {
            // XmlConfigurator.Configure() reads log4net settings from the application's config
            // file; it must run before the controller starts logging.
            log4net.Config.XmlConfigurator.Configure();
            if (args.Length != 1)
            {
                Console.WriteLine("usage: LanroNo.Example.exe SERIAL-PORT");
                return;
            }

            Controller controller = new Controller();
            // 9600 baud; parity, data bits and stop bits stay at SerialPort's defaults of none, 8
            // and 1.
            controller.SerialDevice = new SerialPort(args[0], 9600);
            // Only stations 1 to 4 are probed, and Devices holds those that answered.
            controller.AcquireSensor(new[] { 1, 2, 3, 4 });
            if (controller.Devices.Count == 0)
            {
                Console.WriteLine("No sensor answered on " + args[0]);
                return;
            }

            // Built before the sensors are read: a map's rows show and hide for its whole type,
            // and the sensors' maps must have the last word.
            LarkBitmap bitmap = new LarkBitmap(false);
            Dictionary<string, LarkCalibration> calibrations = new Dictionary<string, LarkCalibration>();
            foreach (LarkDevice device in controller.Devices)
            {
                LarkMain info = device.DeviceInfo;
                controller.GetSensorInformation(device.SerialNumber, ref info);
                LarkCalibration calibration = new LarkCalibration(false);
                controller.GetUserCalibrationData(device.SerialNumber, ref calibration);
                // Kept by serial so the calibration window for the first sensor can be shown later
                // without reading it again.
                calibrations[device.SerialNumber] = calibration;
                SimpleLarkGas[] gases = { info.Gas1, info.Gas2, info.Gas3, info.Gas4 };
                Console.WriteLine("Sensor {0} at address {1}: {2}", device.SerialNumber, device.Address,
                    string.Join(", ", gases.Select(g => g.ToString()).Where(g => g != "")));
            }

            string file = LogRounds(controller);
            Console.WriteLine("Wrote {0} rounds to {1}", Rounds, file);

            LarkDevice first = controller.Devices[0];
            bitmap.Main = first.DeviceInfo;
            Application.EnableVisualStyles();
            // Application.Run blocks until the window is closed, so Main ends only then.
            Application.Run(MapWindow(first.SerialNumber, bitmap, calibrations[first.SerialNumber]));
        }

        /// <summary>Polls every sensor found and keeps each bundle in a DataStore; returns the .xlsx written.</summary>
        static string LogRounds(Controller controller)
        {
            DataStore store = new DataStore(1);
            store.ChannelNames = Channels;
            string[] serials = controller.Devices.Select(d => d.SerialNumber).ToArray();
            foreach (string serial in serials)
                store.AddTable(serial);
            store.CreatePRMTables(serials);
            store.ExcelFilePath = store.NewExcelFile();

            int rounds = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            // Each call counts as one round; the fifth call releases the wait below.
            controller.DatalogsCollectedEvent += (rec, time, datalogs) =>
            {
                foreach (Datalog datalog in datalogs)
                    store.Store(rec, time, controller.GetSNFromAddress(datalog.Address), datalog);
                store.Store2(rec, time, ref controller, datalogs);
                if (++rounds == Rounds)
                    done.Set();
            };
            // Every found sensor is activated before polling starts.
            foreach (string serial in serials)
                controller.SNActivated(serial);
            controller.QueryDatalogStarted();
            // Waits for Rounds callbacks or 60 seconds, whichever comes first; polling stops
            // either way, and the export follows the stop.
            done.WaitOne(TimeSpan.FromSeconds(60));
            controller.DatalogStop();
            store.Export();
            return store.ExcelFilePath;
        }

        static Form MapWindow(string serial, LarkBitmap bitmap, LarkCalibration calibration)
        {
            Form form = new Form { Text = "Sensor " + serial, Width = 800, Height = 700 };
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            AddGrid(tabs, "Sensor", bitmap.Main);
            AddGrid(tabs, "User Calibration", calibration);
            LarkGas[] gases = { bitmap.Gas1, bitmap.Gas2, bitmap.Gas3, bitmap.Gas4 };
            for (int i = 0; i < gases.Length; i++)
                AddGrid(tabs, "Gas " + (i + 1), gases[i]).PropertyValueChanged += gases[i].PropertyValueChanged;
            form.Controls.Add(tabs);
            return form;
        }

        static PropertyGrid AddGrid(TabControl tabs, string title, object selected)
        {
            PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = selected };
            TabPage page = new TabPage(title);
            page.Controls.Add(grid);
            tabs.TabPages.Add(page);
            return grid;
        }
    }
}
