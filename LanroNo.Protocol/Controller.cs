/*
 * Drives Modbus RTU gas sensors over one serial port. It finds the sensors, polls their datalogs
 * on a timer, reads their configuration and calibration blocks, and writes calibration and heater
 * commands. AcquireSensor reads each address's header, raises SNConnectedEvent so that SNConnected
 * records a LarkDevice, and fills the SNS map that later lookups by serial number depend on.
 * SNActivated and SNDeactivated choose the addresses that take part in polling, and
 * QueryDatalogStarted then arms a timer whose ticks poll one chosen address at a time.
 * DatalogReceived gathers one reading per chosen address and raises DatalogsCollectedEvent with
 * the bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using BitMap.Protocol;
using LanroNo.Modbus;
using LanroNo.Modbus.Converters;
using System.Runtime.InteropServices;
using LanroNo.Modbus.DataTypes;
using LanroNo.Modbus.Streams;
using System.IO;
using System.Diagnostics;
using System.Timers;

namespace LanroNo.Protocol
{
    /// <summary>
    /// All sessions share the single serialdevice. Every public method that talks to a sensor first
    /// calls Start to open the port, then builds its own ModbusRtuSession for the target address.
    /// </summary>
    public class Controller
    {
        /// <summary>
        /// Timestamp of the last completed bundle, passed to DatalogsCollectedEvent along with the
        /// counter.
        /// </summary>
        private DateTime datalogDateTime;

        /// <summary>
        /// Counts completed bundles. It is static, so every Controller instance shares it, and
        /// ClearAll or ResetREC on any instance resets it for all.
        /// </summary>
        private static int datalogRec = 0;
        /// <summary>
        /// Tick period of the sampling timer in ms. It only sets how often the elapsed-time check
        /// runs, not how often a device is polled.
        /// </summary>
        private static int TimerInterval = 10;
        /// <summary>
        /// Read timeout in ms for every SerialStream built here, so a silent sensor fails a request
        /// after about half a second.
        /// </summary>
        private static int SessionTimeout = 500;

        /// <summary>
        /// Created once in the constructor and never replaced; the SerialDevice setter copies
        /// settings into it instead.
        /// </summary>
        private SerialPort serialdevice;
        /// <summary>
        /// Readings gathered for the current round, at most one per chosen address, cleared after
        /// each bundle is raised.
        /// </summary>
        private List<Datalog> datalogs = new List<Datalog>(20);

        /// <summary>
        /// Maps Modbus address to full serial number. Only AcquireSensor adds to it, so every
        /// lookup by serial number needs a prior acquisition.
        /// </summary>
        private Dictionary<int, string> SNS = new Dictionary<int, string>(20);
        /// <summary>
        /// Discovered sensors, one per distinct serial number, appended by SNConnected.
        /// </summary>
        public List<LarkDevice> Devices = new List<LarkDevice>(20);

        /// <summary>
        /// Chosen addresses. Their order sets the polling rotation and the positions GetSNFromIndex
        /// uses, and their count sets how many readings make a bundle.
        /// </summary>
        List<int> addresses = new List<int>(20);

        /// <summary>
        /// Reply layout for the 32-register header read: a Modbus byte count followed by 64 data
        /// bytes (32 registers × 2). Pack = 1 keeps the fields with no padding between them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ResponseFunc04Header
        {
            /// <summary>
            /// Byte count reported by the sensor. Only this many bytes of value are copied into the
            /// MemoryStream for decoding.
            /// </summary>
            public byte numberOfBytes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64), Endian(Endianness.Little)]
            public byte[] value;
        }

        /// <summary>
        /// Reply layout for one 42-register gas channel block, 84 data bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ResponseFunc04Gas
        {
            public byte numberOfBytes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 84), Endian(Endianness.Little)]
            public byte[] value;
        }

        /// <summary>
        /// Reply layout for the 48-register datalog read at 0x0500, 96 data bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ResponseFunc04Datalog
        {
            public byte numberOfBytes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 96), Endian(Endianness.Little)]
            public byte[] value;
        }

        /// <summary>
        /// Reply layout for one 84-register user calibration block, 168 data bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ResponseFunc04Calibration
        {
            public byte numberOfBytes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 168), Endian(Endianness.Little)]
            public byte[] value;
        }

        /// <summary>
        /// Reply layout for a single status register. value[0] is the high byte and value[1] the
        /// low byte, as ZeroCalibrate combines them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ResponseFunc04Status
        {
            public byte numberOfBytes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2), Endian(Endianness.Little)]
            public byte[] value;
        }

        /// <summary>
        /// Echo of a function 06 single-register write: the register written and the value stored.
        /// HeatOnOff compares both against its request.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct ResponseFunc06
        {
            [Endian(Endianness.Little)]
            public short RegisterAddress;
            [Endian(Endianness.Little)]
            public ushort value;
        }



        /// <summary>
        /// The constructor subscribes SNConnected to this event, so raising it records the device
        /// in Devices before any outside handlers run.
        /// </summary>
        public event SNConnectedEventHandler SNConnectedEvent;
        /// <summary>
        /// The constructor subscribes DatalogReceived to this event, so each polled reading goes
        /// into the bundling logic.
        /// </summary>
        public event DatalogReceivedEventHandler DatalogReceivedEvent;
        /// <summary>
        /// Nothing in this class subscribes to this event, so a caller has to attach a handler.
        /// Without one, the invocation in DatalogReceived throws and the catch there only logs it.
        /// </summary>
        public event DatalogsCollectedEventHandler DatalogsCollectedEvent;

        /// <summary>
        /// Resets the bundle counter, the partial round and the chosen addresses. Devices and SNS
        /// are kept, so sensors found earlier can be chosen again without another acquisition.
        /// </summary>
        public void ClearAll()
        {
            datalogRec = 0;
            datalogs.Clear();
            addresses.Clear();
        }

        public SerialPort SerialDevice
        {
            get { return serialdevice; }
            // Closes the port before changing it because SerialPort does not allow PortName to
            // change while open. Afterwards the port stays closed until the next Start.
            set
            {
                if (serialdevice.IsOpen)
                {
                    serialdevice.Close();
                }

                serialdevice.PortName = value.PortName;
                serialdevice.BaudRate = value.BaudRate;
                serialdevice.DataBits = value.DataBits;
                serialdevice.Parity = value.Parity;
                serialdevice.StopBits = value.StopBits;
            }
        }

        /// <summary>
        /// A period in milliseconds (default 1000), not a frequency. QueryDatalogStarted divides it
        /// among the chosen addresses.
        /// </summary>
        public int PollingFrequency { get; set; }
        /// <summary>
        /// Per-device interval in ms, worked out from PollingFrequency at each start.
        /// </summary>
        private int pollingInterval;
        /// <summary>
        /// Set true by QueryDatalogStarted and false by DatalogStop. Nothing else here reads it, so
        /// it only reports state to callers.
        /// </summary>
        public bool Started { get; set; }
        public bool Paused { get; set; }

        /// <summary>
        /// Serializes QueryDatalogTick. System.Timers.Timer raises Elapsed on pool threads, so a
        /// slow poll would otherwise overlap the next tick on the shared port.
        /// </summary>
        private readonly object _lock = new object();

        //************************************ DAQ Thread ************************************
        private DateTime datalogSampleTime;
        /// <summary>
        /// When true, every request goes to the first address in the array passed in, and
        /// AcquireSensor makes up distinct addresses and serial numbers for the others.
        /// </summary>
        private bool bSimulator = false;
        /// <summary>
        /// Position in the addresses rotation. The tick advances it after each poll, and
        /// QueryDatalog(int[]) wraps it with a modulo.
        /// </summary>
        int index = 0;
        /// <summary>
        /// Created with the 10 ms TimerInterval. Its Elapsed handler is attached only by
        /// QueryDatalogStarted.
        /// </summary>
        Timer timer;
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public Controller()
        {
            // Default polling period: one full pass over the chosen sensors per second.
            PollingFrequency = 1000;
            serialdevice = new SerialPort();

            //datalog sampling timer
            timer = new Timer(TimerInterval);
            // These self-subscriptions must exist before AcquireSensor or polling run, since both
            // raise the events directly.
            SNConnectedEvent += new SNConnectedEventHandler(SNConnected);
            DatalogReceivedEvent += new DatalogReceivedEventHandler(DatalogReceived);
        }

        /// <summary>
        /// Opens the port only if it is closed, so repeated calls are cheap. An open failure is
        /// logged and swallowed, and the following request then fails and is logged by its caller.
        /// </summary>
        public void Start()
        {
            try
            {
                if (!serialdevice.IsOpen)
                {
                    serialdevice.Open();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex);
            }
        }

        public void QueryDatalogStarted()
        {
            // The per-device interval is the overall polling period divided across the chosen
            // addresses, with a 125 ms floor. Example: 1000 ms over 4 sensors gives 250 ms; over
            // 10 sensors 100 ms is raised to 125. PollingFrequency keeps the set period, so a restart
            // divides the same period again.
            int v = addresses.Count > 0 ? PollingFrequency / addresses.Count : PollingFrequency;
            if (v < 125)
                v = 125;
            pollingInterval = v;

            //timer
            timer.Interval = TimerInterval;
           
            datalogSampleTime = DateTime.Now;
            try
            {
                // Removing the handler before adding it keeps repeated starts from attaching
                // QueryDatalogTick twice, which would poll twice per tick. Removing a handler that
                // was never attached does nothing.
                timer.Elapsed -= QueryDatalogTick;
            }
            finally
            {
                // Restarting always begins the rotation at the first chosen address.
                index = 0;
                timer.Elapsed += QueryDatalogTick;
            }
            // Because datalogSampleTime was just set to now, the first poll happens one
            // pollingInterval after the start, not on the first tick.
            timer.Start();
            timer.Enabled = true;
            Started = true;
            Paused = false;
        }

        /// <summary>
        /// Stops the timer and closes the port but leaves the handler attached and Paused
        /// unchanged. A later QueryDatalogStarted re-arms the timer, and the next poll reopens the
        /// port through Start.
        /// </summary>
        public void DatalogStop()
        {
            try
            {
                timer.Stop();
                serialdevice.Close();
                Started = false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex);
            }
        }

        /// <summary>
        /// Polls from a snapshot of the chosen addresses. If the list is empty, the modulo in the
        /// overload throws DivideByZeroException before its own try, and it is caught and logged
        /// here.
        /// </summary>
        public void QueryDatalog()
        {
            try
            {
                QueryDatalog(addresses.ToArray());
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex);
            }
        }

        /// <summary>
        /// Polls exactly one address per call: the one at index, wrapped into range. With three
        /// addresses, index values 0, 1, 2, 3 select positions 0, 1, 2, 0.
        /// </summary>
        public void QueryDatalog(int[] iAddress)
        {
            Start();


            SerialStream serialstream = new SerialStream(this.serialdevice);
            serialstream.ReadTimeout = SessionTimeout;
            // The wrap is needed because the list can shrink through SNDeactivated while index
            // keeps growing from the tick.
            index %= iAddress.Length;
            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(serialstream), bSimulator ? iAddress[0] : iAddress[index]);

            RequestFunc04 request = new RequestFunc04();

            try
            {
                // 48 registers from 0x0500 yield the 96 bytes that ResponseFunc04Datalog expects.
                request.firstRegisterAddress = 0x0500;
                request.numberOfRegisters = 48;
                var response = session.SendRequest<ResponseFunc04Datalog>(0x04, request);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                ResponseFunc04Datalog reply = response.Data;

                Datalog datalog = new Datalog();
                // The reading is tagged with the rotated address even in simulator mode, where the
                // request itself went to the first address, so each chosen address still gets a
                // reading.
                datalog.Address = iAddress[index];
                datalog.Decoding(reply.value);

                // This call runs DatalogReceived synchronously, and possibly
                // DatalogsCollectedEvent handlers, while the tick still holds _lock.
                DatalogReceivedEvent(datalog);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex);
            }
        }

        /// <summary>
        /// Ignores a serial number that is already listed, so repeating an acquisition does not
        /// duplicate devices, and the first address seen for a serial number is kept. New devices
        /// start unchosen.
        /// </summary>
        private void SNConnected(LarkMain larkMain, int address)
        {
            foreach (LarkDevice device in Devices)
            {
                if (device.SerialNumber.Equals(larkMain.SensorSN.FullSerialNumber))
                    return;
            }
            LarkDevice newDevice = new LarkDevice();
            newDevice.SerialNumber = larkMain.SensorSN.FullSerialNumber;
            newDevice.Address = address;
            newDevice.IsChosen = false;
            newDevice.DeviceInfo = larkMain;
            Devices.Add(newDevice);
        }

        /// <summary>
        /// Marks the first device with a matching serial number as chosen and appends its address
        /// to the rotation. An unknown serial number does nothing. The new address affects the
        /// bundle size at once, but the polling interval only changes at the next
        /// QueryDatalogStarted.
        /// </summary>
        public void SNActivated(string strSerialNumber)
        {
            foreach (LarkDevice device in Devices)
            {
                if (device.SerialNumber.Equals(strSerialNumber))
                {
                    device.IsChosen = true;
                    addresses.Add(device.Address);
                    return;
                }
            }
        }

        /// <summary>
        /// List.Remove drops the first occurrence of the address. An unknown serial number leaves
        /// everything unchanged, including the partial round.
        /// </summary>
        public void SNDeactivated(string strSerialNumber)
        {
            foreach (LarkDevice device in Devices)
            {
                if (device.SerialNumber.Equals(strSerialNumber))
                {
                    device.IsChosen = false;
                    addresses.Remove(device.Address);
                    // A half-collected round is dropped, so the next round starts clean.
                    datalogs.Clear();
                    return;
                }
            }
        }

        /// <summary>
        /// Readings arrive here in polling order. A reading is kept only if its address is chosen
        /// and has no reading yet in this round.
        /// </summary>
        private void DatalogReceived(Datalog data)
        {

            if (!addresses.Contains(data.Address))
                return;

            if (DatalogAlreadyExisted(data))
                return;

            // Example with chosen addresses 5, 7 and 9: readings from 5, 5, 7 and 9 keep the first
            // 5 and ignore the second. After 9 arrives the count reaches 3, the bundle is raised
            // and the list is emptied.
            datalogs.Add(data);

            // A bundle is complete when one reading per chosen address has arrived;
            // DatalogAlreadyExisted keeps a second reading from the same address from counting
            // twice, and SNDeactivated drops a round that is half collected.
            if (datalogs.Count == addresses.Count)
            {
                datalogRec++;
                datalogDateTime = DateTime.Now;
                // Handlers get the live list, which is cleared right after they return, so a
                // handler that keeps the readings must copy them.
                lock (datalogs)
                {
                    try
                    {
                        DatalogsCollectedEvent(datalogRec, datalogDateTime, datalogs);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(this.GetType(), ex);
                    }
                }
                // The list is cleared even if a handler threw, so a failed bundle is never raised
                // again.
                datalogs.Clear();
            }
        }

        /// <summary>
        /// Linear search by address. The list holds at most one entry per chosen address, so it
        /// stays short.
        /// </summary>
        private bool DatalogAlreadyExisted(Datalog data)
        {
            int iAddress = data.Address;

            foreach (Datalog datalog in datalogs)
            {
                if (datalog.Address == iAddress)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the address was never acquired.
        /// </summary>
        public String GetSNFromAddress(int address)
        {
            if (SNS.ContainsKey(address))
                return SNS[address];
            return null;
        }

        /// <summary>
        /// Maps a position in the chosen-address list to its serial number. Any index at or beyond
        /// the count gives null.
        /// </summary>
        public String GetSNFromIndex(int index)
        {
            if (index < addresses.Count)
                return GetSNFromAddress(addresses[index]);
            return null;
        }

        /// <summary>
        /// First address whose stored serial number is equal to the argument. It returns 0 when
        /// none matches, and the calibration and information methods pass that 0 straight to their
        /// session as the slave address.
        /// </summary>
        public int GetAddressFromSN(String serialNumber)
        {
            foreach (var pair in SNS)
            {
                if (pair.Value == serialNumber)
                    return pair.Key;
            }

            return 0;
        }

        /// <summary>
        /// Example: with pollingInterval 250 the 10 ms ticks poll about every 250 ms.
        /// datalogSampleTime takes the tick's start time, so if a poll holding the lock lasts 400
        /// ms, the next tick finds more than 250 ms gone and polls at once.
        /// </summary>
        private void QueryDatalogTick(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                DateTime tickTime = DateTime.Now;
                // The timer fires every TimerInterval ms, but a device is polled only once
                // pollingInterval ms have passed since the last poll. This means each tick polls
                // at most one device, and the tick only sets the rate at which that check runs.
                if ((tickTime - datalogSampleTime).TotalMilliseconds >= pollingInterval)
                {
                    QueryDatalog();
                    // The index advances after the poll, so the next eligible tick targets the
                    // next chosen address.
                    index++;
                    datalogSampleTime = tickTime;
                }
            }
        }

        /// <summary>
        /// Only stores the period. pollingInterval is recomputed from it when QueryDatalogStarted
        /// runs next.
        /// </summary>
        public void SetDAQFrequency(int milliseconds)
        {
            PollingFrequency = milliseconds;
        }

        /// <summary>
        /// Unlike ClearAll, this keeps the chosen addresses, so polling goes on with a fresh
        /// counter and an empty round.
        /// </summary>
        public void ResetREC()
        {
            datalogRec = 0;
            datalogs.Clear();
        }

        public int GetDevicesCount()
        {
            return Devices.Count;
        }

        /// <summary>
        /// Reads the 32-register header from each address in turn and decodes it into a new
        /// LarkMain. A failure at one address is logged and the loop moves on to the next.
        /// </summary>
        public void AcquireSensor(int[] iAddress)
        {
            Start();
            SerialStream serialstream = new SerialStream(this.serialdevice);
            serialstream.ReadTimeout = SessionTimeout;

            for (int i = 0; i < iAddress.Length; i++)
            {
                ModbusRtuSession session =
                    new ModbusRtuSession(new ModbusProtocolImpl(serialstream), bSimulator ? iAddress[0] : iAddress[i]);

                RequestFunc04 request = new RequestFunc04();
                try
                {
                    request.firstRegisterAddress = 0x0000;
                    request.numberOfRegisters = 32;
                    var response = session.SendRequest<ResponseFunc04Header>(0x04, request);
                    if(response == null)
                    {
                        throw new Exception("No Response");
                    }
                    var reply = response.Data;

                    LarkMain larkMain = new LarkMain(false) { IsModbusDevice = true };
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // Only the reported byte count is copied, so a short reply does not feed
                        // the unused tail of the 64-byte array to the decoder.
                        ms.Write(reply.value, 0, reply.numberOfBytes);
                        ms.Seek(0, SeekOrigin.Begin);
                        larkMain.Serialize(ms, FileAccess.Read);
                    }

                    // In simulator mode every entry after the first gets a made-up running number,
                    // for example i = 2 gives "10002". The caller's array entry is also shifted by
                    // i, so {1, 1, 1} becomes {1, 2, 3}.
                    if (bSimulator && i != 0)
                    {
                        larkMain.SensorSN.RunningWaterNO = String.Format("{0:00000}", 10000 + i);
                        iAddress[i] = iAddress[i] + i;
                    }

                    // SNConnected runs before the map is updated. If the address is already in
                    // SNS, Dictionary.Add throws ArgumentException, which the catch logs, and the
                    // map keeps its earlier serial number.
                    SNConnectedEvent(larkMain, iAddress[i]);
                    SNS.Add(iAddress[i], larkMain.SensorSN.FullSerialNumber);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(this.GetType(), ex.Message);
                }
            }
        }

        /// <summary>
        /// Fills the caller's LarkMain in place: header first, then each gas channel the sensor map
        /// marks available. Returns false at the first failure and true only if every attempted
        /// read succeeded.
        /// </summary>
        public bool GetSensorInformation(String serialNumber, ref LarkMain larkMain)
        {
            Start();

            // The address comes from SNS, so the sensor must have been acquired before this call.
            int iAddress = GetAddressFromSN(serialNumber);
            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(new SerialStream(serialdevice) { ReadTimeout = SessionTimeout }), iAddress);

            RequestFunc04 request = new RequestFunc04();
            try
            {
                // A header failure returns false before the sensor map is decoded, so no channel
                // block is read.
                request.firstRegisterAddress = 0x0000;
                request.numberOfRegisters = 32;
                var response = session.SendRequest<ResponseFunc04Header>(0x04, request);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                var reply = response.Data;

                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(reply.value, 0, reply.numberOfBytes);
                    ms.Seek(0, SeekOrigin.Begin);
                    larkMain.IsModbusDevice = true;
                    larkMain.Serialize(ms, FileAccess.Read);
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return false;
            }

            // Each channel block is read only when its map bit is clear: the gas is present.
            // Blocks start at 0x0100 steps, one per channel, and any failure aborts the whole
            // read with false, leaving the channels before it filled in.
            try
            {
                //Function code 04 CH1
                if (larkMain.SensorMap.Bit00 == EnumAvailable.Available)
                {
                    // 42 registers fill the 84-byte gas layout. Each later channel repeats this
                    // read at the next 0x0100 step.
                    request.firstRegisterAddress = 0x0100;
                    request.numberOfRegisters = 42;
                    var response = session.SendRequest<ResponseFunc04Gas>(0x04, request);
                    if(response == null)
                    {
                         throw new Exception("No Response");
                    }
                    var reply = response.Data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(reply.value, 0, reply.numberOfBytes);
                        ms.Seek(0, SeekOrigin.Begin);
                        larkMain.Gas1.Serialize(ms, FileAccess.Read);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return false;
            }

            try
            {
                //Function code 04 CH2
                if (larkMain.SensorMap.Bit01 == EnumAvailable.Available)
                {
                    request.firstRegisterAddress = 0x0200;
                    request.numberOfRegisters = 42;
                    var response = session.SendRequest<ResponseFunc04Gas>(0x04, request);
                    if(response == null)
                    {
                         throw new Exception("No Response");
                    }
                    var reply =  response.Data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(reply.value, 0, reply.numberOfBytes);
                        ms.Seek(0, SeekOrigin.Begin);
                        larkMain.Gas2.Serialize(ms, FileAccess.Read);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return false;
            }

            try
            {
                //Function code 04 CH3
                if (larkMain.SensorMap.Bit02 == EnumAvailable.Available)
                {
                    request.firstRegisterAddress = 0x0300;
                    request.numberOfRegisters = 42;
                    var response = session.SendRequest<ResponseFunc04Gas>(0x04, request);
                    if(response == null)
                    {
                         throw new Exception("No Response");
                    }
                    var reply =  response.Data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(reply.value, 0, reply.numberOfBytes);
                        ms.Seek(0, SeekOrigin.Begin);
                        larkMain.Gas3.Serialize(ms, FileAccess.Read);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return false;
            }

            try
            {
                //Function code 04 CH4
                if (larkMain.SensorMap.Bit03 == EnumAvailable.Available)
                {
                    request.firstRegisterAddress = 0x0400;
                    request.numberOfRegisters = 42;
                    var response = session.SendRequest<ResponseFunc04Gas>(0x04, request);
                    if(response == null)
                    {
                         throw new Exception("No Response");
                    }
                    var reply =  response.Data;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(reply.value, 0, reply.numberOfBytes);
                        ms.Seek(0, SeekOrigin.Begin);
                        larkMain.Gas4.Serialize(ms, FileAccess.Read);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the 84-register calibration block for each of the four channels into
        /// larkCalibration. Each channel is tried even if earlier ones failed; failures are only
        /// logged, so the caller cannot tell which channels were filled.
        /// </summary>
        public void GetUserCalibrationData(String serialNumber, ref LarkCalibration larkCalibration)
        {
            Start();

            int iAddress = GetAddressFromSN(serialNumber);
            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(new SerialStream(serialdevice) { ReadTimeout = SessionTimeout }), iAddress);

            RequestFunc04 request = new RequestFunc04();
            try
            {
                //Function code 04 CH1
                request.firstRegisterAddress = 0x012A;
                request.numberOfRegisters = 84;
                var response = session.SendRequest<ResponseFunc04Calibration>(0x04, request);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                var reply =  response.Data;
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(reply.value, 0, reply.numberOfBytes);
                    ms.Seek(0, SeekOrigin.Begin);
                    larkCalibration.Gas1.Serialize(ms, FileAccess.Read);
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }

            try
            {
                //Function code 04 CH2
                request.firstRegisterAddress = 0x022A;
                request.numberOfRegisters = 84;
                var response = session.SendRequest<ResponseFunc04Calibration>(0x04, request);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                var reply =  response.Data;
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(reply.value, 0, reply.numberOfBytes);
                    ms.Seek(0, SeekOrigin.Begin);
                    larkCalibration.Gas2.Serialize(ms, FileAccess.Read);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }


            try
            {
                //Function code 04 CH3
                request.firstRegisterAddress = 0x032A;
                request.numberOfRegisters = 84;
                var response = session.SendRequest<ResponseFunc04Calibration>(0x04, request);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                var reply =  response.Data;
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(reply.value, 0, reply.numberOfBytes);
                    ms.Seek(0, SeekOrigin.Begin);
                    larkCalibration.Gas3.Serialize(ms, FileAccess.Read);
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }

            try
            {
                //Function code 04 CH4
                request.firstRegisterAddress = 0x042A;
                request.numberOfRegisters = 84;
                var response = session.SendRequest<ResponseFunc04Calibration>(0x04, request);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                var reply =  response.Data;
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(reply.value, 0, reply.numberOfBytes);
                    ms.Seek(0, SeekOrigin.Begin);
                    larkCalibration.Gas4.Serialize(ms, FileAccess.Read);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }

        }

        /// <summary>
        /// Writes 0x00FF to register 0x1040 + i for each selected gas, then reads a status bitmap
        /// into result. result must hold at least four entries, and gasSelection positions beyond
        /// the fourth would write to registers past 0x1043.
        /// </summary>
        public void RestoreUserCalibrationData(String serialNumber, bool[] gasSelection, ref EnumAvailable[] result)
        {
            Start();

            int iAddress = GetAddressFromSN(serialNumber);
            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(new SerialStream(serialdevice) { ReadTimeout = SessionTimeout }), iAddress);

            RequestFunc06 request = new RequestFunc06();
            for (int i = 0; i < gasSelection.Length; i++)
            {
                if (gasSelection[i])
                {
                    try
                    {
                        // Example: selecting gas 3 (i = 2) writes to 0x1042. A failed write is
                        // logged and the loop continues with the next gas.
                        request.registerAddress = (ushort)(0x1040 + i);
                        request.value = 0x00FF;
                        var response = session.SendRequest<ResponseFunc06>(0x06, request);
                        if(response == null)
                        {
                             throw new Exception("No Response");
                        }
                        ResponseFunc06 reply = response.Data;
                    LogHelper.WriteLog(this.GetType(), String.Format("Restored Sensor {0} Gas {1} Factory Calibration", serialNumber, 1 + i));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                }
            }
            try
            {
                RequestFunc04 request2 = new RequestFunc04();
                // The status read runs even if every write failed, so result can reflect the
                // device's earlier state.
                request2.firstRegisterAddress = 0x0609;
                request2.numberOfRegisters = 1;
                var response = session.SendRequest<ResponseFunc04Status>(0x04, request2);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                if (response != null)
                {
                    ResponseFunc04Status reply = response.Data;
                    // Only the low byte of the status register is decoded, and its first four bits
                    // go to result positions 0 to 3.
                    UserCalBitmap userCalBitmap = new UserCalBitmap(reply.value[1]);
                    result[0] = userCalBitmap.Bit00;
                    result[1] = userCalBitmap.Bit01;
                    result[2] = userCalBitmap.Bit02;
                    result[3] = userCalBitmap.Bit03;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }
        }

        /// <summary>
        /// For each selected gas, writes 65534 to 0x1010 + i, then reads back register 0x0600 + i
        /// into result[i]. The read-back runs even if the write failed, and entries for gases not
        /// selected are left unchanged.
        /// </summary>
        public void  ZeroCalibrate(string serialNumber, bool[] gasSelection, UserCalBitmap userCalBitmap, ref ushort[] result)
        {
            Start();

            int iAddress = GetAddressFromSN(serialNumber);
            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(new SerialStream(serialdevice) { ReadTimeout = SessionTimeout }), iAddress);
            
            RequestFunc06 request = new RequestFunc06();
            for (int i = 0; i < gasSelection.Length; i++)
            {
                if (gasSelection[i])
                {
                    request.registerAddress = (ushort)(0x1010 + i);
                    request.value = 65534;
                    try
                    {
                        var response = session.SendRequest<ResponseFunc06>(0x06, request);
                        if(response == null)
                        {
                             throw new Exception("No Response");
                        }
                        ResponseFunc06 reply = response.Data;
                        LogHelper.WriteLog(this.GetType(), String.Format("Zero Calibrate Sensor {0} Gas {1}", serialNumber, 1 + i));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                    {
                        try
                        {
                            RequestFunc04 request1 = new RequestFunc04();
                            request1.firstRegisterAddress = (ushort)(0x0600 + i);
                            request1.numberOfRegisters = 1;
                            var response = session.SendRequest<ResponseFunc04Status>(0x04, request1);
                           if(response == null)
                            {
                                 throw new Exception("No Response");
                            }
                            ResponseFunc04Status reply = response.Data;
                            // Rebuilds the 16-bit register from high and low bytes. Example: bytes
                            // 0x01 and 0x2C give 256 + 44 = 300.
                            ushort high = (ushort)(reply.value[0] * 256);
                            ushort low = reply.value[1];
                            result[i] = (ushort)(high + low);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(this.GetType(), ex.Message);
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// For each selected gas, writes the 32-bit span with one function 0x10 request of two
        /// registers, then reads back register 0x0604 + i into result[i]. A failed write is logged
        /// and the read-back still runs.
        /// </summary>
        public void SpanCalibrate(string serialNumber, bool[] gasSelection, UserCalBitmap userCalBitmap, UInt32 uSpan, ref ushort[] result)
        {
            Start();

            int iAddress = GetAddressFromSN(serialNumber);
            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(new SerialStream(serialdevice) { ReadTimeout = SessionTimeout }), iAddress);
            
            RequestFunc04 request1 = new RequestFunc04();
            RequestFunc10 request2 = new RequestFunc10();
            request2.value = new ushort[2];
            request2.numberOfRegisters = 2;
            // Two registers are four bytes, the byte count a function 0x10 request carries.
            request2.numberOfByte = (byte)(request2.numberOfRegisters * 2);
            for (int i = 0; i < gasSelection.Length; i++)
            {
                if (gasSelection[i])
                {
                    try
                    {
                        // Each gas's span registers are 10 apart: i = 0, 1, 2 give 0x1014, 0x101E
                        // and 0x1028.
                        request2.firstRegisterAddress = (ushort)(0x1014 + 10 * i);
                        // High word goes first. Example: uSpan 70000 (0x00011170) gives value[0] =
                        // 1 and value[1] = 0x1170 = 4464.
                        request2.value[0] = (ushort)(uSpan >> 16);
                        request2.value[1] = (ushort)(uSpan & 0x0000ffff);
                        var response = session.SendRequest<ResponseFunc10>(0x10, request2);
                        if(response == null)
                        {
                             throw new Exception("No Response");
                        }
                        ResponseFunc10 reply = response.Data;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                    {
                        try
                        {
                            request1.firstRegisterAddress = (ushort)(0x0604 + i);
                            request1.numberOfRegisters = 1;
                            var response2 = session.SendRequest<ResponseFunc04Status>(0x04, request1);
                           if(response2 == null)
                            {
                                 throw new Exception("No Response");
                            }
                            ResponseFunc04Status reply = response2.Data;
                            ushort high = (ushort)(reply.value[0] * 256);
                            ushort low = reply.value[1];
                            result[i] = (ushort)(high + low);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog(this.GetType(), ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each selected gas, writes a command value to 0x103C + i chosen from the bitmap, then
        /// reads the status register 0x0608 into result. result needs at least four entries.
        /// </summary>
        public void ApplyCalibrationData(string serialNumber, bool[] gasSelection, UserCalBitmap userCalBitmap, ref EnumAvailable[] result)
        {
            Start();

            int iAddress = GetAddressFromSN(serialNumber);
            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(new SerialStream(serialdevice) { ReadTimeout = SessionTimeout }), iAddress);
            
            RequestFunc06 request = new RequestFunc06();
            for (int i = 0; i < gasSelection.Length; i++)
            {
                if (gasSelection[i])
                {
                    try
                    {
                        request.registerAddress = (ushort)(0x103C + i);
                        // When both Bit00 and Bit01 are Available, the second check overwrites the
                        // first, so 65532 is sent.
                        if (userCalBitmap.Bit00 == EnumAvailable.Available)
                            request.value = 65534;
                        if (userCalBitmap.Bit01 == EnumAvailable.Available)
                            request.value = 65532;
                        var response = session.SendRequest<ResponseFunc06>(0x06, request);
                        if(response == null)
                        {
                             throw new Exception("No Response");
                        }
                        ResponseFunc06 reply = response.Data;
                    LogHelper.WriteLog(this.GetType(), String.Format("Overwriting Sensor {0} Gas {1} Calibration Data...", serialNumber, 1 + i));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(this.GetType(), ex.Message);
                    }
                }
                
            }

            try
            {
                RequestFunc04 request3 = new RequestFunc04();
                request3.firstRegisterAddress = 0x0608;
                request3.numberOfRegisters = 1;
                var response = session.SendRequest<ResponseFunc04Status>(0x04, request3);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                ResponseFunc04Status reply = response.Data;
                // Same decoding as in RestoreUserCalibrationData: the low byte's first four bits
                // map to result positions 0 to 3.
                UserCalBitmap ucb = new UserCalBitmap(reply.value[1]);
                result[0] = ucb.Bit00;
                result[1] = ucb.Bit01;
                result[2] = ucb.Bit02;
                result[3] = ucb.Bit03;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
            }
        }

        /// <summary>
        /// Takes an address directly rather than a serial number, so it works without SNS. It
        /// returns true only if the echoed register and value both equal what was written. A
        /// missing reply or any exception gives false.
        /// </summary>
        public bool HeatOnOff(int iAddress, bool bOn)
        {
            Start();

            ModbusRtuSession session =
                new ModbusRtuSession(new ModbusProtocolImpl(new SerialStream(serialdevice) { ReadTimeout = SessionTimeout }), iAddress);

            RequestFunc06 request = new RequestFunc06();
            try
            {
                request.registerAddress = 0x1001;
                // 0x00FF switches the heater on and 0 switches it off, both written to register
                // 0x1001.
                request.value = (UInt16)(bOn ? 0x00ff : 0x0000);
                var response = session.SendRequest<ResponseFunc06>(6, request);
                if(response == null)
                {
                     throw new Exception("No Response");
                }
                ResponseFunc06 reply = response.Data;

                LogHelper.WriteLog(this.GetType(), bOn ? "Heat On" : "Heat Off");
                return reply.RegisterAddress == request.registerAddress && reply.value == request.value;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                return false;
            }
        }

    }
}
