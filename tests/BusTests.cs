/*
 * Runs the LanroNo.Protocol Controller against the SensorBus program over a socat pty pair,
 * checking acquisition, information and calibration reads, calibration commands, heater writes and
 * polling. SensorBusFixture starts socat, waits for both pty links, then starts the bus on one
 * link, and Connect opens a SerialPort on the other link and acquires the given addresses. xUnit
 * builds one fixture for the class, so all its tests talk to the same bus process and see whatever
 * state earlier writes left there. Each test calls DatalogStop on its Controller. The expected
 * values follow from the bus's fixed sensors at addresses 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using BitMap.Protocol;
using LanroNo.Protocol;
using Xunit;

namespace LanroNo.Tests
{
    /// <summary>
    /// A pty pair from socat with the sensor bus stand-in on one end; the Controller opens the other
    /// end through the real SerialPort (the test command preloads the bus's pty shim).
    /// </summary>
    public class SensorBusFixture : IDisposable
    {
        public readonly string HostPort;
        readonly Process socat, bus;

        public SensorBusFixture()
        {
            // A fresh directory per fixture keeps these pty links apart from those of fixtures in
            // other test classes, such as DataModelTests.
            string dir = Path.Combine(Path.GetTempPath(), "bus-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            HostPort = Path.Combine(dir, "host");
            string busPort = Path.Combine(dir, "bus");
            // raw with echo=0 passes bytes unchanged and keeps each side from reading its own
            // writes back; the link options give the two ptys fixed paths inside the directory.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + HostPort + " pty,raw,echo=0,link=" + busPort) { UseShellExecute = false });
            // Waits at most 50 × 100 ms = 5 s for socat to create both links; the loop ends
            // without error if they never appear.
            for (int i = 0; i < 50 && !(File.Exists(HostPort) && File.Exists(busPort)); i++)
                Thread.Sleep(100);
            // The bus takes its pty path as its only argument. Nothing reports back when it is
            // ready, so the 500 ms pause is what gives it time to open its end.
            bus = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SensorBus.exe") + " " + busPort) { UseShellExecute = false });
            Thread.Sleep(500);
        }

        public Controller Connect(params int[] addresses)
        {
            // Every call builds a new Controller and SerialPort on the same host link; only the
            // addresses passed are acquired, and only those that answer become Devices, as the
            // first test checks.
            Controller controller = new Controller();
            controller.SerialDevice = new SerialPort(HostPort, 9600);
            controller.AcquireSensor(addresses);
            return controller;
        }

        public void Dispose()
        {
            bus.Kill();
            socat.Kill();
        }
    }

    public class BusTests : IClassFixture<SensorBusFixture>
    {
        const string First = "1010002000011801", Second = "1010002000021801", Third = "1010002000031801";
        readonly SensorBusFixture bus;

        public BusTests(SensorBusFixture bus) { this.bus = bus; }

        [Fact]
        public void AcquireSensorFindsTheThreeSensorsAndSkipsTheSilentAddress()
        {
            // The bus sends no reply to address 4, so only three Devices appear and no serial maps
            // to 4.
            Controller controller = bus.Connect(1, 2, 3, 4);
            controller.DatalogStop();
            Assert.Equal(new[] { First, Second, Third }, controller.Devices.Select(d => d.SerialNumber));
            Assert.Equal(new[] { 1, 2, 3 }, controller.Devices.Select(d => d.Address));
            // Sensor 3 holds gases in slots 1, 3 and 4 (bits 0, 2, 3 = 0x0D); the bus reports the
            // complement, 0xFF & ~0x0D = 0xF2, so a clear bit marks a present gas.
            Assert.Equal(0xF2, controller.Devices[2].DeviceInfo.SensorMap.Bitmap);
            Assert.Null(controller.GetSNFromAddress(4));
        }
    
        [Fact]
        public void SensorInformationHoldsTheSummariesOfItsGases()
        {
            Controller controller = bus.Connect(1, 2, 3);
            LarkMain info = new LarkMain(false);
            bool read = controller.GetSensorInformation(Third, ref info);
            controller.DatalogStop();

            Assert.True(read);
            Assert.Equal(Third, info.SensorSN.ToString());
            // Slot 2 of sensor 3 is empty, so Gas2 prints as an empty string; the CO gas was built
            // with range 500, which the bus sends as its second setting.
            Assert.Equal("O2(%VOL)", info.Gas1.ToString());
            Assert.Equal("", info.Gas2.ToString());
            Assert.Equal("CO(PPM)", info.Gas3.ToString());
            Assert.Equal("500", info.Gas3.GasRange2);
            Assert.Equal("CH4(%VOL)", info.Gas4.ToString());
        }

        [Fact]
        public void UserCalibrationDataFillsTheFourGases()
        {
            Controller controller = bus.Connect(1, 2, 3);
            LarkCalibration calibration = new LarkCalibration(false);
            controller.GetUserCalibrationData(Third, ref calibration);
            controller.DatalogStop();

            // From the bus's factory values for sensor 3: O2 has sub-id 4, so its zero is 20000 +
            // 4 = 20004 and its span concentration is range 30 / 2 = 15. CO gives 500 / 2 = 250,
            // and CH4 has sub-id 1, so its first span point is 10001. 0xFC is the low byte of
            // 0xFFFFFFFC. The empty second slot, whose block the bus refuses with exception 2, is
            // expected as 0xFF.
            Assert.Equal(0xFC, calibration.Gas1.UserCaliBitmap.Bitmap);
            Assert.Equal(20004u, calibration.Gas1.UserCaliZeroData[0]);
            Assert.Equal(15u, calibration.Gas1.UserSpanConcentration1);
            Assert.Equal(0xFF, calibration.Gas2.UserCaliBitmap.Bitmap);
            Assert.Equal(250u, calibration.Gas3.UserSpanConcentration1);
            Assert.Equal(10001u, calibration.Gas4.UserCaliSpan1Data[0]);
        }

        [Fact]
        public void CalibrationCommandsReturnTheStatusTheSensorThenReports()
        {
            Controller controller = bus.Connect(1, 2, 3);
            bool[] gases12 = { true, true, false, false };
            ushort[] zero = new ushort[4], span = new ushort[4];
            // Sensor 1 has gases in slots 1 and 2 only: the zero on slot 1 sets its status to 1,
            // the absent slot 4 reads 0xFFFF, and unchosen slots stay 0.
            controller.ZeroCalibrate(First, new[] { true, false, false, true }, new UserCalBitmap(0xFE), ref zero);
            Assert.Equal(new ushort[] { 1, 0, 0, 0xFFFF }, zero);
            // A span target of 500 lies within CO's range of 1000 (status 1) but above H2S's range
            // of 100 (status 2).
            controller.SpanCalibrate(First, gases12, new UserCalBitmap(0xFD), 500, ref span);
            Assert.Equal(new ushort[] { 1, 2, 0, 0 }, span);

            EnumAvailable[] applied = new EnumAvailable[4];
            // Only gas 1 has had a zero taken, so only it becomes Available; gas 2 had no zero and
            // a rejected span, so nothing is kept for it.
            controller.ApplyCalibrationData(First, gases12, new UserCalBitmap(0xFE), ref applied);
            Assert.Equal(new[] { EnumAvailable.Available, EnumAvailable.Unavailable }, applied.Take(2).ToArray());
            LarkCalibration calibration = new LarkCalibration(false);
            controller.GetUserCalibrationData(First, ref calibration);
            // Keeping the zero clears bit 0, which the factory bitmap already has clear, so the
            // byte stays 0xFC. The zero data changes from the factory 20000 + 2 = 20002 to the
            // live signal, 20010 to 20016 for address 1.
            Assert.Equal(0xFC, calibration.Gas1.UserCaliBitmap.Bitmap);
            Assert.NotEqual(20002u, calibration.Gas1.UserCaliZeroData[0]);

            EnumAvailable[] restored = new EnumAvailable[4];
            // Restoring gas 1 brings back the factory block, 20002 again. Gas 2 is not asked for,
            // and its restored flag, set from the start, reads Unavailable.
            controller.RestoreUserCalibrationData(First, new[] { true, false, false, false }, ref restored);
            controller.GetUserCalibrationData(First, ref calibration);
            controller.DatalogStop();
            Assert.Equal(new[] { EnumAvailable.Available, EnumAvailable.Unavailable }, restored.Take(2).ToArray());
            Assert.Equal(20002u, calibration.Gas1.UserCaliZeroData[0]);
        }

        [Fact]
        public void HeaterSwitchesAreConfirmedByTheEcho()
        {
            Controller controller = bus.Connect(1, 2, 3);
            // Sensor 2 echoes each write, so both switches return true; address 4 has no sensor
            // and gets no echo.
            Assert.True(controller.HeatOnOff(2, true));
            Assert.True(controller.HeatOnOff(2, false));
            Assert.False(controller.HeatOnOff(4, true));
            controller.DatalogStop();
        }

        [Fact]
        public void PollingDeliversOneBundleARoundOfTheChosenSensors()
        {
            Controller controller = bus.Connect(1, 2, 3);
            List<Datalog[]> bundles = new List<Datalog[]>();
            Func<int> count = () => { lock (bundles) return bundles.Count; };
            bool completed = false;
            int before = -1;
            // completed marks that the reading which just arrived closed a bundle; the reading
            // handler below clears it after each reading.
            controller.DatalogsCollectedEvent += (rec, time, datalogs) => { lock (bundles) bundles.Add(datalogs.ToArray()); completed = true; };
            // Runs after the Controller's own handler: a reading that completed no bundle is held
            // in a half-collected round when the sensor is deactivated.
            controller.DatalogReceivedEvent += datalog =>
            {
                // Deactivates sensor 3 only once, after two bundles, and on a reading that closed
                // no bundle, so a round is in progress when sensor 3 leaves it.
                if (!completed && before < 0 && count() >= 2) { before = count(); controller.SNDeactivated(Third); }
                completed = false;
            };
            controller.SNActivated(First);
            controller.SNActivated(Third);
            controller.SetDAQFrequency(300);
            controller.QueryDatalogStarted();
            // Waits at most 80 × 100 ms = 8 s for the deactivation and three bundles after it.
            for (int i = 0; i < 80 && (before < 0 || count() < before + 3); i++) Thread.Sleep(100);
            controller.DatalogStop();
            // One count is taken 300 ms after the stop and another 500 ms later, so any bundle
            // delivered late makes the first assert fail.
            Thread.Sleep(300);
            int stopped = count();
            Thread.Sleep(500);

            Assert.Equal(stopped, count());
            Assert.Equal(new[] { 1, 3 }, bundles[0].Select(d => d.Address).OrderBy(a => a));
            Assert.Equal(new[] { 1, 3 }, bundles[1].Select(d => d.Address).OrderBy(a => a));
            Assert.NotEqual(bundles[0][0].Det_Temp, bundles[1][0].Det_Temp);
            // Sensor 3's first gas reads 20000 + 3 × 10 + reads % 7, which is 20030 to 20036 and
            // truncates to 20030; its second slot is empty and reads 0.
            Assert.Equal(20030, bundles[0].Single(d => d.Address == 3).Gas1_Reading / 10 * 10);
            Assert.Equal(0, bundles[0].Single(d => d.Address == 3).Gas2_Reading);
            Assert.True(before >= 2 && stopped >= before + 3, before + " bundles before, " + stopped + " in all");
            // Every bundle from the deactivation on, the half-collected one included, holds sensor
            // 1 alone.
            Assert.All(bundles.Skip(before), b => Assert.Equal(new[] { 1 }, b.Select(d => d.Address)));
        }

        [Fact]
        public void PollingKeepsItsSetPeriodAcrossRestarts()
        {
            Controller controller = bus.Connect(1, 2, 3);
            int readings = 0;
            controller.DatalogReceivedEvent += datalog => Interlocked.Increment(ref readings);
            controller.SNActivated(First);
            controller.SNActivated(Third);
            controller.SetDAQFrequency(1000);
            controller.QueryDatalogStarted();
            // Stopping right after the first start means the readings counted come from the
            // restart.
            controller.DatalogStop();
            controller.QueryDatalogStarted();
            Thread.Sleep(1300);
            controller.DatalogStop();
            // 1000 ms over two sensors is a reading every 500 ms; divided again it would be 250 ms.
            Assert.InRange(readings, 1, 3);
        }
    }
}
