/*
 * Holds a gas sensor map record as fixed-width raw fields and exposes them as string and enum
 * properties for a property grid. Serialize with FileAccess.Write lays the fields out as four
 * checksummed sections followed by the gas compensation blocks. When the target is a file and
 * Bit00 of the encryption bitmap is 0, the lookup-table section is XXTEA-encrypted. Serialize with
 * FileAccess.Read fills only the basic-info words from sensor sub-ID to warm-up time. Before a
 * file write, CalculateChksum serializes the object into memory, sums fixed byte ranges and stores
 * the sums in the checksum fields that the real write then emits. Property setters translate names
 * through TypeHelper dictionaries, check the two ranges and the minimum calibration value against
 * each other, and report rejections in a MessageBox.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Xml;
using System.Windows.Forms;


namespace BitMap.Protocol
{
    /// <summary>
    /// [Serializable] marks the type for runtime serialization, which is separate from the
    /// hand-written byte layout that Serialize produces.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SimpleLarkGasConverter))]
    public class SimpleLarkGas : MyCustomTypeDescriptor, IBitMapWriter
    {
        /// <summary>
        /// The first entry matches the Category text on the basic-info properties below, leading
        /// space included.
        /// </summary>
        private List<string> categorys = new List<string>()
        {
            " Basic Info",
            " Lookup Table",
            " User Calibration Data",
            "\x00A0Manufactory Calibration Data",
            "\x00A0X$ Gas Compensation",
        };

        /// <summary>
        /// Raw fields are kept at their record widths. The array lengths here are the byte counts
        /// Serialize writes, and the write order in Serialize, not this declaration order, fixes
        /// where each field lands.
        /// </summary>
        private byte[] byMapVersion = new byte[4];

        private BigEndianInt bySensorID = new BigEndianInt();
        /// <summary>
        /// The SensorSN setter replaces this array, and encrypted writes copy its first 16 bytes as
        /// a key when Bit01 is set, so it must keep at least 16 bytes.
        /// </summary>
        private byte[] bySerialNumber = new byte[16];

        private BigEndianInt byGasIndex = new BigEndianInt();

        private BigEndianInt bySensorSubID = new BigEndianInt();
        /// <summary>
        /// Fixed 12-byte name field; the SensorSubType setter swaps in a space-padded ASCII copy of
        /// the matched name.
        /// </summary>
        private byte[] byGasName = new byte[12];
        private BigEndianInt chUnitCode = new BigEndianInt();
        private byte[] chUnitName = new byte[8];
        private BigEndianInt byRange1 = new BigEndianInt();
        private BigEndianInt byRange2 = new BigEndianInt();
        private BigEndianInt byAlarmLimit1 = new BigEndianInt();
        private BigEndianInt byAlarmLimit2 = new BigEndianInt();
        private BigEndianInt byAlarmSTEL = new BigEndianInt();
        private BigEndianInt byAlarmTWA = new BigEndianInt();
        private BigEndianInt bySignalPolarity = new BigEndianInt();
        private BigEndianInt byDriftAlarm = new BigEndianInt();
        private BigEndianInt byDivideFactor = new BigEndianInt();
        private BigEndianInt byResolution = new BigEndianInt();
        private BigEndianInt byDecimalPoint = new BigEndianInt();
        private BigEndianInt byCalibrationType = new BigEndianInt();
        private BigEndianInt byMinimumCalibrationValue = new BigEndianInt();
        private BigEndianInt byWarmupTime = new BigEndianInt();

        private BigEndianInt byTempCompensationTypeZero = new BigEndianInt();
        /// <summary>
        /// Each compensation type word is followed on write by these five floats, so each of the
        /// three groups is one word and 20 bytes of floats.
        /// </summary>
        private float[] fTempCompensationCoefficientsZero = new float[5];
        private BigEndianInt byTempCompensationTypeSensitivity = new BigEndianInt();
        private float[] fTempCompensationCoefficientsSensitivity = new float[5];
        private BigEndianInt byHumidityCompensationType = new BigEndianInt();
        private float[] fHumidityCompensationCoefficients = new float[5];


        /// <summary>
        /// In a new object this stays zero-filled, because the 0xFF fill in NewLarkGas reaches only
        /// the basic-info words.
        /// </summary>
        private byte[] byReserved1 = new byte[336];
        /// <summary>
        /// Checksum fields are overwritten by CalculateChksum and written at the end of their
        /// section, just past the range that gets summed.
        /// </summary>
        private byte[] byCheckSum1 = new byte[4];


        private BigEndianInt byEncryptionFlag = new BigEndianInt();
        /// <summary>
        /// All 32 bytes are written and counted in the encrypted-section checksum, but at most the
        /// first 16 ever form the XXTEA key.
        /// </summary>
        private byte[] byEncryptionKey = new byte[32];

        private BigEndianInt byTableRowNumber = new BigEndianInt();
        private BigEndianInt byTableColumnNumber = new BigEndianInt();
        /// <summary>
        /// These raw arrays are what WriteTables emits. CopyTable refills them from the Table4Gas
        /// editors on every write, so values placed here directly are replaced at that point.
        /// </summary>
        private uint[] intChamberTemp = new uint[MaxColumn];
        private uint[] intDetectorTemp = new uint[MaxColumn];
        private uint[] intIRSourceKey = new uint[MaxColumn];
        private uint[] intConcentrations = new uint[MaxRow];//20 Table Row Number Max
        private uint[] intTableDetect = new uint[MaxColumn * MaxRow];//160 Table Row Number * Column Number Max
        private uint[] intTableReference = new uint[MaxColumn * MaxRow];
        private uint[] intTableB01 = new uint[MaxColumn];//8 Table Column Number Max
        private uint[] intTableB1 = new uint[MaxColumn * MaxRow];

        private byte[] byReserved2 = new byte[384];
        private byte[] byCheckSum2 = new byte[4];


        private BigEndianInt byUserCaliBitmap = new BigEndianInt();
        /// <summary>
        /// Six signed ints, written by BinaryWriter in little-endian order after the bitmap word.
        /// </summary>
        private int[] intUserCaliDataZero = new int[6];//6 Table Row Number Max
        private byte[] byReserved3 = new byte[340];
        private byte[] byCheckSum3 = new byte[4];

        private BigEndianInt byManufactoryCaliBitmap = new BigEndianInt();
        private int[] intManufactoryCaliDataZero = new int[6];
        private byte[] byReserved4 = new byte[340];
        private byte[] byCheckSum4 = new byte[4];

        /// <summary>
        /// The array length sets how many compensation blocks follow the manufactory section in the
        /// written record.
        /// </summary>
        private GasCompensation[] gasCompensation = new GasCompensation[4];

        /// <summary>
        /// Editor-side bitmaps start at 0xFF. On write only their Bitmap byte is copied into the
        /// raw words. Bit00 and Bit01 of the encryption bitmap decide whether the tables are
        /// encrypted and which key is used.
        /// </summary>
        private UserCalBitmap userCalBitmap = new UserCalBitmap(0xFF);
        private FactoryCalBitmap factoryCalBitmap = new FactoryCalBitmap(0xFF);
        private EncryptionBitmap encryptionBitmap = new EncryptionBitmap(0xFF);

        /// <summary>
        /// tableLookup only has its refresh flag cleared by the read path. The other eight tables
        /// are copied into the matching raw arrays before each write.
        /// </summary>
        private Table4Gas tableLookup = new Table4Gas();
        private Table4Gas tableChamberTemp = new Table4Gas();
        private Table4Gas tableDetectorTemp = new Table4Gas();
        private Table4Gas tableIRSourceKey = new Table4Gas();
        private Table4Gas tableConcentrations = new Table4Gas();
        private Table4Gas tableTableDetect = new Table4Gas();
        private Table4Gas tableTableReference = new Table4Gas();
        private Table4Gas tableTableB01 = new Table4Gas();
        private Table4Gas tableTableB1 = new Table4Gas();

        /// <summary>
        /// These sizes set the raw table arrays. The fixed 2520-byte encrypted block in Serialize
        /// is computed for 8 columns by 20 rows, so changing either value also changes that length.
        /// </summary>
        const uint MaxColumn = 8;
        const uint MaxRow = 20;

        /// <summary>
        /// Passing true leaves every field at its array or constructor default so that a file load
        /// can fill it.
        /// </summary>
        public SimpleLarkGas(bool bReadFromFile)
        {
            // A file-backed object skips all defaults. Arrays stay zeroed and every header word
            // keeps what its constructor gives until the caller loads data.
            if (bReadFromFile)
                return;
            NewLarkGas();
        }

        /// <summary>
        /// The defaults come from a 0xFF-filled stream, so fields that are never set read back as
        /// all-ones (erased) values before the fixed defaults below are applied.
        /// </summary>
        void NewLarkGas()
        {
            MemoryStream fs = new MemoryStream();
            // The loop starts at 1, so 10*1024-1 bytes are written.
            for (int i = 1; i < 10 * ConstSetting.SensorMapSize; i++)
                fs.WriteByte(0xFF);
            // The writes left the position at the end, so without this rewind the read that
            // follows would find no bytes.
            fs.Seek(0, SeekOrigin.Begin);

            // Besides filling sub-ID through warm-up time with 0xFF, this Read also marks SensorSN
            // read-only and clears tableLookup.NeedRefresh, so a new object gets those effects
            // too.
            this.Serialize(fs, FileAccess.Read);

            // The map version bytes are set directly; the MapVersion getter turns them into
            // characters and trims padding.
            byMapVersion[0] = 0x20;
            byMapVersion[1] = 0x20;
            byMapVersion[2] = 0x20;
            byMapVersion[3] = 0x41;

            for (int i = 0; i < byEncryptionKey.Length; i++)
                byEncryptionKey[i] = 0x00;

            // Row and column counts start at the table maxima, 20 rows by 8 columns.
            byTableRowNumber.BigUint = MaxRow;
            byTableColumnNumber.BigUint = MaxColumn;
            // These lines overwrite some words just read as 0xFF: divide factor, polarity and
            // calibration type. The three compensation types lie outside the read range and are
            // set here from their constructor state. Calibration type 2 displays as
            // GasCalcType[1].
            byDivideFactor.BigUint = 0;
            bySignalPolarity.BigUint = (uint)EnumPolarity.Negetive;
            byCalibrationType.BigUint = 2;
            byTempCompensationTypeZero.BigUint = 1;
            byTempCompensationTypeSensitivity.BigUint = 1;
            byHumidityCompensationType.BigUint = 1;
        }

        /// <summary>
        /// Read consumes from the current stream position and expects to sit at the sensor sub-ID.
        /// Write produces the whole record, starting with the map version.
        /// </summary>
        public void Serialize(Stream stream, FileAccess access)
        {
            // Reading fills only the sensor sub-ID through warm-up time from the current stream
            // position, and it marks the serial number read-only afterwards.
            if (access == FileAccess.Read)
            {
                // The BinaryReader and each word's Deserialize share one stream, so each read
                // continues where the last one stopped, and the order here is the byte order of
                // the fields.
                BinaryReader reader = new BinaryReader(stream);
                bySensorSubID.Deserialize(stream);
                reader.Read(byGasName, 0, byGasName.Length);
                chUnitCode.Deserialize(stream);
                reader.Read(chUnitName, 0, chUnitName.Length);
                byRange1.Deserialize(stream);
                byRange2.Deserialize(stream);
                byAlarmLimit1.Deserialize(stream);
                byAlarmLimit2.Deserialize(stream);
                byAlarmSTEL.Deserialize(stream);
                byAlarmTWA.Deserialize(stream);
                bySignalPolarity.Deserialize(stream);
                byDriftAlarm.Deserialize(stream);
                byDivideFactor.Deserialize(stream);
                byResolution.Deserialize(stream);
                byDecimalPoint.Deserialize(stream);
                byCalibrationType.Deserialize(stream);
                byMinimumCalibrationValue.Deserialize(stream);
                byWarmupTime.Deserialize(stream);

                tableLookup.NeedRefresh = false;
                CommonSetting.SetPropertyReadOnly(this, "SensorSN", true);
                return;
            }

            // Any access other than Read or Write does nothing.
            if (access != FileAccess.Write)
                return;

            // Grid-edited tables are copied into the raw arrays before the raw arrays are written;
            // CopyTable reads as many entries as the target array holds.
            CopyTable(tableChamberTemp, intChamberTemp);
            CopyTable(tableDetectorTemp, intDetectorTemp);
            CopyTable(tableIRSourceKey, intIRSourceKey);
            CopyTable(tableConcentrations, intConcentrations);
            CopyTable(tableTableDetect, intTableDetect);
            CopyTable(tableTableReference, intTableReference);
            CopyTable(tableTableB01, intTableB01);
            CopyTable(tableTableB1, intTableB1);

            // Only the lowest byte of each bitmap word is set from the editor; the other three
            // bytes keep what was loaded.
            byEncryptionFlag.BigUint2Byte[0] = encryptionBitmap.Bitmap;
            byUserCaliBitmap.BigUint2Byte[0] = userCalBitmap.Bitmap;
            byManufactoryCaliBitmap.BigUint2Byte[0] = factoryCalBitmap.Bitmap;

            // Checksums are recomputed only for file output; CalculateChksum itself serializes
            // into a MemoryStream, so this test also keeps that inner call from recursing.
            if (stream is FileStream)
                CalculateChksum();

            // From here the call order is the record layout. Header words go through their own
            // Serialize, while byte arrays, floats and ints go through this writer, which emits
            // numbers in little-endian order.
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(byMapVersion);
            bySensorID.Serialize(stream);
            writer.Write(bySerialNumber);
            byGasIndex.Serialize(stream);
            bySensorSubID.Serialize(stream);
            writer.Write(byGasName);
            byRange1.Serialize(stream);
            byRange2.Serialize(stream);
            byAlarmLimit1.Serialize(stream);
            byAlarmLimit2.Serialize(stream);
            byAlarmSTEL.Serialize(stream);
            byAlarmTWA.Serialize(stream);
            bySignalPolarity.Serialize(stream);
            byDriftAlarm.Serialize(stream);
            byDivideFactor.Serialize(stream);
            byResolution.Serialize(stream);
            byDecimalPoint.Serialize(stream);
            byCalibrationType.Serialize(stream);
            byMinimumCalibrationValue.Serialize(stream);
            byWarmupTime.Serialize(stream);

            // Each compensation group is a type word and five floats, written in the order zero,
            // sensitivity, humidity.
            byTempCompensationTypeZero.Serialize(stream);
            foreach (float coefficient in fTempCompensationCoefficientsZero)
                writer.Write(coefficient);
            byTempCompensationTypeSensitivity.Serialize(stream);
            foreach (float coefficient in fTempCompensationCoefficientsSensitivity)
                writer.Write(coefficient);
            byHumidityCompensationType.Serialize(stream);
            foreach (float coefficient in fHumidityCompensationCoefficients)
                writer.Write(coefficient);

            // The reserved bytes pad section 1. The checksum is written last, so CalculateChksum's
            // range can stop before it.
            writer.Write(byReserved1);
            writer.Write(byCheckSum1);

            // The flag and key are written in plain text ahead of the table block in both
            // branches.
            byEncryptionFlag.Serialize(stream);
            writer.Write(byEncryptionKey);

            // Table encryption happens only when writing to a file and Bit00 of the encryption
            // bitmap is 0; memory streams, including the checksum pass, always get the plain
            // tables.
            if (stream is FileStream && encryptionBitmap.Bit00 == 0)
            {
                // The plain stream receives exactly the bytes the else branch would write, so the
                // ciphertext covers the same row, column, table and reserved content.
                MemoryStream plainStream = new MemoryStream();
                BinaryWriter plainWriter = new BinaryWriter(plainStream);
                byTableRowNumber.Serialize(plainStream);
                byTableColumnNumber.Serialize(plainStream);
                WriteTables(plainWriter);
                plainWriter.Write(byReserved2);

                // Rewind so that Read copies from the first header word.
                plainStream.Seek(0, SeekOrigin.Begin);
                // The encrypted block is a fixed 2520 bytes: two 4-byte header words plus the uint
                // tables (8+8+8+20+160+160+8+160 = 532 values, 2128 bytes) plus the 384-byte
                // reserved area, i.e. 8 + 2128 + 384 = 2520.
                byte[] plainData = new byte[2520];
                plainStream.Read(plainData, 0, plainData.Length);

                byte[] key = new byte[16];
                // Bit01 chooses the key: 0 takes the stored encryption key, otherwise the sensor
                // serial number; either way only the first 16 bytes are used.
                byte[] keySource = encryptionBitmap.Bit01 == 0 ? byEncryptionKey : bySerialNumber;
                // Example: with Bit01 = 1 the key is bytes 0 through 15 of the serial number
                // array. Bytes 16 to 31 of the stored key are not used by either choice.
                for (int i = 0; i < key.Length; i++)
                    key[i] = keySource[i];

                // XXTEA takes a 128-bit key, which matches the 16 bytes copied above.
                byte[] encrypted = XXTEA.Encrypt(plainData, key);
                // The ciphertext goes into the file in place of the row, column, table and
                // reserved bytes.
                writer.Write(encrypted, 0, encrypted.Length);

                // When the tables are encrypted, section 2's checksum is the byte sum of the flag
                // word, the 32-byte key and the ciphertext, and it replaces the value
                // CalculateChksum produced from the plain data.
                uint uCheckSum = 0;
                for (int i = 0; i < 4; i++)
                    uCheckSum += byEncryptionFlag.BigUint2Byte[i];
                foreach (byte b in byEncryptionKey)
                    uCheckSum += b;
                foreach (byte b in encrypted)
                    uCheckSum += b;
                // BitConverter writes the host's byte order (little-endian on Windows), unlike the
                // big-endian header fields.
                byCheckSum2 = BitConverter.GetBytes(uCheckSum);
            }
            else
            {
                // On the unencrypted path the same fields go straight to the target stream.
                // CalculateChksum always takes this path, because it writes to a MemoryStream.
                byTableRowNumber.Serialize(stream);
                byTableColumnNumber.Serialize(stream);
                WriteTables(writer);
                writer.Write(byReserved2);
            }
            // This write comes after the branch, so the encrypted-path sum set above is the one
            // that reaches the file.
            writer.Write(byCheckSum2);

            // Sections 3 and 4 share one shape: a bitmap word, six ints, 340 reserved bytes, then
            // the checksum.
            byUserCaliBitmap.Serialize(stream);
            foreach (int data in intUserCaliDataZero)
                writer.Write(data);
            writer.Write(byReserved3);
            writer.Write(byCheckSum3);

            byManufactoryCaliBitmap.Serialize(stream);
            foreach (int data in intManufactoryCaliDataZero)
                writer.Write(data);
            writer.Write(byReserved4);
            writer.Write(byCheckSum4);

            // Every gasCompensation slot is dereferenced, so all four must be filled before
            // writing.
            for (int i = 0; i < gasCompensation.Length; i++)
                gasCompensation[i].Serialize(stream);
        }

        /// <summary>
        /// Each source entry is turned into its byte image and the first four bytes are read back
        /// as a uint, so the bit pattern is carried over rather than converted numerically.
        /// table.iTableData must hold at least target.Length entries, or indexing throws.
        /// </summary>
        private static void CopyTable(Table4Gas table, uint[] target)
        {
            for (int i = 0; i < target.Length; i++)
                target[i] = BitConverter.ToUInt32(BitConverter.GetBytes(table.iTableData[i]), 0);
        }

        /// <summary>
        /// The order of the eight arrays here is the table order in the record, and both the
        /// encrypted and the plain branch rely on it. That is 532 uints of 4 bytes each.
        /// </summary>
        private void WriteTables(BinaryWriter writer)
        {
            foreach (uint value in intChamberTemp)
                writer.Write(value);
            foreach (uint value in intDetectorTemp)
                writer.Write(value);
            foreach (uint value in intIRSourceKey)
                writer.Write(value);
            foreach (uint value in intConcentrations)
                writer.Write(value);
            foreach (uint value in intTableDetect)
                writer.Write(value);
            foreach (uint value in intTableReference)
                writer.Write(value);
            foreach (uint value in intTableB01)
                writer.Write(value);
            foreach (uint value in intTableB1)
                writer.Write(value);
        }

        /// <summary>
        /// Example: a sub-type name A with unit B gives "A(B)". If either lookup finds nothing, as
        /// with an all-ones ID, the result is empty. WriteToStream prints this text.
        /// </summary>
        public override string ToString()
        {
            // A sub-ID of zero shows only the sub-type name, with no unit.
            if (this.bySensorSubID.BigUint == 0) return this.SensorSubType;

            if (this.SensorSubType.Length > 0 && this.UnitCode.Length > 0)
            {
                return this.SensorSubType + "(" + this.UnitCode + ")";
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Walks the descriptor properties of obj and writes one line per non-null value, as
        /// prefix, " -- ", display name, " : ", value. Null values are skipped without a line.
        /// </summary>
        void DumpObjects(StreamWriter writer, object obj, string strPreset)
        {
            PropertyDescriptorCollection propertyDescriptorCollection = TypeDescriptor.GetProperties(obj);
            foreach (PropertyDescriptor property in propertyDescriptorCollection)
            {
                object displayName = property.DisplayName, value = property.GetValue(obj);
                // Nested bitmap objects write their own summary line rather than a property line.
                if (value is IBitMapWriter)
                {
                    (value as IBitMapWriter).WriteToStream(writer);
                }
                else if (value != null)
                {
                    writer.WriteLine(strPreset + " -- " + displayName.ToString() + " : " + value.ToString());
                }
            }
        }

        /// <summary>
        /// File.CreateText creates or overwrites the file. The finally block closes the writer even
        /// if a property getter throws mid-dump, so the lines written so far are kept.
        /// </summary>
        public void WriteToFile(string filename)
        {
            StreamWriter sw = null;
            try
            {
                sw = File.CreateText(filename);
                this.DumpObjects(sw, this, " ");
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }


        #region Basic Info category


        [DisplayName("Map Version")]
        [Description("A, B, C, D ")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(true)]
        public string MapVersion
        {
            get
            {
                // Example: bytes FF FF FF FF become four NULs, and the trim leaves an empty
                // string.
                char[] ch = new char[byMapVersion.Length];
                for (int i = 0; i < byMapVersion.Length; i++)
                    if (byMapVersion[i] == 0xFF)
                        ch[i] = (char)0x0;
                    else
                        ch[i] = (char)byMapVersion[i];
                // 0xFF bytes count as erased and become NUL, which the trim removes along with
                // padding spaces.
                return new string(ch, 0, byMapVersion.Length).Trim(new char[] { (char)0x0, ' ' });

                
            }
        }

        [DisplayName("Sensor Type")]
        [Description("Sensor Classification. Defined in document S00-0000-002")]
        [Category(" Basic Info")]
        [TypeConverter(typeof(SensorIDConverter))]
        [Browsable(false)]
        [ReadOnly(true)]
        public string SensorType
        {
            get
            {
                // Scans every pair, comparing the byte key with the uint ID. An ID above 255, such
                // as the all-ones value, never matches and reads as empty.
                Dictionary<byte, string>.Enumerator typeEnum = TypeHelper.SensorTypeDict.GetEnumerator();
                while (typeEnum.MoveNext())
                {
                    KeyValuePair<byte, string> pair = typeEnum.Current;
                    if (pair.Key == this.bySensorID.BigUint)
                        return pair.Value;
                }
                return "";
            }
            set
            {
                if (value == "")
                {
                    // An empty string stores all-ones, the same value as an erased field.
                    this.bySensorID.BigUint = 0xFFFFFFFF;
                    return;
                }
                // Every pair is checked without stopping, so if a name appears twice the last
                // match in enumeration order sets the ID.
                Dictionary<byte, string>.Enumerator typeEnum = TypeHelper.SensorTypeDict.GetEnumerator();
                while (typeEnum.MoveNext())
                {
                    KeyValuePair<byte, string> pair = typeEnum.Current;
                    // A name not found in the dictionary leaves the ID unchanged.
                    if (pair.Value == value)
                        this.bySensorID.BigUint = pair.Key;
                }
            }
        }

        /// <summary>
        /// Parsed form of the serial number. The getter creates a default one on first use and
        /// formats this object; the setter replaces it together with bySerialNumber.
        /// </summary>
        private SerialNumber sensorSN;

        [DisplayName("Sensor Serial Number")]
        [Description("1st No. is hardware version. " + "\n" + "2nd and 3rd No. are firmware version. " + "\n" + "4th-7th No. are product model series number. " + "\n" + "8th-12th No. are running water No. " + "\n" + "13th to 16th No. are YYMM.")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(true)]
        public string SensorSN
        {
            get
            {
                if (sensorSN == null)
                    sensorSN = new SerialNumber();
                return sensorSN.ToString();
            }
            set
            {
                // The byte array becomes whatever ToBytes returns, and that length is the width
                // written into the header.
                this.sensorSN = SerialNumber.ConvertFrom(value);
                this.bySerialNumber = this.sensorSN.ToBytes();
            }
        }

        [DisplayName("Gas Number")]
        [Description("Gas number in LARK-2 sensor module:1, 2, 3, 4, etc.")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(true)]
        public string GasNumber
        {
            get
            {
                // Like the other numeric properties, this value converts both ways through the
                // CommonSetting helpers and lives in a header word.
                return CommonSetting.MyToString(this.byGasIndex.BigUint);
            }
            set
            {
                this.byGasIndex.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas Sensor SubID")]
        [Description("Sensor Classification. Defined in document S00-0000-002")]
        [Category(" Basic Info")]
        [TypeConverter(typeof(SensorSubIDConverter))]
        [Browsable(true), ReadOnly(true)]
        public string SensorSubType
        {
            get
            {
                // Returns the first string of the matching entry. Keys are ints compared with the
                // uint ID, so a negative key never matches.
                Dictionary<int, string[]>.Enumerator typeEnum = TypeHelper.SensorSubIdDict.GetEnumerator();
                while (typeEnum.MoveNext())
                {
                    KeyValuePair<int, string[]> pair = typeEnum.Current;
                    if (pair.Key == this.bySensorSubID.BigUint)
                        return pair.Value[0];
                }
                return "";
            }
            set
            {
                if (value == "")
                {
                    this.bySensorSubID.BigUint = 0xFFFFFFFF;
                    return;
                }
                Dictionary<int, string[]>.Enumerator typeEnum = TypeHelper.SensorSubIdDict.GetEnumerator();
                while (typeEnum.MoveNext())
                {
                    KeyValuePair<int, string[]> pair = typeEnum.Current;
                    // A match also rewrites the gas name. Example: "AB" becomes ten spaces
                    // followed by "AB", 12 bytes. Encoding.ASCII turns non-ASCII characters into
                    // '?'.
                    if (pair.Value[0] == value)
                    {
                        this.bySensorSubID.BigUint = (uint)pair.Key;
                        string valueTemp = value;
                        // The name is left-padded with spaces to the fixed field width; a longer
                        // name would replace the array with one larger than 12 bytes and shift the
                        // layout that follows.
                        while (valueTemp.Length < this.byGasName.Length)
                            valueTemp = " " + valueTemp;
                        this.byGasName = System.Text.Encoding.ASCII.GetBytes(valueTemp);
                    }
                }
            }
        }

        [DisplayName("Unit Code")]
        [Description("Defined in document S00-0000-003")]
        [Category(" Basic Info")]
        [TypeConverter(typeof(UnitCodeConverter))]
        [Browsable(true)]
        [ReadOnly(true)]
        public string UnitCode
        {
            get
            {
                Dictionary<byte, string>.Enumerator typeEnum = TypeHelper.ReadingUnitDict.GetEnumerator();
                while (typeEnum.MoveNext())
                {
                    KeyValuePair<byte, string> pair = typeEnum.Current;
                    // Same lookup as SensorType, so an all-ones unit code reads as empty, which
                    // also empties ToString.
                    if (pair.Key == this.chUnitCode.BigUint)
                        return pair.Value;
                }
                return "";
            }
            set
            {
                if (value == "")
                {
                    this.chUnitCode.BigUint = 0xFFFFFFFF;
                    return;
                }
                Dictionary<byte, string>.Enumerator typeEnum = TypeHelper.ReadingUnitDict.GetEnumerator();
                while (typeEnum.MoveNext())
                {
                    KeyValuePair<byte, string> pair = typeEnum.Current;
                    if (pair.Value == value)
                    {
                        // The code word and the padded 8-byte unit name are set together for a
                        // matched unit.
                        this.chUnitCode.BigUint = pair.Key;
                        string valueTemp = value;
                        // The unit name is padded to the 8-byte field width in the same way, with
                        // the same result for longer names.
                        while (valueTemp.Length < this.chUnitName.Length)
                            valueTemp = " " + valueTemp;
                        this.chUnitName = System.Text.Encoding.ASCII.GetBytes(valueTemp);
                    }
                }
            }
        }

        [DisplayName("Gas Range 1")]
        [Description("Gas low concentration, high precision range. Range 1 is lower than Range 2.")]
        [Category(" Basic Info")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string GasRange1
        {
            get
            {
                return CommonSetting.MyToString(this.byRange1.BigUint);
            }
            set
            {
                uint uValue = CommonSetting.ToUint(value);

                // Range checks run only for non-empty input; an empty entry is stored without
                // checks.
                if (value != "")
                {
                    // The check compares with the raw Range 2 word. Example: with Range 2 = 500, a
                    // new Range 1 of 600 is rejected and the old value stays.
                    if (this.GasRange2 != "" && uValue > this.byRange2.BigUint)
                    {
                        MessageBox.Show("Range 1 should not be greater than Range 2.");
                        return;
                    }
                    // Example: with Range 1 = 1000, a minimum calibration value below 250 is
                    // rejected.
                    if (this.MinimumCalibrationValue != "" && this.byMinimumCalibrationValue.BigUint < uValue / 4)
                    {
                        MessageBox.Show("Minimum Calibration Value should not be less than 25% of Range 1.");
                        return;
                    }
                }

                this.byRange1.BigUint = uValue;
            }
        }

        [DisplayName("Gas Range 2")]
        [Description("Gas High concentration, Low Precision Reading Range. Range 2 is higher than Range 1.")]
        [Category(" Basic Info")]
        [Browsable(true), ReadOnly(true)]
        public string GasRange2
        {
            get
            {
                return CommonSetting.MyToString(this.byRange2.BigUint);
            }
            set
            {
                uint uValue = CommonSetting.ToUint(value);

                if (value != "")
                {
                    // Example: with Range 1 = 1000, a new Range 2 of 800 is rejected. A new Range
                    // 2 below the stored minimum calibration value is also rejected.
                    if (this.GasRange1 != "" && this.byRange1.BigUint > uValue)
                    {
                        MessageBox.Show("Range 2 should not be less than Range 1.");
                        return;
                    }
                    if (this.MinimumCalibrationValue != "" && this.byMinimumCalibrationValue.BigUint > uValue)
                    {
                        MessageBox.Show("Minimum Calibration Value should not be greater than Range 2.");
                        return;
                    }
                }


                this.byRange2.BigUint = uValue;
            }
        }

        [DisplayName("Gas Alarm Limit 1")]
        [Description("Gas Low Alarm Value")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(false)]
        public string AlarmLimit1
        {
            get
            {
                return CommonSetting.MyToString(this.byAlarmLimit1.BigUint);
            }
            set
            {
                // Alarm limits have no checks against the ranges or against each other; whatever
                // ToUint returns is stored.
                this.byAlarmLimit1.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas Alarm Limit 2")]
        [Description("Gas High Alarm Value")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(false)]
        public string AlarmLimit2
        {
            get
            {
                return CommonSetting.MyToString(this.byAlarmLimit2.BigUint);
            }
            set
            {
                this.byAlarmLimit2.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas STEL Limit")]
        [Description("Alarm Limit of 15 min moving average value")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(false)]
        public string AlarmSTEL
        {
            get
            {
                return CommonSetting.MyToString(this.byAlarmSTEL.BigUint);
            }
            set
            {
                this.byAlarmSTEL.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas TWA Limit")]
        [Description("Alarm Limit of 8 hour moving average value")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(false)]
        public string AlarmTWA
        {
            get
            {
                return CommonSetting.MyToString(this.byAlarmTWA.BigUint);
            }
            set
            {
                this.byAlarmTWA.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas Signal Polarity")]
        [Description("Sensor signal polarity. 0=Positive, 1=Negative")]
        [Category(" Basic Info")]
        [Browsable(false)]
        [ReadOnly(false)]
        public EnumPolarity SignalPolarity
        {
            get
            {
                // Any nonzero stored value reads as Negetive.
                return this.bySignalPolarity.BigUint == 0 ? EnumPolarity.Positive : EnumPolarity.Negetive;
            }
            set
            {
                // Stores the enum's underlying value, which the getter maps back only as zero
                // versus nonzero.
                this.bySignalPolarity.BigUint = (uint)value;
            }
        }

        [DisplayName("Gas Drift Limit")]
        [Description("When |zero drift| excels this value, execute drift alarm instruction.")]
        [Category(" Basic Info")]
        [Browsable(true), ReadOnly(true)]
        public string DriftAlarm
        {
            get
            {
                return CommonSetting.MyToString(this.byDriftAlarm.BigUint);
            }
            set
            {
                this.byDriftAlarm.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas Reading Divide Factor")]
        [Description("Used for reading resolution. '1' means delete the last digit; '2' means delete the last 2 digit.")]
        [Category(" Basic Info")]
        [TypeConverter(typeof(DivideFactorConverter))]
        [Browsable(false)]
        [ReadOnly(true)]
        public string DivideFactor
        {
            get
            {
                return CommonSetting.MyToString(this.byDivideFactor.BigUint);
            }
            set
            {
                this.byDivideFactor.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas Display Resolution")]
        [Description("Reading must be integral multiple of this resolution, ie. 5, 10, 20, 25, 50, 75, 100, etc.")]
        [Category(" Basic Info")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string DisplayResolution
        {
            get
            {
                return CommonSetting.MyToString(this.byResolution.BigUint);
            }
            set
            {
                this.byResolution.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas Decimal Point")]
        [Description("Decimal point for reading. '2' means to move Decimal Point left 2 digits, eg. 1->0.01, 23->0.23, 74->0.74….")]
        [Category(" Basic Info")]
        [TypeConverter(typeof(DecimalPointConverter))]
        [Browsable(false)]
        [ReadOnly(false)]
        public string DecimalPoint
        {
            get
            {
                return CommonSetting.MyToString(this.byDecimalPoint.BigUint);
            }
            set
            {
                this.byDecimalPoint.BigUint = CommonSetting.ToUint(value);
            }
        }

        [DisplayName("Gas Calibration Type")]
        [Description("1 = Single point calibration" + "\n" + "2 = Two point calibration" + "\n" + "3 = Multi-point calibration")]
        [Category(" Basic Info")]
        [TypeConverter(typeof(GasCalcTypeConverter))]
        [Browsable(false)]
        [ReadOnly(false)]
        public string CalibrationType
        {
            // Example: a stored 2 shows GasCalcType[1], while 0 or 0xFFFFFFFF falls back to
            // GasCalcType[0].
            get
            {
                // Values outside 1..GasCalcType.Length, including the erased all-ones value,
                // display as the first type.
                if (this.byCalibrationType.BigUint < 1 || this.byCalibrationType.BigUint > GasCalcTypeConverter.GasCalcType.Length)
                    return GasCalcTypeConverter.GasCalcType[0];
                else
                    return GasCalcTypeConverter.GasCalcType[this.byCalibrationType.BigUint - 1];
            }
            set
            {
                // An unmatched name leaves the field set to all-ones.
                this.byCalibrationType.BigUint = 0xFFFFFFFF;

                // The loop is 1-based, so the stored code is the array position plus one, matching
                // the getter's minus one.
                for (int i = 1; i <= GasCalcTypeConverter.GasCalcType.Length; i++)
                {
                    if (GasCalcTypeConverter.GasCalcType[i - 1].Equals(value))
                        this.byCalibrationType.BigUint = (uint)i;
                }
            }
        }

        [DisplayName("Gas Minimum Calibration Value")]
        [Description("Minimum Calibration Value while Span Calibration.")]
        [Category(" Basic Info")]
        [Browsable(true)]
        [ReadOnly(true)]
        public string MinimumCalibrationValue
        {
            get
            {
                return CommonSetting.MyToString(this.byMinimumCalibrationValue.BigUint);
            }
            set
            {
                // There are no checks here. The 25% and Range 2 limits run only when a range is
                // set, against the value stored at that moment.
                uint uValue = CommonSetting.ToUint(value);

                this.byMinimumCalibrationValue.BigUint = uValue;
            }
        }

        [DisplayName("Gas Warmup Time")]
        [Description("Unit is 'Sec'")]
        [Category(" Basic Info")]
        [Browsable(true), ReadOnly(true)]
        public string WarmupTime
        {
            get
            {
                return CommonSetting.MyToString(this.byWarmupTime.BigUint);
            }
            set
            {
                this.byWarmupTime.BigUint = CommonSetting.ToUint(value);
            }
        }

        #endregion

        /// <summary>
        /// Serializes with Write into a MemoryStream, which takes the plain-table branch and skips
        /// both FileStream-only steps. The fixed byte ranges of that image are then summed.
        /// </summary>
        public void CalculateChksum()
        {
            MemoryStream fs = new MemoryStream();
            this.Serialize(fs, FileAccess.Write);
            // GetBuffer can return more bytes than were written, so each loop is also bounded by
            // the buffer length.
            byte[] buffer = fs.GetBuffer();
            // Each sum is a plain byte total in a uint. The largest range, 0x200 up to 0xBFB, is
            // 2555 bytes, at most 2555 * 255 = 651525, so no wrap occurs.
            uint uCheckSum = 0;

            // Section 1 sums bytes 0 to 0x1FA (507 bytes); the 4-byte checksum field follows, and
            // it is not part of the sum.
            for (int i = 0; i < 0x1FB/*507*/ && i < buffer.Length; i++)
            {
                uCheckSum += buffer[i];
            }
            // The new value takes effect in the next Serialize. The image just summed still holds
            // the old checksum bytes, which lie outside the range.
            this.byCheckSum1 = System.BitConverter.GetBytes(uCheckSum);

            uCheckSum = 0;

            // Each section starts on a boundary (0x200, 0xC00, 0xE00) and stops 5 bytes before the
            // next, so the stored checksum is left out of its own sum.
            for (int i = 0x200; i < 0xBFB/*3067*/ && i < buffer.Length; i++)
            {
                uCheckSum += buffer[i];
            }
            this.byCheckSum2 = System.BitConverter.GetBytes(uCheckSum);

            uCheckSum = 0;

            // 0xC00 up to 0xDFB is 507 bytes, the same span as section 1 and section 4.
            for (int i = 0xC00; i < 0xDFB/*3579*/ && i < buffer.Length; i++)
            {
                uCheckSum += buffer[i];
            }
            this.byCheckSum3 = System.BitConverter.GetBytes(uCheckSum);

            uCheckSum = 0;

            for (int i = 0xE00; i < 0xFFB/*4091*/ && i < buffer.Length; i++)
            {
                uCheckSum += buffer[i];
            }
            this.byCheckSum4 = System.BitConverter.GetBytes(uCheckSum);

            // Each of the four compensation blocks computes its own checksum; the array slots must
            // be filled before this runs.
            for (int i = 0; i < 4; i++)
                this.gasCompensation[i].CalculateChksum();
        }

        #region IBitMapWriter 成员

        /// <summary>
        /// Writes one summary line using the DUMPLINE format with ToString. DumpObjects calls this
        /// for nested IBitMapWriter values instead of listing their properties.
        /// </summary>
        public void WriteToStream(StreamWriter sw)
        {
            sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
        }

        public void WriteToXML(XmlWriter writer)
        {
        }

        public void Serialize(Stream fs)
        {
        }

        public void Deserialize(Stream fs)
        {
        }

        #endregion

        #region IBitMapWriter 成员


        /// <summary>
        /// Goes through the one-argument Serialize overload, not the access-based one that produces
        /// the record layout.
        /// </summary>
        public byte[] ToBytes()
        {
            MemoryStream fs = new MemoryStream();
            this.Serialize(fs);
            return fs.ToArray();
        }

        /// <summary>
        /// Returns the same bytes as ToBytes.
        /// </summary>
        public byte[] ToBinaryBytes()
        {
            return this.ToBytes();
        }

        /// <summary>
        /// The attributes filter is passed through, so a caller asking for browsable properties
        /// gets only those not marked Browsable(false). Sort then arranges the remaining properties
        /// by sortArr.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The property grid shows properties in this order; names that do not exist on the
            // class are not shown.
            string[] sortArr = {"MapVersion","SensorType","SensorSN","GasNumber","SensorSubType","UnitCode","GasRange1","GasRange2",
									"AlarmLimit1","AlarmLimit2","AlarmSTEL","AlarmTWA","SignalPolarity",
								"DriftAlarm","DivideFactor","DisplayResolution","DecimalPoint","CalibrationType","MinimumCalibrationValue","WarmupTime",
								"ZeroTempCompensationType","ZeroTempFormulaCoefficientA","ZeroTempFormulaCoefficientB","ZeroTempFormulaCoefficientC","ZeroTempFormulaCoefficientD","ZeroTempFormulaCoefficientE",
								"SensiTempCompensationType","SensiTempFormulaCoefficientF","SensiTempFormulaCoefficientG","SensiTempFormulaCoefficientH","SensiTempFormulaCoefficientJ","SensiTempFormulaCoefficientK",
								"HumidityCompensationType","HumidityFormulaCoefficientM","HumidityFormulaCoefficientN","HumidityFormulaCoefficientP","HumidityFormulaCoefficientQ","HumidityFormulaCoefficientR",
								"UserCaliBitmap","UserCaliZeroData","UserSpanConcentration1","UserCaliSpan1Data","UserSpanConcentration2","UserCaliSpan2Data","UserSpanConcentration3","UserCaliSpan3Data","UserSpanConcentration4","UserCaliSpan4Data","UserSpanConcentration5","UserCaliSpan5Data",
								"ManufactoryCaliBitmap","ManuCaliZeroData","SpanConcentration1","ManuCaliSpan1Data","SpanConcentration2","ManuCaliSpan2Data","SpanConcentration3","ManuCaliSpan3Data","SpanConcentration4","ManuCaliSpan4Data","SpanConcentration5","ManuCaliSpan5Data",
							"EncryptionFlag","EncryptionKey","TableRowNumber","TableColumnNumber","TableAll","Table1","Table2","Table3","Table4","Table5","Table6","Table7","Table8"};

            return TypeDescriptor.GetProperties(this.GetType(), attributes).Sort(sortArr);
        }

        #endregion
    }
}
