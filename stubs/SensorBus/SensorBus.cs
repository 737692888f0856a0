// Stand-in for the multi-gas sensors on the RS-485 bus, a device that cannot be had here. It
// answers Modbus RTU on one end of a pty pair as three sensors (addresses 1 to 3) with the
// register map that LanroNo.Protocol's Controller reads and writes; every write changes the
// state that the matching status register or calibration block then reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SensorBus
{
    class Gas
    {
        public uint SubId, UnitCode;
        public string Name, UnitName;
        /// <summary>Ranges 1-2, alarms 1-2, STEL, TWA, polarity, drift, divide factor, resolution,
        /// decimal point, calibration type, minimum calibration value, warm-up time.</summary>
        public uint[] Settings;
        public uint CalibrationBitmap;
        public uint[] Zero, SpanConcentration;
        public uint[][] Span;
        public ushort ZeroStatus, SpanStatus;
        public uint SpanTarget;

        /// <summary>The calibration it left the factory with: zero and first span kept.</summary>
        public void Factory()
        {
            CalibrationBitmap = 0xFFFFFFFC;
            Zero = new uint[] { 20000 + SubId, 20005 + SubId, 2950, 3010, 0, 0 };
            SpanConcentration = new uint[] { Settings[1] / 2, 0, 0, 0, 0 };
            Span = Enumerable.Range(0, 5).Select(s => new uint[] { s == 0 ? 10000 + SubId : 0, 0, 0, 0, 0, 0 }).ToArray();
            ZeroStatus = SpanStatus = 0;
        }
    }

    class Sensor
    {
        public byte Address;
        public string Serial;
        public Gas[] Gases = new Gas[4];
        public byte Applied = 0xFF, Restored = 0xFF;
        public bool Heater;
        int reads;

        public byte GasMap
        {
            get { return (byte)(0xFF & ~Enumerable.Range(0, 4).Where(i => Gases[i] != null).Sum(i => 1 << i)); }
        }

        static byte[] Words(params object[] parts)
        {
            return parts.SelectMany(p => p is string ? Encoding.ASCII.GetBytes((string)p)
                : p is uint[] ? ((uint[])p).SelectMany(v => Words(v)).ToArray()
                : BitConverter.GetBytes((uint)p).Reverse().ToArray()).ToArray();
        }

        /// <summary>Signal of gas i now: it moves with every datalog read.</summary>
        int Signal(int i)
        {
            return Gases[i] == null ? 0 : 20000 + 1000 * i + Address * 10 + reads % 7;
        }

        /// <summary>The input registers from start, or null where nothing is mapped.</summary>
        public byte[] Input(ushort start)
        {
            int k = start >> 8, offset = start & 0xFF;
            if (start == 0x0000)
                return Words("   A", 1u, Serial, "20180101", "20190101", "20180102", "20180103", 100u, 0xFFFFFF00 | GasMap);
            if (k >= 1 && k <= 4 && Gases[k - 1] != null && offset == 0)
            {
                Gas g = Gases[k - 1];
                return Words(g.SubId, g.Name.PadLeft(12), g.UnitCode, g.UnitName.PadLeft(8), g.Settings);
            }
            if (k >= 1 && k <= 4 && Gases[k - 1] != null && offset == 0x2A)
            {
                Gas g = Gases[k - 1];
                return Words(g.CalibrationBitmap, g.Zero, Enumerable.Range(0, 5).SelectMany(s => new[] { g.SpanConcentration[s] }.Concat(g.Span[s])).ToArray());
            }
            if (start == 0x0500)
            {
                reads++;
                int[] values = new[] { 2950 + reads % 5, 3010, 101325, 101400, 2980, 45, 5000, 120 }
                    .Concat(Enumerable.Range(0, 4).SelectMany(i => new[] { Signal(i), Signal(i) + 5, Gases[i] == null ? 0 : reads, Signal(i) / 10 })).ToArray();
                return values.SelectMany(v => BitConverter.GetBytes(v).Reverse()).ToArray();
            }
            if (start >= 0x0600 && start <= 0x0603)
                return Status(Gases[start - 0x0600], g => g.ZeroStatus);
            if (start >= 0x0604 && start <= 0x0607)
                return Status(Gases[start - 0x0604], g => g.SpanStatus);
            if (start == 0x0608 || start == 0x0609)
                return new byte[] { 0, start == 0x0608 ? Applied : Restored };
            return null;
        }

        /// <summary>0 idle, 1 done, 2 span target out of range, 0xFFFF no such gas.</summary>
        static byte[] Status(Gas gas, Func<Gas, ushort> status)
        {
            ushort value = gas == null ? (ushort)0xFFFF : status(gas);
            return new[] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>Applies a write to the holding registers; false where nothing is mapped.</summary>
        public bool Hold(ushort register, ushort[] values)
        {
            if (register == 0x1001)
                Heater = values[0] == 0x00FF;
            else if (register >= 0x1010 && register <= 0x1013)
                Command(register - 0x1010, g => g.ZeroStatus = 1);
            else if (register >= 0x1014 && register <= 0x1032 && (register - 0x1014) % 10 == 0 && values.Length == 2)
                Command((register - 0x1014) / 10, g =>
                {
                    g.SpanTarget = (uint)(values[0] << 16 | values[1]);
                    g.SpanStatus = (ushort)(g.SpanTarget > 0 && g.SpanTarget <= g.Settings[1] ? 1 : 2);
                });
            else if (register >= 0x103C && register <= 0x103F)
                Apply(register - 0x103C, values[0]);
            else if (register >= 0x1040 && register <= 0x1043 && values[0] == 0x00FF)
                Restore(register - 0x1040);
            else
                return false;
            return true;
        }

        void Command(int i, Action<Gas> action)
        {
            if (Gases[i] != null)
                action(Gases[i]);
        }

        /// <summary>0xFFFE keeps the zero just taken, 0xFFFC the span; the flag clears when it was kept.</summary>
        void Apply(int i, ushort what)
        {
            Gas g = Gases[i];
            bool kept = false;
            if (g != null && what == 0xFFFE && g.ZeroStatus == 1)
            {
                g.CalibrationBitmap &= ~1u;
                g.Zero = new uint[] { (uint)Signal(i), (uint)Signal(i) + 5, 2950, 3010, 0, 0 };
                kept = true;
            }
            if (g != null && what == 0xFFFC && g.SpanStatus == 1)
            {
                g.CalibrationBitmap &= ~2u;
                g.SpanConcentration[0] = g.SpanTarget;
                g.Span[0] = new uint[] { (uint)Signal(i) / 2, (uint)Signal(i) + 5, 2950, 3010, 0, 0 };
                kept = true;
            }
            Applied = (byte)(kept ? Applied & ~(1 << i) : Applied | (1 << i));
        }

        void Restore(int i)
        {
            Gas g = Gases[i];
            if (g == null)
            {
                Restored |= (byte)(1 << i);
                return;
            }
            g.Factory();
            Applied |= (byte)(1 << i);
            Restored &= (byte)~(1 << i);
        }
    }

    static class Program
    {
        static Gas NewGas(uint subId, string name, uint unitCode, string unit, uint range)
        {
            Gas gas = new Gas
            {
                SubId = subId, Name = name, UnitCode = unitCode, UnitName = unit,
                Settings = new uint[] { range / 10, range, range / 5, range / 2, range / 4, range / 8, 1, 5, 0, 1, 0, 2, 10, 30 },
            };
            gas.Factory();
            return gas;
        }

        static readonly Sensor[] Sensors =
        {
            new Sensor { Address = 1, Serial = "1010002000011801", Gases = { [0] = NewGas(2, "CO", 4, "PPM", 1000), [1] = NewGas(3, "H2S", 4, "PPM", 100) } },
            new Sensor { Address = 2, Serial = "1010002000021801", Gases = { [0] = NewGas(1, "CH4", 3, "%LEL", 100) } },
            new Sensor { Address = 3, Serial = "1010002000031801", Gases = { [0] = NewGas(4, "O2", 1, "%VOL", 30), [2] = NewGas(2, "CO", 4, "PPM", 500), [3] = NewGas(1, "CH4", 1, "%VOL", 5) } },
        };

        static ushort Crc(IList<byte> bytes, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        static ushort Word(IList<byte> f, int at)
        {
            return (ushort)(f[at] << 8 | f[at + 1]);
        }

        /// <summary>The reply to a whole request frame, or null for a station that is not here.</summary>
        static byte[] Answer(List<byte> f)
        {
            Sensor sensor = Sensors.FirstOrDefault(s => s.Address == f[0]);
            if (sensor == null)
                return null;
            byte function = f[1];
            List<byte> reply = new List<byte> { f[0], function };
            if (function == 0x04)
            {
                byte[] block = sensor.Input(Word(f, 2));
                // The quantity is checked only against the mapped block, so zero registers gives a
                // reply with no data. Modbus RTU limits a read to 1 to 125 registers and answers
                // other counts with exception 3.
                int bytes = Word(f, 4) * 2;
                if (block == null || bytes > block.Length)
                    return Exception(f, 2);
                reply.Add((byte)bytes);
                reply.AddRange(block.Take(bytes));
            }
            else if (function == 0x06 || function == 0x10)
            {
                // The register count at offset 4 is not compared with the byte count at offset 6;
                // Modbus RTU answers a mismatch there with exception 3.
                ushort[] values = function == 0x06 ? new[] { Word(f, 4) }
                    : Enumerable.Range(0, Word(f, 4)).Select(i => Word(f, 7 + 2 * i)).ToArray();
                if (!sensor.Hold(Word(f, 2), values))
                    return Exception(f, 2);
                reply.AddRange(f.Skip(2).Take(4));
            }
            else
                return Exception(f, 1);
            return WithCrc(reply);
        }

        static byte[] Exception(List<byte> f, byte code)
        {
            return WithCrc(new List<byte> { f[0], (byte)(f[1] | 0x80), code });
        }

        static byte[] WithCrc(List<byte> frame)
        {
            ushort crc = Crc(frame, frame.Count);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            return frame.ToArray();
        }

        /// <summary>Length of the request frame at the head of the buffer, or 0 while unknown.</summary>
        static int FrameLength(List<byte> f)
        {
            if (f.Count < 2) return 0;
            if (f[1] == 0x10) return f.Count < 7 ? 0 : 9 + f[6];
            return 8;
        }

        static void Main(string[] args)
        {
            using (FileStream port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
            {
                List<byte> buffer = new List<byte>();
                byte[] chunk = new byte[256];
                int read;
                while ((read = port.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffer.AddRange(chunk.Take(read));
                    int length;
                    // Frames are found by expected length and CRC alone, and a bad CRC drops a
                    // single byte before the scan starts again. Modbus RTU itself marks the end of
                    // a frame by a silent gap of 3.5 character times.
                    while ((length = FrameLength(buffer)) > 0 && buffer.Count >= length)
                    {
                        List<byte> frame = buffer.GetRange(0, length);
                        ushort crc = Crc(frame, length - 2);
                        if (frame[length - 2] != (byte)crc || frame[length - 1] != (byte)(crc >> 8))
                        {
                            buffer.RemoveAt(0);
                            continue;
                        }
                        buffer.RemoveRange(0, length);
                        byte[] reply = Answer(frame);
                        if (reply != null)
                        {
                            port.Write(reply, 0, reply.Length);
                            port.Flush();
                        }
                    }
                }
            }
        }
    }
}
