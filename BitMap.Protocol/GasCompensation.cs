/*
 * Maps one gas-compensation record between a fixed binary layout and editable properties shown in
 * a property grid. Scalar header fields live in BigEndianInt and byte-array fields, while the
 * three lookup tables exist twice: as int arrays that are written out and as Table4Gas objects
 * that the grid edits. Serialize first copies the grid tables into the arrays and then writes
 * every field in declaration order. Deserialize reads the same order and then calls RefreshTable
 * to push the arrays back into the grid tables. Changing the row or column count runs both steps
 * so that edits survive the grid tables being resized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Xml;
using System.IO;

namespace BitMap.Protocol
{
    [TypeConverter(typeof(GasCompensationConverter))]
    public class GasCompensation : MyCustomTypeDescriptor, IBitMapWriter
    {
        /// <summary>
        /// Only byte 0 of this value carries the compensation bitmap. It is kept in step with
        /// compensationBitmap by the GasCompensationBitmap setter, by Serialize and by Deserialize.
        /// </summary>
        private BigEndianInt byGasCompensationBitmap = new BigEndianInt();
        private BigEndianInt byGasSubId = new BigEndianInt();
        /// <summary>
        /// Holds the sub ID's name, left-padded with spaces to 12 bytes by the GasSubId setter.
        /// </summary>
        private byte[] chGasName = new byte[12];
        private BigEndianInt byGasUnitCode = new BigEndianInt();
        private byte[] chGasUnitName = new byte[8];
        private BigEndianInt intGasTableRow = new BigEndianInt();
        private BigEndianInt intGasTableColumn = new BigEndianInt();
        /// <summary>
        /// The int arrays are the wire copy of the three tables: 5 temperatures, 10 concentrations
        /// and a 10 by 5 block of 50 readings. Their lengths fix both the record layout and how
        /// many cells are copied to and from the grid tables.
        /// </summary>
        private int[] intGasDetTemp = new int[5];
        private int[] intGasConcentrations = new int[10];
        private int[] intGasReading = new int[50];
        /// <summary>
        /// The reserved bytes are written and read back untouched, so a round trip keeps whatever a
        /// loaded record held.
        /// </summary>
        private byte[] byReserved = new byte[208];
        private byte[] byCheckSum = new byte[4];

        // Temp variable
        CompensationBitmap compensationBitmap = new CompensationBitmap(0xFF);
        /// <summary>
        /// The grid-side tables. Serialize reads their iTableData, so each one must hold at least
        /// as many cells as the array it mirrors.
        /// </summary>
        Table4Gas tableGasDetTemp = new Table4Gas();
        Table4Gas tableGasConcentrations = new Table4Gas();
        Table4Gas tableGasReading = new Table4Gas();

        [Description("Table Name")]
        [DisplayName("Table Name")]
        [Browsable(false), ReadOnly(true)]
        public string TableName
        {
            get;
            set;
        }

        [Description("B0: 0 - Gas X$ compensation available; 1 - Not available")]
        [DisplayName("X$ Gas Compensation Bitmap")]
        [Browsable(true), ReadOnly(false)]
        public CompensationBitmap GasCompensationBitmap
        {
            get
            {
                return compensationBitmap;
            }
            set
            {
                compensationBitmap = value;
                this.byGasCompensationBitmap.BigUint2Byte[0] = compensationBitmap.Bitmap;
            }
        }

        [Description("Please refer to S00-0000-002 'Sensor sub ID Definition'")]
        [DisplayName("X$ Gas SubId")]
        [TypeConverter(typeof(SensorSubIDConverter))]
        [Browsable(true), ReadOnly(false)]
        public string GasSubId
        {
            // Returns the first dictionary entry whose key equals the stored sub ID, or an empty
            // string when none does, as for the 0xFFFFFFFF stored for an empty value.
            get
            {
                foreach (KeyValuePair<int, string[]> item in TypeHelper.SensorSubIdDict)
                {
                    if (item.Key == byGasSubId.BigUint)
                        return item.Value[0];
                }

                return "";
            }
            set
            {
                // An empty value marks the sub ID unset with all bits on and leaves chGasName as
                // it was.
                if (value == "")
                {
                    byGasSubId.BigUint = 0xFFFFFFFF;
                    return;
                }

                // A value that matches no dictionary entry changes nothing. On a match, a shorter
                // name is padded on the left, so "CO" is stored as ten spaces followed by "CO".
                foreach (KeyValuePair<int, string[]> item in TypeHelper.SensorSubIdDict)
                {
                    if (item.Value[0] == value)
                    {
                        byGasSubId.BigUint = (uint)item.Key;
                        string str = value;
                        while (str.Length < chGasName.Length)
                            str = " " + str;
                        chGasName = Encoding.ASCII.GetBytes(str); 
                    }
                }
            }
        }

        [Description("Defined in document S00-0000-003")]
        [DisplayName("X$ Gas Reading Unit Code")]
        [TypeConverter(typeof(UnitCodeConverter))]
        [Browsable(true), ReadOnly(false)]
        public string GasUnitCode
        {
            get
            {
                // Same lookup as GasSubId, but keyed by the byte unit codes in ReadingUnitDict.
                foreach (KeyValuePair<byte, string> item in TypeHelper.ReadingUnitDict)
                {
                    if (item.Key == byGasUnitCode.BigUint)
                        return item.Value;
                }

                return "";
            }
            set
            {
                if (value == "")
                {
                    byGasUnitCode.BigUint = 0xFFFFFFFF;
                    return;
                }

                // Works like the GasSubId setter, padding the unit name on the left to 8 bytes.
                foreach (KeyValuePair<byte, string> item in TypeHelper.ReadingUnitDict)
                {
                    if (item.Value == value)
                    {
                        byGasUnitCode.BigUint = item.Key;
                        string str = value;
                        while (str.Length < chGasUnitName.Length)
                            str = " " + str;
                        chGasUnitName = Encoding.ASCII.GetBytes(str);
                    }
                }
            }
        }

        [Description("Row number is concentration number. Minimum row is 1, and maximum row is 10")]
        [DisplayName("X$ Gas Lookup Table Row Number")]
        [Browsable(true), ReadOnly(false)]
        public string GasTableRow
        {
            get
            {
                return CommonSetting.MyToString(this.intGasTableRow.BigUint);
            }
            set
            {
                // Clamps to the 1 to 10 range, so "0" becomes 1 and "12" becomes 10. RefreshTable
                // then resizes the grid tables to match. Serialize first pulls the grid tables'
                // edits into the int arrays, which RefreshTable copies back.
                uint temp = CommonSetting.ToUint(value);
                if (temp > 10)
                    temp = 10;
                if (temp < 1)
                    temp = 1;
                intGasTableRow.BigUint = temp;

                Serialize(Stream.Null);
                RefreshTable();
            }
        }


        [Description("Column number is temperature number. Minimum column is 1, and maximum column is 5")]
        [DisplayName("X$ Gas Lookup Table Column Number")]
        [Browsable(true), ReadOnly(false)]
        public string GasTableColumn
        {
            get
            {
                return CommonSetting.MyToString(this.intGasTableColumn.BigUint);
            }
            set
            {
                // Clamps to the 1 to 5 range, so "0" becomes 1 and "9" becomes 5. The grid tables'
                // edits are kept as in GasTableRow.
                uint temp = CommonSetting.ToUint(value);
                if (temp > 5)
                    temp = 5;
                if (temp < 1)
                    temp = 1;
                intGasTableColumn.BigUint = temp;

                Serialize(Stream.Null);
                RefreshTable();
            }
        }

        [Description("X$ Gas Det Temp (K*100), 5 Column")]
        [DisplayName("X$ Gas Det Temp")]
        [Browsable(true), ReadOnly(false)]
        public Table4Gas GasDetTemp
        {
            // Each read stamps the table with its prefix plus this record's TableName and with a
            // starting-cell label, so that a TableName set later is still picked up.
            get
            {
                this.tableGasDetTemp.TableName = "Det" + this.TableName;
                this.tableGasDetTemp.BeginCell = "Det";
                return this.tableGasDetTemp;
            }
            set
            {
                this.tableGasDetTemp = value;
            }
        }

        [Description("X$ Gas Concentrations")]
        [DisplayName("X$ Gas Concentrations")]
        [Browsable(true), ReadOnly(false)]
        public Table4Gas GasConcentrations
        {
            get
            {
                this.tableGasConcentrations.TableName = "Concentrations" + this.TableName;
                this.tableGasConcentrations.BeginCell = "GasConcentrations";
                return this.tableGasConcentrations;
            }
            set
            {
                this.tableGasConcentrations = value;
            }
        }

        [Description("Sensor X$ Reading (10 Row * 5 Column)")]
        [DisplayName("Sensor X$ Reading")]
        [Browsable(true), ReadOnly(false)]
        public Table4Gas GasReading
        {
            get
            {
                this.tableGasReading.TableName = "Reading" + this.TableName;
                this.tableGasReading.BeginCell = "Reading";
                return this.tableGasReading;
            }
            set
            {
                this.tableGasReading = value;
            }
        }

        /// <summary>
        /// Copies the int arrays into the grid tables and gives them their shape. Temperatures form
        /// one row by the column count, concentrations form one column by the row count, and
        /// readings use rows by columns. ItemNums is always the full array length (5, 10 or 50),
        /// whatever part of the table is shown. IsSigned is set because the values are signed ints.
        /// </summary>
        private void RefreshTable()
        {
            this.tableGasDetTemp.TableColumn = this.GasTableColumn;
            this.tableGasDetTemp.TableRow = "1";
            this.tableGasDetTemp.ItemNums = (ushort)this.intGasDetTemp.Length;
            this.tableGasDetTemp.IsSigned = true;
            for (int i = 0; i < this.intGasDetTemp.Length; i++)
            {
                this.tableGasDetTemp.iTableData[i] = this.intGasDetTemp[i];
            }

            this.tableGasConcentrations.TableColumn = "1";
            this.tableGasConcentrations.TableRow = this.GasTableRow;
            this.tableGasConcentrations.ItemNums = (ushort)this.intGasConcentrations.Length;
            this.tableGasConcentrations.IsSigned = true;
            for (int i = 0; i < this.intGasConcentrations.Length; i++)
            {
                this.tableGasConcentrations.iTableData[i] = this.intGasConcentrations[i];
            }

            this.tableGasReading.TableColumn = this.GasTableColumn;
            this.tableGasReading.TableRow = this.GasTableRow;
            this.tableGasReading.ItemNums = (ushort)this.intGasReading.Length;
            this.tableGasReading.IsSigned = true;
            for (int i = 0; i < this.intGasReading.Length; i++)
            {
                this.tableGasReading.iTableData[i] = this.intGasReading[i];
            }
        }

        public void CalculateChksum()
        {
            // Calculate check sum and assign it to byCheckSum
            // It should be a sum of the first 507 bytes
            int chksum = 0;
            // The record is serialized to memory so the sum covers exactly the bytes that would be
            // written, including the grid edits that Serialize pulls in.
            MemoryStream ms = new MemoryStream();
            this.Serialize(ms);
            byte[] buf = ms.GetBuffer();

            // GetBuffer can return more bytes than were written, so the loop is capped by both 507
            // and the buffer length. Any unused tail is zero and adds nothing.
            for (int i = 0; i < 507 && i < buf.Length; i++)
            {
                chksum += buf[i];
            }

            // Stores the int sum in the platform's byte order, as BitConverter produces it. For
            // example, a sum of 300 becomes bytes 0x2C, 0x01, 0x00, 0x00 on a little-endian
            // machine.
            byCheckSum = BitConverter.GetBytes(chksum);
        }

        public void WriteToStream(StreamWriter sw)
        {
            // Dumps the record's ToString text through the shared DUMPLINE format.
            sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
        }

        public void WriteToXML(XmlWriter writer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writing to Stream.Null uses only the first phase, which syncs the grid tables into the
        /// arrays. The row and column setters rely on this.
        /// </summary>
        public void Serialize(Stream fs)
        {
            for (int i = 0; i < this.intGasDetTemp.Length; i++)
            {
                this.intGasDetTemp[i] = this.tableGasDetTemp.iTableData[i];
            }

            for (int i = 0; i < this.intGasConcentrations.Length; i++)
            {
                this.intGasConcentrations[i] = this.tableGasConcentrations.iTableData[i];
            }

            for (int i = 0; i < this.intGasReading.Length; i++)
            {
                this.intGasReading[i] = this.tableGasReading.iTableData[i];
            }

            // Refreshes byte 0 from compensationBitmap, so changes made directly on the
            // CompensationBitmap object still reach the output.
            this.byGasCompensationBitmap.BigUint2Byte[0] = this.compensationBitmap.Bitmap;
            this.byGasCompensationBitmap.Serialize(fs);
            this.byGasSubId.Serialize(fs);
            fs.Write(chGasName, 0, chGasName.Length);
            this.byGasUnitCode.Serialize(fs);
            fs.Write(chGasUnitName, 0, chGasUnitName.Length);
            this.intGasTableRow.Serialize(fs);
            this.intGasTableColumn.Serialize(fs);

            // Writer int value to memory stream
            BinaryWriter writer = new BinaryWriter(fs);
            for (int i = 0; i < this.intGasDetTemp.Length; i++)
            {
                writer.Write(this.intGasDetTemp[i]);
            }
            for (int i = 0; i < this.intGasConcentrations.Length; i++)
            {
                writer.Write(this.intGasConcentrations[i]);
            }
            for (int i = 0; i < this.intGasReading.Length; i++)
            {
                writer.Write(this.intGasReading[i]);
            }

            fs.Write(byReserved, 0, byReserved.Length);
            // The stored checksum is written as it stands. CalculateChksum must run before
            // serializing if it has to match the current contents.
            fs.Write(byCheckSum, 0, byCheckSum.Length);
        }

        /// <summary>
        /// Reads fields in the same order and with the same byte orders that Serialize uses. Any
        /// change to one method's layout has to be made in the other.
        /// </summary>
        public void Deserialize(Stream fs)
        {
            byGasCompensationBitmap.Deserialize(fs);
            byGasSubId.Deserialize(fs);
            fs.Read(chGasName, 0, chGasName.Length);
            byGasUnitCode.Deserialize(fs);
            fs.Read(chGasUnitName, 0, chGasUnitName.Length);
            intGasTableRow.Deserialize(fs);
            intGasTableColumn.Deserialize(fs);

            // Rebuilds the grid-facing bitmap object from the byte just read.
            this.compensationBitmap.Bitmap = this.byGasCompensationBitmap.BigUint2Byte[0];

            BinaryReader reader = new BinaryReader(fs);
            // Read int value from memory stream
            for (int i = 0; i < this.intGasDetTemp.Length; i++)
            {
                this.intGasDetTemp[i] = reader.ReadInt32();
            }
            for (int i = 0; i < this.intGasConcentrations.Length; i++)
            {
                this.intGasConcentrations[i] = reader.ReadInt32();
            }
            for (int i = 0; i < this.intGasReading.Length; i++)
            {
                this.intGasReading[i] = reader.ReadInt32();
            }

            fs.Read(byReserved, 0, byReserved.Length);
            fs.Read(byCheckSum, 0, byCheckSum.Length);

            // Pushes the freshly read arrays into the grid tables. Without this step, the next
            // Serialize would overwrite the loaded values with the old grid contents.
            RefreshTable();
        }

        public byte[] ToBytes()
        {
            // ToArray returns only the written bytes, unlike the GetBuffer call used for the
            // checksum.
            MemoryStream ms = new MemoryStream();
            this.Serialize(ms);
            return ms.ToArray();
        }

        public byte[] ToBinaryBytes()
        {
            // Gives the same bytes as ToBytes.
            return this.ToBytes();
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Fixes the property grid order to the record's field order. TableName is left out
            // because it is not browsable.
            string[] sorts = 
            { 
                "GasCompensationBitmap", "GasSubId", 
                "GasUnitCode", "GasTableRow", "GasTableColumn",
                "GasDetTemp", "GasConcentrations", "GasReading"    
            };

            return TypeDescriptor.GetProperties(this.GetType(), attributes).Sort(sorts);
        }
    }
}
