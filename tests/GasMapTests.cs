/*
 * Checks that a LarkGas map survives a write to a binary file and a read back, both plain and with
 * its tables encrypted, and that it dumps its fields as text. WriteAndReadBack writes through
 * Serialize with Write access into a unique temporary file, reads that file into a fresh map built
 * with true, and returns the file's bytes so the tests can check each section's checksum with Sum.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BitMap.Protocol;
using Xunit;

namespace LanroNo.Tests
{
    public class GasMapTests
    {
        static LarkGas NewGas()
        {
            LarkGas gas = new LarkGas(false);
            gas.SensorSN = "1010002000071712";
            gas.SensorSubType = "CO";
            gas.GasRange1 = "500";
            gas.EncryptionKey = "0123456789ABCDEF";
            gas.Table5.iTableData[3] = 1234;
            gas.Table1.iTableData[0] = 2980;
            return gas;
        }

        static byte[] WriteAndReadBack(LarkGas gas, out LarkGas read)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "GAS1.BIN");
            using (FileStream fs = File.Create(file))
                gas.Serialize(fs, FileAccess.Write);
            read = new LarkGas(true);
            using (FileStream fs = File.OpenRead(file))
                read.Serialize(fs, FileAccess.Read);
            return File.ReadAllBytes(file);
        }

        /// <summary>
        /// Adds bytes[from] through bytes[to - 1] into a uint; the expected sum is read from the
        /// four bytes after the section in BitConverter's order.
        /// </summary>
        static uint Sum(byte[] bytes, int from, int to)
        {
            uint sum = 0;
            for (int i = from; i < to; i++) sum += bytes[i];
            return sum;
        }

        [Fact]
        public void GasMapWrittenPlainReadsBackWithItsSectionChecksums()
        {
            LarkGas gas = NewGas(), read;
            // Counts changed after the tables' cells were edited keep the edits.
            gas.TableRowNumber = "12";
            gas.TableColumnNumber = "6";
            gas.GasCompensationB.GasReading.iTableData[7] = 4321;
            gas.GasCompensationB.GasTableRow = "9";
            gas.GasCompensationB.GasTableColumn = "4";
            byte[] bytes = WriteAndReadBack(gas, out read);

            // The three sections keep their sums just past them, at offsets 508, 3068 and 3580.
            Assert.Equal(Sum(bytes, 0, 507), BitConverter.ToUInt32(bytes, 508));
            Assert.Equal(Sum(bytes, 512, 3067), BitConverter.ToUInt32(bytes, 3068));
            Assert.Equal(Sum(bytes, 3072, 3579), BitConverter.ToUInt32(bytes, 3580));
            Assert.Equal("1010002000071712", read.SensorSN);
            Assert.Equal("CO", read.SensorSubType);
            Assert.Equal("500", read.GasRange1);
            Assert.Equal("12", read.TableRowNumber);
            Assert.Equal(1234, read.Table5.iTableData[3]);
            // The edit made through Table1's first cell shows up as cell 1 of TableAll after the
            // round trip.
            Assert.Equal(2980, read.TableAll.iTableData[1]);
            Assert.Equal("9", read.GasCompensationB.GasTableRow);
            Assert.Equal(4321, read.GasCompensationB.GasReading.iTableData[7]);
        }

        [Fact]
        public void GasMapWrittenEncryptedHidesItsTablesAndReadsThemBack()
        {
            LarkGas gas = NewGas();
            LarkGas plainRead, encryptedRead;
            byte[] plain = WriteAndReadBack(gas, out plainRead);
            // 0xFC leaves bit 0 clear, which the read map reports as Bit00 Available.
            gas.EncryptionFlag = new EncryptionBitmap(0xFC);
            byte[] encrypted = WriteAndReadBack(gas, out encryptedRead);

            // The 2520 bytes from offset 548 end where the second section's sum starts, at 3068;
            // they must differ once encrypted, while the sum is taken over the encrypted bytes and
            // the tables read back equal to the plain ones.
            Assert.NotEqual(plain.Skip(548).Take(2520), encrypted.Skip(548).Take(2520));
            Assert.Equal(Sum(encrypted, 512, 3068), BitConverter.ToUInt32(encrypted, 3068));
            Assert.Equal("1010002000071712", encryptedRead.SensorSN);
            Assert.Equal(EnumAvailable.Available, encryptedRead.EncryptionFlag.Bit00);
            Assert.Equal(1234, encryptedRead.Table5.iTableData[3]);
            Assert.Equal(plainRead.TableAll.iTableData, encryptedRead.TableAll.iTableData);
        }

        [Fact]
        public void GasMapDumpsItsFieldsToText()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // Each field becomes a line of the form '  -- label : value'; the range line is
            // matched by its start only.
            NewGas().WriteToFile(file);
            string[] lines = File.ReadAllLines(file);
            Assert.Contains("  -- Sensor Serial Number : 1010002000071712", lines);
            Assert.Contains(lines, l => l.StartsWith("  -- Gas Range 1 : 500"));
        }
    }
}
