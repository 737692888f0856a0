/*
 * Holds a gas sensor's user calibration block: a bitmap of which calibration points exist, a
 * six-value zero record, and five span records, each a concentration plus six values. Serialize
 * with FileAccess.Read decodes these in a fixed order from a stream, one value at a time through a
 * shared BigEndianInt. Both decoding the bitmap and setting UserCaliBitmap call
 * UserCaliBitmapChanged, which shows or hides the matching properties. Constructing with false
 * fills every field by decoding a buffer of 0xFF bytes. WriteToFile dumps the property values as
 * text, and GetProperties fixes their display order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Drawing.Design;

namespace BitMap.Protocol
{
    [Serializable]
    [TypeConverter(typeof(LarkGasCalibrationConverter))]
    public class LarkGasCalibration3 : MyCustomTypeDescriptor, IBitMapWriter
    {
        /// <summary>
        /// The leading space and non-breaking space characters are part of each name, so a Category
        /// attribute has to repeat them exactly to match, as " User Calibration Data" does on the
        /// properties below.
        /// </summary>
        List<string> categorys = new List<string>() { " Basic Info", " Lookup Table", " User Calibration Data", "\xA0Manufactory Calibration Data", "\xA0X$ Gas Compensation" };
                           
        /// <summary>
        /// Scratch value reused for every number Serialize reads; each Deserialize overwrites it,
        /// so each result is copied out into a field before the next read.
        /// </summary>
        BigEndianInt beIntTemp = new BigEndianInt();

        /// <summary>
        /// Raw bitmap word as read from the stream; only byte index 3 of BigUint2Byte is kept in
        /// step with userCalBitmap, by both Serialize and the UserCaliBitmap setter.
        /// </summary>
        BigEndianInt byUserCaliBitmap = new BigEndianInt();
        /// <summary>
        /// Serialize loops to each array's Length, so the sizes of these arrays decide how many
        /// values are read for each block; the six-element defaults give 1 + 6 + 5 × (1 + 6) = 42
        /// values in all.
        /// </summary>
        uint[] intUserCaliDataZero = new uint[6];
        uint intUserCaliSpan1;
        uint[] intUserCaliDataSpan1 = new uint[6];
        uint intUserCaliSpan2;
        uint[] intUserCaliDataSpan2 = new uint[6];
        uint intUserCaliSpan3;
        uint[] intUserCaliDataSpan3 = new uint[6];
        uint intUserCaliSpan4;
        uint[] intUserCaliDataSpan4 = new uint[6];
        uint intUserCaliSpan5;
        uint[] intUserCaliDataSpan5 = new uint[6];

        /// <summary>
        /// Starts with every bit set, but property visibility is not applied until Serialize runs
        /// or the setter is used.
        /// </summary>
        UserCalBitmap userCalBitmap = new UserCalBitmap(0xFF);

        public LarkGasCalibration3(Boolean bReadFromFile)
        {
            // Leaves all fields at their defaults so that a later Serialize call can fill them
            // from real data; visibility is not refreshed on this path.
            if (bReadFromFile)
                return;

            NewLarkGas();
        }

        /// <summary>
        /// Returns an empty string, which WriteToStream then formats into its dump line.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// Builds a default instance by decoding filler instead of assigning each field. The loop
        /// starts at 1, so it writes one byte fewer than 10 × ConstSetting.SensorMapSize bytes, all
        /// 0xFF. The stream is then rewound so that Serialize reads from offset 0.
        /// </summary>
        private void NewLarkGas()
        {
            MemoryStream fs = new MemoryStream();
            for (int i = 1; i < 10 * ConstSetting.SensorMapSize; i++)
                fs.WriteByte(0xff);
            fs.Seek(0, SeekOrigin.Begin);
            this.Serialize(fs, FileAccess.Read);
        }

        /// <summary>
        /// Writes one line per property found by TypeDescriptor. A value that implements
        /// IBitMapWriter writes its own output instead, and null values are skipped. Other values
        /// appear as "preset -- display name : value", using each value's ToString.
        /// </summary>
        private void DumpObjects(StreamWriter writer, object obj, string strPreset)
        {
            foreach (PropertyDescriptor prop in
                TypeDescriptor.GetProperties(obj))
            {
                object propName = prop.DisplayName;
                object propValue = prop.GetValue(obj);
                if (propValue is IBitMapWriter)
                {
                    ((IBitMapWriter)propValue).WriteToStream(writer);
                }
                else if (propValue != null)
                    writer.WriteLine("{0} -- {1} : {2}", strPreset, propName, propValue);
            }
        }

        /// <summary>
        /// File.CreateText replaces any existing file. The finally block closes the writer even
        /// when dumping throws, but only if creating it succeeded.
        /// </summary>
        public void WriteToFile(string filename)
        {
            StreamWriter writer = null;
            try
            {
                writer = File.CreateText(filename);
                this.DumpObjects(writer, this, " ");
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }
        
        [Category(" User Calibration Data")]
        [Description("Gas User Calib Available Bitmap")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Calib Available Bitmap")]
        public UserCalBitmap UserCaliBitmap
        {
            // Keeps byte 3 of the raw word equal to the new bitmap, then refreshes which zero and
            // span properties are visible.
            set
            {
                userCalBitmap = value;
                byUserCaliBitmap.BigUint2Byte[3] = userCalBitmap.Bitmap;
                UserCaliBitmapChanged();
            }
            get
            {
                return userCalBitmap;
            }
        }

        /// <summary>
        /// Bit00 controls the zero data. Bit01 to Bit05 each control one span's concentration
        /// together with its data. For example, with only Bit00 and Bit02 Available, the zero data
        /// and span 2 are shown and spans 1, 3, 4 and 5 are hidden. The string names must match the
        /// property names exactly.
        /// </summary>
        public void UserCaliBitmapChanged()
        {
            CommonSetting.SetPropertyVisibility(this, "UserCaliZeroData", userCalBitmap.Bit00 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration1", userCalBitmap.Bit01 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan1Data", userCalBitmap.Bit01 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration2", userCalBitmap.Bit02 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan2Data", userCalBitmap.Bit02 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration3", userCalBitmap.Bit03 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan3Data", userCalBitmap.Bit03 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration4", userCalBitmap.Bit04 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan4Data", userCalBitmap.Bit04 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration5", userCalBitmap.Bit05 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan5Data", userCalBitmap.Bit05 == EnumAvailable.Available);
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Gas User Zero Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Zero Calibration Data")]
        public UInt32[] UserCaliZeroData
        {
            // Replacing the array with one of another length changes how many zero values the next
            // Serialize call reads.
            set { intUserCaliDataZero = value; }
            get { return intUserCaliDataZero; }
        }

        [Category(" User Calibration Data")]
        [Description("1st span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 1")]
        public UInt32 UserSpanConcentration1
        {
            // Filled by Serialize from the value read just before the span 1 data.
            set { intUserCaliSpan1 = value; }
            get { return intUserCaliSpan1; }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Gas User Span 1 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Calib Span 1 Data")]
        public UInt32[] UserCaliSpan1Data
        {
            // As with the zero data, this array's length sets how many span 1 values Serialize
            // reads.
            set { intUserCaliDataSpan1 = value; }
            get { return intUserCaliDataSpan1; }
        }

        [Category(" User Calibration Data")]
        [Description("2nd span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 2")]
        public UInt32 UserSpanConcentration2
        {
            set { intUserCaliSpan2 = value; }
            get { return intUserCaliSpan2; }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Gas User Span 2 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Calib Span 2 Data")]
        public UInt32[] UserCaliSpan2Data
        {
            set { intUserCaliDataSpan2 = value; }
            get { return intUserCaliDataSpan2; }
        }

        [Category(" User Calibration Data")]
        [Description("3rd span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 3")]
        public UInt32 UserSpanConcentration3
        {
            set { intUserCaliSpan3 = value; }
            get { return intUserCaliSpan3; }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Gas User Span 3 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Calib Span 3 Data")]
        public UInt32[] UserCaliSpan3Data
        {
            set { intUserCaliDataSpan3 = value; }
            get { return intUserCaliDataSpan3; }
        }

        [Category(" User Calibration Data")]
        [Description("4th span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 4")]
        public UInt32 UserSpanConcentration4
        {
            set { intUserCaliSpan4 = value; }
            get { return intUserCaliSpan4; }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Gas User Span 4 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Calib Span 4 Data")]
        public UInt32[] UserCaliSpan4Data
        {
            set { intUserCaliDataSpan4 = value; }
            get { return intUserCaliDataSpan4; }
        }

        [Category(" User Calibration Data")]
        [Description("5th span calibration concentration (not zero)")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 5")]
        public UInt32 UserSpanConcentration5
        {
            set { intUserCaliSpan5 = value; }
            get { return intUserCaliSpan5; }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Gas User Span 5 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true)]
        [ReadOnly(true)]
        [DisplayName("Gas User Calib Span 5 Data")]
        public UInt32[] UserCaliSpan5Data
        {
            set { intUserCaliDataSpan5 = value; }
            get { return intUserCaliDataSpan5; }
        }
        
        /// <summary>
        /// Only FileAccess.Read does anything; any other access value returns without touching the
        /// stream or the fields. The read order must match the stream layout exactly, because no
        /// length or tag separates the blocks.
        /// </summary>
        public void Serialize(Stream stream, FileAccess access)
        {
            if (access == FileAccess.Read)
            {
                BinaryReader reader = new BinaryReader(stream);

                //User Cal Data
                byUserCaliBitmap.Deserialize(stream);
                // Only byte index 3 of the word becomes the bitmap, and the other three bytes are
                // ignored.
                userCalBitmap.Bitmap = byUserCaliBitmap.BigUint2Byte[3];
                // Visibility is refreshed as soon as the bitmap is known, before the calibration
                // values themselves are read.
                UserCaliBitmapChanged();

                // Zero record: exactly intUserCaliDataZero.Length values, with no concentration
                // before them.
                for (int i = 0; i < intUserCaliDataZero.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataZero[i] = beIntTemp.BigUint;
                }

                // Each span record puts its concentration first, followed by its data values;
                // spans 2 to 5 below repeat the same pattern.
                beIntTemp.Deserialize(stream);
                intUserCaliSpan1 = beIntTemp.BigUint;
                for (int i = 0; i < intUserCaliDataSpan1.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataSpan1[i] = beIntTemp.BigUint;
                }

                beIntTemp.Deserialize(stream);
                intUserCaliSpan2 = beIntTemp.BigUint;
                for (int i = 0; i < intUserCaliDataSpan2.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataSpan2[i] = beIntTemp.BigUint;
                }

                beIntTemp.Deserialize(stream);
                intUserCaliSpan3 = beIntTemp.BigUint;
                for (int i = 0; i < intUserCaliDataSpan3.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataSpan3[i] = beIntTemp.BigUint;
                }

                beIntTemp.Deserialize(stream);
                intUserCaliSpan4 = beIntTemp.BigUint;
                for (int i = 0; i < intUserCaliDataSpan4.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataSpan4[i] = beIntTemp.BigUint;
                }

                // Last block read; anything left in the stream after span 5 is not consumed.
                beIntTemp.Deserialize(stream);
                intUserCaliSpan5 = beIntTemp.BigUint;
                for (int i = 0; i < intUserCaliDataSpan5.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataSpan5[i] = beIntTemp.BigUint;
                }
            }
        }

        /// <summary>
        /// Because ToString returns an empty string, the dump line is ConstSetting.DUMPLINE
        /// formatted with an empty argument.
        /// </summary>
        public void WriteToStream(StreamWriter sw)
        {
            sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
        }

        #region IBitMapWriter 成员

        public void WriteToXML(XmlWriter writer)
        {
            // Any XML export that reaches this object fails with NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion

        #region IBitMapWriter 成员

        public void Serialize(Stream fs)
        {
        }

        public void Deserialize(Stream fs)
        {
        }

        #endregion

        #region IBitMapWriter 成员


        /// <summary>
        /// Calls the one-argument Serialize(Stream), not the FileAccess overload, and returns
        /// whatever that wrote into the memory stream.
        /// </summary>
        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();

            this.Serialize(ms);

            return ms.ToArray();
        }

        #endregion

        #region IBitMapWriter 成员

        /// <summary>
        /// Produces the same bytes as ToBytes.
        /// </summary>
        public byte[] ToBinaryBytes()
        {
            return ToBytes();
        }

        #endregion

        /// <summary>
        /// Returns this type's properties for the given attribute filter, in the order of the name
        /// list. Sort places the listed names first, in list order, and sorts any unlisted
        /// properties after them by name.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Names that this class does not declare have no effect on the result, so the list may
            // hold entries with no matching property here.
            string[] sortOrder = new string[] {
                "MapVersion", "SensorType", "SensorSN", "GasNumber", "SensorSubType", "UnitCode", "GasRange1", "GasRange2",
                "AlarmLimit1", "AlarmLimit2", "AlarmSTEL", "AlarmTWA", "SignalPolarity", "DriftAlarm", "DivideFactor", "DisplayResolution",
                "DecimalPoint",
"CalibrationType",
"MinimumCalibrationValue",
"WarmupTime",
"ZeroTempCompensationType",
"ZeroTempFormulaCoefficientA",
"ZeroTempFormulaCoefficientB",
"ZeroTempFormulaCoefficientC",
"ZeroTempFormulaCoefficientD",
"ZeroTempFormulaCoefficientE",
"SensiTempCompensationType",
"SensiTempFormulaCoefficientF",
"SensiTempFormulaCoefficientG",
"SensiTempFormulaCoefficientH",
"SensiTempFormulaCoefficientJ",
"SensiTempFormulaCoefficientK",
"HumidityCompensationType",
"HumidityFormulaCoefficientM",
"HumidityFormulaCoefficientN",
"HumidityFormulaCoefficientP",
"HumidityFormulaCoefficientQ",
"HumidityFormulaCoefficientR",
                "UserCaliBitmap",
                "UserCaliZeroData",
                "UserSpanConcentration1",
                "UserCaliSpan1Data",
                "UserSpanConcentration2",
                "UserCaliSpan2Data",
                "UserSpanConcentration3",
                "UserCaliSpan3Data",
                "UserSpanConcentration4",
                "UserCaliSpan4Data",
                "UserSpanConcentration5",
                "UserCaliSpan5Data",
                "ManufactoryCaliBitmap",
                "ManuCaliZeroData",
                "SpanConcentration1",
                "ManuCaliSpan1Data",
                "SpanConcentration2",
                "ManuCaliSpan2Data",
                "SpanConcentration3",
                "ManuCaliSpan3Data",
                "SpanConcentration4",
                "ManuCaliSpan4Data",
                "SpanConcentration5",
                "ManuCaliSpan5Data",

                
                "EncryptionFlag",
                "EncryptionKey",
                "TableRowNumber",
                "TableColumnNumber",
                "TableAll",
                "Table1",
                "Table2",
                "Table3",
                "Table4",
                "Table5",
                "Table6",
                "Table7",
                "Table8"
            };

            // The descriptors come from the type rather than the instance.
            return TypeDescriptor.GetProperties(GetType(), attributes).Sort(sortOrder);
        }
    }
}
