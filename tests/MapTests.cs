/*
 * Checks how the map classes read and write their binary forms and which properties they show.
 * Block builds raw input as the sensor holds it, and Browsable asks TypeDescriptor whether a
 * property is shown, so each test can feed bytes into Serialize with Read access and then check
 * values and visibility together.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using BitMap.Protocol;
using Xunit;

namespace LanroNo.Tests
{
    public class MapTests
    {
        /// <summary>Big-endian words and ASCII text, as the sensor and the map files hold them.</summary>
        internal static byte[] Block(params object[] parts)
        {
            MemoryStream ms = new MemoryStream();
            foreach (object part in parts)
            {
                // Each number becomes one four-byte word through Convert.ToUInt32; BitConverter
                // gives the host's order and Reverse turns it big-endian on little-endian hosts,
                // so 1 becomes 00 00 00 01.
                byte[] bytes = part is string ? Encoding.ASCII.GetBytes((string)part) : BitConverter.GetBytes(Convert.ToUInt32(part)).Reverse().ToArray();
                ms.Write(bytes, 0, bytes.Length);
            }
            return ms.ToArray();
        }

        static string TempFile(string name)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + name);
        }

        internal static bool Browsable(object map, string property)
        {
            return TypeDescriptor.GetProperties(map)[property].IsBrowsable;
        }

        [Fact]
        public void MainMapWrittenToABinFileReadsBackWithItsChecksum()
        {
            LarkMain map = new LarkMain(false);
            map.SensorType = TypeHelper.SensorTypeDict.Values.First();
            map.SensorSN = SerialNumber.ConvertFrom("1020003000421812");
            string file = TempFile("main.BIN");
            using (FileStream fs = File.Create(file))
                map.Serialize(fs, FileAccess.Write);

            byte[] bytes = File.ReadAllBytes(file);
            uint sum = 0;
            // Every byte counts except the four of the checksum itself, 504 to 507, which are read
            // back in BitConverter's order.
            for (int i = 0; i < bytes.Length; i++)
                if (i < 504 || i > 507) sum += bytes[i];
            Assert.Equal(sum, BitConverter.ToUInt32(bytes, 504));

            LarkMain read = new LarkMain(true);
            using (FileStream fs = File.OpenRead(file))
                read.Serialize(fs, FileAccess.Read);
            // Values never set come back as the map's defaults, among them version A, frequency
            // 100 and bitmap 0xFE, with only Sensor1 shown.
            Assert.Equal("A", read.MapVersion);
            Assert.Equal(map.SensorType, read.SensorType);
            Assert.Equal("1020003000421812", read.SensorSN.ToString());
            Assert.Equal(map.ProduceDate, read.ProduceDate);
            Assert.Equal(map.WarrantyDate, read.WarrantyDate);
            Assert.Equal("100", read.FrequencyIR);
            Assert.Equal(0xFE, read.SensorMap.Bitmap);
            Assert.Equal("", read.SimpleGas1);
            Assert.True(Browsable(read, "Sensor1"));
            Assert.False(Browsable(read, "Sensor2"));
        }

        [Fact]
        public void MainMapReadsAModbusHeaderBlock()
        {
            // 4 + 4 + 16 + 4 * 8 + 4 + 4 = 64 bytes; the padded version comes back trimmed to B,
            // and 0xFFFFFFFA gives the bitmap 0xFA.
            byte[] header = Block("   B", 1, "1010002000071712", "20171201", "20181201", "20171202", "20171203", 200, 0xFFFFFFFA);
            LarkMain map = new LarkMain(true) { IsModbusDevice = true };
            map.Serialize(new MemoryStream(header), FileAccess.Read);
            Assert.Equal(64, header.Length);
            Assert.Equal("B", map.MapVersion);
            Assert.Equal("1010002000071712", map.SensorSN.ToString());
            Assert.Equal(TypeHelper.SensorTypeDict[1], map.SensorType);
            Assert.Equal("20181201", map.WarrantyDate);
            Assert.Equal("20171203", map.UserCalibrationDate);
            Assert.Equal("200", map.FrequencyIR);
            Assert.Equal(0xFA, map.SensorMap.Bitmap);
            // As a Modbus device the map hides MapVersion and makes FrequencyIR read-only.
            Assert.False(Browsable(map, "MapVersion"));
            Assert.True(TypeDescriptor.GetProperties(map)["FrequencyIR"].IsReadOnly);
        }

        [Fact]
        public void SimpleGasReadsItsModbusBlock()
        {
            // Sixteen words and two padded texts of 12 and 8 characters make 64 + 20 = 84 bytes;
            // the texts come back trimmed.
            byte[] block = Block(2, "          CO", 4, "     PPM", 100, 1000, 35, 200, 50, 25, 1, 5, 0, 1, 0, 2, 10, 30);
            SimpleLarkGas gas = new SimpleLarkGas(true);
            gas.Serialize(new MemoryStream(block), FileAccess.Read);
            Assert.Equal(84, block.Length);
            Assert.Equal("CO", gas.SensorSubType);
            Assert.Equal("PPM", gas.UnitCode);
            Assert.Equal("1000", gas.GasRange2);
            Assert.Equal("35", gas.AlarmLimit1);
            Assert.Equal("30", gas.WarmupTime);
            // ToString joins the sub-type with the unit in parentheses.
            Assert.Equal("CO(PPM)", gas.ToString());
            // A block cut short is refused, not read with the bytes of an earlier field.
            Assert.Throws<EndOfStreamException>(() => new SimpleLarkGas(true).Serialize(new MemoryStream(block, 0, 82), FileAccess.Read));
        }

        [Fact]
        public void CalibrationMapsReadTheirBlocks()
        {
            // One gas is 42 words, 168 bytes: the bitmap, six zero values, then five spans of a
            // concentration and six values each (1 + 6 + 5 * 7 = 42). Word i holds 1000 + i, so
            // span 5's last value is word 41, read as 1041.
            object[] values = new object[42];
            values[0] = 0xFFFFFFF2;
            for (int i = 1; i < 42; i++)
                values[i] = 1000 + i;
            byte[] block = Block(values);
            Assert.Equal(168, block.Length);

            LarkCalibration all = new LarkCalibration(true);
            MemoryStream four = new MemoryStream();
            for (int gas = 0; gas < 4; gas++)
                four.Write(block, 0, block.Length);
            four.Seek(0, SeekOrigin.Begin);
            // The four copies are read one gas after another, and the stream must end exactly at
            // its end.
            all.Serialize(four, FileAccess.Read);

            Assert.Equal(0xF2, all.Gas1.UserCaliBitmap.Bitmap);
            Assert.Equal(1001u, all.Gas1.UserCaliZeroData[0]);
            Assert.Equal(1007u, all.Gas2.UserSpanConcentration1);
            Assert.Equal(1041u, all.Gas3.UserCaliSpan5Data[5]);
            Assert.Equal(0xF2, all.Gas4.UserCaliBitmap.Bitmap);
            Assert.Equal(1014u, all.Gas4.UserSpanConcentration2);
            Assert.Equal(four.Length, four.Position);

            // 0xF2 marks zero, span 2 and span 3 (a clear bit is Available); each gas shows just those rows.
            string[] rows = { "UserCaliZeroData", "UserSpanConcentration1", "UserCaliSpan1Data", "UserSpanConcentration2", "UserCaliSpan2Data",
                "UserSpanConcentration3", "UserCaliSpan3Data", "UserSpanConcentration4", "UserCaliSpan4Data", "UserSpanConcentration5", "UserCaliSpan5Data" };
            foreach (object gas in new object[] { all.Gas1, all.Gas2, all.Gas3, all.Gas4 })
                Assert.Equal(new[] { "UserCaliZeroData", "UserSpanConcentration2", "UserCaliSpan2Data", "UserSpanConcentration3", "UserCaliSpan3Data" },
                    rows.Where(row => Browsable(gas, row)));
        }
    }
}
