/*
 * Holds a gas sensor's user calibration block and shows it in a property grid. Serialize with
 * FileAccess.Read decodes the block as a run of BigEndianInt values: a bitmap word, six
 * zero-calibration values, then five span groups, each a concentration followed by six data
 * values. The bitmap byte decides which calibration properties are visible, through
 * UserCaliBitmapChanged, which both the read path and the UserCaliBitmap setter call. Constructing
 * with false fills every field by reading a buffer of 0xFF bytes. GetProperties fixes the display
 * order, and WriteToFile dumps each property as a text line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms; 

namespace BitMap.Protocol
{
    #region Converter

    /// <summary>
    /// Lets a property grid expand a LarkGasCalibration value into its individual properties.
    /// </summary>
    public class LarkGasCalibrationConverter : TypeConverter
    {
        /// <summary>
        /// Uses the runtime type of value, so the grid lists that type's properties filtered by
        /// attributes; a null value would throw here.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(value.GetType(), attributes);
        }
        /// <summary>
        /// Returning true tells the grid that GetProperties is available, which makes the value
        /// expandable.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    #endregion Converter

    [Serializable]
    [TypeConverter(typeof(LarkGasCalibrationConverter))]
    public class LarkGasCalibration : MyCustomTypeDescriptor, IBitMapWriter
    {
        #region Suppoting Field

        /// <summary>
        /// Category names begin with a space or a non-breaking space, and must match the
        /// CategoryAttribute text on the properties exactly, e.g. " User Calibration Data".
        /// </summary>
        private List<string> categorys = new List<string>() { " Basic Info", " Lookup Table", " User Calibration Data", "\u00A0Manufactory Calibration Data", "\u00A0X$ Gas Compensation" };      
        /// <summary>
        /// Scratch decoder reused for every word after the bitmap; each Deserialize overwrites
        /// BigUint, so the value has to be copied out before the next read.
        /// </summary>
        private BigEndianInt beIntTemp = new BigEndianInt();
        /// <summary>
        /// Keeps the whole bitmap word, of which only byte index 3 serves as the availability
        /// bitmap; the UserCaliBitmap setter writes back into that byte.
        /// </summary>
        private BigEndianInt byUserCaliBitmap = new BigEndianInt();
        /// <summary>
        /// Six slots per record; each array's length sets how many words Serialize reads into it.
        /// </summary>
        private uint[] intUserCaliDataZero = new uint[6];
        /// <summary>
        /// Each span concentration is read from the stream just before its six-value data array.
        /// </summary>
        private uint intUserCaliSpan1 = 0;
        private uint[] intUserCaliDataSpan1 = new uint[6];
        private uint intUserCaliSpan2 = 0;
        private uint[] intUserCaliDataSpan2 = new uint[6];
        private uint intUserCaliSpan3 = 0;
        private uint[] intUserCaliDataSpan3 = new uint[6];
        private uint intUserCaliSpan4 = 0;
        private uint[] intUserCaliDataSpan4 = new uint[6];
        private uint intUserCaliSpan5 = 0;
        private uint[] intUserCaliDataSpan5 = new uint[6];

        /// <summary>
        /// Starts as 0xFF until a read or the setter replaces it.
        /// </summary>
        private UserCalBitmap userCalBitmap = new UserCalBitmap(0xFF);

        #endregion Suppoting Field

        #region Serialize/Deserialize
        public void Serialize(Stream stream, FileAccess access)
        {
            // Any access other than Read leaves the object unchanged.
            if(access == FileAccess.Read)
            {
                BinaryReader binaryReader = new BinaryReader(stream);

                // User calibration
                byUserCaliBitmap.Deserialize(stream);
                // Only byte 3 of the decoded word becomes the bitmap; the other bytes stay in
                // byUserCaliBitmap and are not shown.
                userCalBitmap.Bitmap = byUserCaliBitmap.BigUint2Byte[3];
                // Visibility is refreshed as soon as the bitmap is known, so the grid shows the
                // zero and span groups the stored bitmap marks available.
                UserCaliBitmapChanged();

                // Read order must match the stream layout: zero data, then spans 1 to 5, each
                // concentration before its data. With six-element arrays this is 1 + 6 + 5 × (1 +
                // 6) = 42 words; reordering any step shifts every later value.
                for (int i = 0; i < intUserCaliDataZero.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataZero[i] = beIntTemp.BigUint;
                }

                // The span concentration precedes its data array in the stream.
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

                beIntTemp.Deserialize(stream);
                intUserCaliSpan5 = beIntTemp.BigUint;
                for (int i = 0; i < intUserCaliDataSpan5.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataSpan5[i] = beIntTemp.BigUint;
                }
            }
        }
        #endregion Serialize/Deserialize
        /// <summary>
        /// With false the object is filled from default 0xFF bytes; with true the fields keep their
        /// initial values until Serialize is called with FileAccess.Read.
        /// </summary>
        public LarkGasCalibration(Boolean bReadFromFile)
        {
            if (!bReadFromFile)
                NewLarkGas();

        }
        private void NewLarkGas()
        {
            MemoryStream stream = new MemoryStream();
            // The loop starts at 1, so it writes SensorMapSize × 10 − 1 bytes; this buffer has to
            // cover all 42 words that Serialize reads, or the read runs past its end.
            for (int i = 1; i < ConstSetting.SensorMapSize * 10; i++)
            {
                stream.WriteByte(0xFF);
            }
            // Writing leaves the position at the end, so the stream is rewound before reading the
            // defaults back.
            stream.Seek(0, SeekOrigin.Begin);
            Serialize(stream, FileAccess.Read);
        }

        /// <summary>
        /// The empty text is what WriteToStream prints and what a grid shows as this object's
        /// value.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
        #region Information Dumper

        /// <summary>
        /// Writes one line per property of obj, using TypeDescriptor so the list follows
        /// GetProperties and any visibility changes.
        /// </summary>
        private void DumpObjects(StreamWriter writer, object obj, string strPreset)
        {
            IEnumerator i = TypeDescriptor.GetProperties(obj).GetEnumerator();
            while (i.MoveNext())
            {
                PropertyDescriptor pd = (PropertyDescriptor)i.Current;

                object strName = pd.DisplayName;

                object target = pd.GetValue(obj);
                // Values that implement IBitMapWriter write their own text instead of the single
                // "name : value" line.
                if (target is IBitMapWriter)
                    ((IBitMapWriter)target).WriteToStream(writer);
                else
                    if (target != null)
                    {
                        // With preset " ", a property "Gas User Span Concentration 1" holding 5
                        // gives "  -- Gas User Span Concentration 1 : 5"; arrays print whatever
                        // their ToString returns.
                        writer.WriteLine(strPreset + " -- " + strName.ToString() + " : " + target.ToString());
                    }



            }

        }

        /// <summary>
        /// Creates or overwrites filename and dumps this object's properties into it.
        /// </summary>
        public void WriteToFile(string filename)
        {
            StreamWriter writer = null;

            try
            {
                writer = File.CreateText(filename);

                DumpObjects(writer, this, " ");

            }
            finally
            {
                // The finally block closes the file even when dumping throws; writer stays null if
                // File.CreateText itself failed.
                if (writer != null)
                    writer.Close();
            }
        }
        #endregion Information Dumper

        #region User Calibration Data
        [CategoryAttribute(" User Calibration Data"), DescriptionAttribute("Gas User Calib Available Bitmap"), Browsable(true), ReadOnly(true), DisplayName("Gas User Calib Available Bitmap")]
        public UserCalBitmap UserCaliBitmap
        {
            get { return userCalBitmap; }
            // The setter keeps byUserCaliBitmap byte 3 in step with the new bitmap and refreshes
            // visibility; a null value throws when .Bitmap is read.
            set
            {
                userCalBitmap = value;
                byUserCaliBitmap.BigUint2Byte[3] = userCalBitmap.Bitmap;
                UserCaliBitmapChanged();
            }
        }
        /// <summary>
        /// Bit 0 controls the zero data, and bits 1 to 5 each control a span concentration and its
        /// data together. The property names are passed as strings, so renaming a property needs
        /// the matching string changed here.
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
        [CategoryAttribute(" User Calibration Data"), TypeConverter(typeof(MyArrayConvert)),
        Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DescriptionAttribute("Gas User Zero Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."), Browsable(true), ReadOnly(true), DisplayName("Gas User Zero Calibration Data")]
        public uint[] UserCaliZeroData
        {
            // The getter hands out the stored array itself, so edits to its elements change this
            // object's data.
            get { return intUserCaliDataZero; }
            // Replacing the array changes its length too, and with it how many words the next read
            // consumes.
            set { intUserCaliDataZero = value; }
        }
        /// <summary>
        /// Shown only while bitmap bit 1 is Available; read from the stream just before
        /// UserCaliSpan1Data.
        /// </summary>
        [CategoryAttribute(" User Calibration Data"), DescriptionAttribute("1st span calibration concentration (not zero)"), Browsable(true), ReadOnly(true), DisplayName("Gas User Span Concentration 1")]
        public uint UserSpanConcentration1
        {
            get { return intUserCaliSpan1; }
            set { intUserCaliSpan1 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), TypeConverter(typeof(MyArrayConvert)),
        Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DescriptionAttribute("Gas User Span 1 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."), Browsable(true), ReadOnly(true), DisplayName("Gas User Calib Span 1 Data")]
        public uint[] UserCaliSpan1Data
        {
            get { return intUserCaliDataSpan1; }
            set { intUserCaliDataSpan1 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), DescriptionAttribute("2nd span calibration concentration (not zero)"), Browsable(true), ReadOnly(true), DisplayName("Gas User Span Concentration 2")]
        public uint UserSpanConcentration2
        {
            get { return intUserCaliSpan2; }
            set { intUserCaliSpan2 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), TypeConverter(typeof(MyArrayConvert)),
        Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DescriptionAttribute("Gas User Span 2 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."), Browsable(true), ReadOnly(true), DisplayName("Gas User Calib Span 2 Data")]
        public uint[] UserCaliSpan2Data
        {
            get { return intUserCaliDataSpan2; }
            set { intUserCaliDataSpan2 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), DescriptionAttribute("3rd span calibration concentration (not zero)"), Browsable(true), ReadOnly(true), DisplayName("Gas User Span Concentration 3")]
        public uint UserSpanConcentration3
        {
            get { return intUserCaliSpan3; }
            set { intUserCaliSpan3 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), TypeConverter(typeof(MyArrayConvert)),
        Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DescriptionAttribute("Gas User Span 3 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."), Browsable(true), ReadOnly(true), DisplayName("Gas User Calib Span 3 Data")]
        public uint[] UserCaliSpan3Data
        {
            get { return intUserCaliDataSpan3; }
            set { intUserCaliDataSpan3 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), DescriptionAttribute("4th span calibration concentration (not zero)"), Browsable(true), ReadOnly(true), DisplayName("Gas User Span Concentration 4")]
        public uint UserSpanConcentration4
        {
            get { return intUserCaliSpan4; }
            set { intUserCaliSpan4 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), TypeConverter(typeof(MyArrayConvert)),
        Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DescriptionAttribute("Gas User Span 4 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."), Browsable(true), ReadOnly(true), DisplayName("Gas User Calib Span 4 Data")]
        public uint[] UserCaliSpan4Data
        {
            get { return intUserCaliDataSpan4; }
            set { intUserCaliDataSpan4 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), DescriptionAttribute("5th span calibration concentration (not zero)"), Browsable(true), ReadOnly(true), DisplayName("Gas User Span Concentration 5")]
        public uint UserSpanConcentration5
        {
            get { return intUserCaliSpan5; }
            set { intUserCaliSpan5 = value; }
        }

        [CategoryAttribute(" User Calibration Data"), TypeConverter(typeof(MyArrayConvert)),
        Editor(typeof(ArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DescriptionAttribute("Gas User Span 5 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."), Browsable(true), ReadOnly(true), DisplayName("Gas User Calib Span 5 Data")]
        public uint[] UserCaliSpan5Data
        {
            get { return intUserCaliDataSpan5; }
            set { intUserCaliDataSpan5 = value; }
        }

        #endregion User Calibration Data

        #region Serializable Members

        /// <summary>
        /// Writes one line formatted by ConstSetting.DUMPLINE with this object's ToString, which is
        /// empty.
        /// </summary>
        public void WriteToStream(StreamWriter sw)
        {
            sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
        }

        public void WriteToXML(System.Xml.XmlWriter writer)
        {
        }
        public void Serialize(Stream fs)
        {
        }

        public void Deserialize(Stream fs)
        {
        }

        /// <summary>
        /// Collects whatever Serialize(Stream) writes into a fresh MemoryStream and returns those
        /// bytes.
        /// </summary>
        public byte[] ToBytes()
        {

            MemoryStream stream = new MemoryStream();
            this.Serialize(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Returns the same bytes as ToBytes.
        /// </summary>
        public byte[] ToBinaryBytes()
        {
            return ToBytes();
        }
        #endregion

        /// <summary>
        /// Sorts the type's properties by the name list, which lists the user calibration
        /// properties in bitmap, zero, then span 1 to 5 order, each concentration before its data.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] sArray = new string[] {  "MapVersion", "SensorType", "SensorSN", "GasNumber", 
                    "SensorSubType", "UnitCode", 
                    "GasRange1", "GasRange2", "AlarmLimit1", "AlarmLimit2",
                    "AlarmSTEL", "AlarmTWA", "SignalPolarity", "DriftAlarm", "DivideFactor", 
                    "DisplayResolution", "DecimalPoint",
                    "CalibrationType",
                    "MinimumCalibrationValue", 
                    "WarmupTime",
                    "ZeroTempCompensationType", "ZeroTempFormulaCoefficientA", "ZeroTempFormulaCoefficientB", "ZeroTempFormulaCoefficientC", "ZeroTempFormulaCoefficientD", "ZeroTempFormulaCoefficientE", 
                    "SensiTempCompensationType", "SensiTempFormulaCoefficientF", "SensiTempFormulaCoefficientG", "SensiTempFormulaCoefficientH", "SensiTempFormulaCoefficientJ", "SensiTempFormulaCoefficientK", 
                    "HumidityCompensationType", "HumidityFormulaCoefficientM", "HumidityFormulaCoefficientN", "HumidityFormulaCoefficientP", "HumidityFormulaCoefficientQ", "HumidityFormulaCoefficientR",
                    "UserCaliBitmap", "UserCaliZeroData", "UserSpanConcentration1", "UserCaliSpan1Data", "UserSpanConcentration2", "UserCaliSpan2Data", "UserSpanConcentration3", "UserCaliSpan3Data", "UserSpanConcentration4", "UserCaliSpan4Data", "UserSpanConcentration5", "UserCaliSpan5Data",
                    "ManufactoryCaliBitmap", "ManuCaliZeroData", "SpanConcentration1", "ManuCaliSpan1Data", "SpanConcentration2", "ManuCaliSpan2Data", "SpanConcentration3", "ManuCaliSpan3Data", "SpanConcentration4", "ManuCaliSpan4Data", "SpanConcentration5", "ManuCaliSpan5Data",
                    "EncryptionFlag", "EncryptionKey",
                   "TableRowNumber", "TableColumnNumber","TableAll", "Table1", "Table2", "Table3", "Table4", "Table5", "Table6", "Table7", "Table8" };
            // PropertyDescriptorCollection.Sort places the listed names first in that order and
            // the remaining properties after them in default order; a grid grouped by category
            // keeps this order within each category.
            return TypeDescriptor.GetProperties(this.GetType(), attributes).Sort(sArray);
        }
    }
}
