/*
 * Checks the value types and helpers the maps build on: serial number and date parsing, XXTEA
 * round trips, byte and string copying, array-to-table conversion and switching a property's
 * visibility.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using BitMap.Protocol;
using Xunit;

namespace LanroNo.Tests
{
    public class SerialAndCodecTests
    {
        [Fact]
        public void SerialNumberParsesFormatsAndCutsChangedFieldsToWidth()
        {
            SerialNumber sn = SerialNumber.ConvertFrom("1010002000011711");
            Assert.Equal("01", sn.FirmwareVersion);
            Assert.Equal("00001", sn.RunningWaterNO);
            Assert.Equal(Encoding.ASCII.GetBytes("1010002000011711"), sn.ToBytes());

            // ModelNumber keeps four characters: 123456 is cut to 1234, which takes the place of
            // 0002 in the text, and NeedRefresh is set.
            sn.ModelNumber = "123456";
            sn.FirmwareVersion = "9";
            Assert.Equal("1011234000011711", sn.ToString());
            Assert.True(sn.NeedRefresh);
            // Six characters are too few and give null.
            Assert.Null(SerialNumber.ConvertFrom("101000"));
        }

        [Fact]
        public void BitMapDateConvertsAndPostponesDaysThenMonthsThenYears()
        {
            BitMapDate date = BitMapDate.ConvertFrom("20230131");
            Assert.Equal(new DateTime(2023, 1, 31), date.ToDateTime());
            // Days, then months, then years: adding the month first turns day 31 into February's
            // 28, and the year added afterwards keeps the 28 even in a leap year.
            Assert.Equal("20240228", date.Postpone(1, 1, 0).ToString());
            Assert.Equal("20230301", date.Postpone(0, 1, 1).ToString());
            Assert.Equal(Encoding.ASCII.GetBytes("20230131"), date.ToBytes());
            Assert.Equal("00010101", BitMapDate.ConvertFrom("2023").ToString());
        }

        [Fact]
        public void XxteaDecryptsWhatItEncryptedPaddedToWholeWords()
        {
            byte[] key = Encoding.ASCII.GetBytes("0123456789ABCDEF");
            byte[] data = { 1, 2, 3, 4, 5 };
            byte[] sealedData = XXTEA.Encrypt(data, key);
            // Five bytes are padded to two 32-bit words, so decryption returns them with three
            // zero bytes.
            Assert.Equal(8, sealedData.Length);
            Assert.NotEqual(new byte[] { 1, 2, 3, 4, 5, 0, 0, 0 }, sealedData);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 0, 0, 0 }, XXTEA.Decrypt(sealedData, key));
        }

        [Fact]
        public void TypeHelperConvertsBytesStringsAndTables()
        {
            // The space in front and the 0xFF after the text are left out.
            Assert.Equal("AB", TypeHelper.ConvertToString(new byte[] { 0x20, 0x41, 0x42, 0xFF }));
            byte[] buffer = new byte[6];
            TypeHelper.CopyTo(buffer, 0x12345678, 1);
            TypeHelper.CopyTo(buffer, "XYZ", 5, 3);
            // The word goes in little-endian at 1 to 4; of XYZ only X fits before the buffer's
            // end.
            Assert.Equal(new byte[] { 0, 0x78, 0x56, 0x34, 0x12, (byte)'X' }, buffer);
            Assert.Equal(new byte[] { 3, 2, 1 }, TypeHelper.ReverseBytes(new byte[] { 1, 2, 3 }));

            DataTable table = TypeHelper.ConvertArrayToDataTable(new[] { 1, 2, 3, 4, 5, 6 }, 3, 2);
            // Row-major, 3 columns by 2 rows: row 1, column 2 is element 1 * 3 + 2 = 5, the value
            // 6.
            Assert.Equal(6, table.Rows[1][2]);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, TypeHelper.ConvertDataTableToArray<int>(table));

            // Hiding a property with no Browsable attribute of its own leaves the others shown.
            SerialNumber sn = SerialNumber.ConvertFrom("1010002000011711");
            TypeHelper.SetPropertyAvailability(sn, "HardwareVersion", false);
            bool othersShown = MapTests.Browsable(sn, "FirmwareVersion");
            // Restored before the assert, so a failed check still leaves HardwareVersion shown.
            TypeHelper.SetPropertyAvailability(sn, "HardwareVersion", true);
            Assert.True(othersShown);
        }
    }
}
