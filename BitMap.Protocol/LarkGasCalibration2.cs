/*
 * Models a gas sensor's user calibration block for a property grid: a bitmap word that marks which
 * calibration points are filled, a six-value zero record, and five span records that each pair a
 * concentration with six values. Serialize in read mode pulls these fields from a stream as
 * consecutive big-endian integers. It copies one byte of the bitmap word into a UserCalBitmap and
 * calls UserCaliBitmapChanged, so only points marked available stay visible. A new instance built
 * with false deserializes a stream of 0xFF bytes to get its defaults. GetProperties fixes the
 * order of properties in the grid, and WriteToFile dumps the property values as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;

namespace BitMap.Protocol
{
    /// <summary>
    /// Serializable calibration model that the grid displays through LarkGasCalibrationConverter;
    /// property handling comes from MyCustomTypeDescriptor, and IBitMapWriter supplies the text and
    /// byte output methods further down.
    /// </summary>
    [Serializable()]  
    [TypeConverter(typeof(LarkGasCalibrationConverter))]
    public class LarkGasCalibration2 : MyCustomTypeDescriptor,IBitMapWriter
    {
        #region private members
        /// <summary>
        /// Category names carry a leading space or non-breaking space; " User Calibration Data"
        /// must stay character-for-character equal to the Category attribute used on the properties
        /// below.
        /// </summary>
        List<string> categorys = new List<string> { 
            " Basic Info"
            , " Lookup Table"
            , " User Calibration Data"
            , "\x00A0Manufactory Calibration Data"
           , "\x00A0X$ Gas Compensation"
        };
        /// <summary>
        /// Scratch reader reused for every integer Serialize reads; each Deserialize overwrites it,
        /// so each value is copied into its field before the next read.
        /// </summary>
        BigEndianInt beIntTemp = new BigEndianInt();
        /// <summary>
        /// Holds the whole bitmap word as read. Only byte index 3 is mirrored into userCalBitmap,
        /// and the UserCaliBitmap setter writes back into that same byte, so the two stay in step.
        /// </summary>
        BigEndianInt byUserCaliBitmap = new BigEndianInt();

        /// <summary>
        /// Six values per record. The Length of this array and of each span array sets how many
        /// integers Serialize reads, so changing a length shifts every later field in the stream.
        /// </summary>
        uint[] intUserCaliDataZero = new uint[6];
        /// <summary>
        /// Concentration for span point 1; points 2 to 5 repeat this pairing of a concentration
        /// with its own six-value array.
        /// </summary>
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
        #endregion

        #region construction
        /// <summary>
        /// Only FileAccess.Read does anything; any other access value leaves the object unchanged.
        /// The read order is fixed: bitmap word, zero record, then for spans 1 to 5 the
        /// concentration followed by its values. With six-element arrays that is 42 integers.
        /// </summary>
        public void Serialize(Stream stream, FileAccess access)
        {
            BinaryReader rstream = null;
            if (access == FileAccess.Read)
            {
                rstream = new BinaryReader(stream);

                byUserCaliBitmap.Deserialize(stream);
                // Only byte index 3 of the word feeds the bitmap object; the word's other bytes
                // are kept in byUserCaliBitmap alone.
                userCalBitmap.Bitmap = byUserCaliBitmap.BigUint2Byte[3];
                // Visibility is refreshed as soon as the bitmap is known, before any data field is
                // filled.
                UserCaliBitmapChanged();

                for (int i = 0; i < intUserCaliDataZero.Length; i++)
                {
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataZero[i] = beIntTemp.BigUint;
                }    

                // Each span record stores its concentration first and its six values after it, so
                // these read pairs must keep this order.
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

        /// <summary>
        /// With false, defaults come from NewLarkGas. With true, the fields keep their initial
        /// values (zeroed arrays and a bitmap built from 0xFF) until a caller runs Serialize on
        /// real data. All field initializers, including userCalBitmap declared further down, run
        /// before this body, so NewLarkGas can already write into it.
        /// </summary>
        public LarkGasCalibration2(bool bReadFromFile)
        {
            
            if (bReadFromFile == false)//New from software to initial
            {
                NewLarkGas();
                return;
            }
        }

        /// <summary>
        /// Returns an empty string, so the line WriteToStream writes carries no value text.
        /// </summary>
        public override string ToString()
        {
            return "";
        }


        /// <summary>
        /// Builds defaults by deserializing a stream of 0xFF bytes. The bitmap byte becomes 0xFF,
        /// and every stored value is assembled from 0xFF bytes.
        /// </summary>
        private void NewLarkGas()
        {
            MemoryStream stream = new MemoryStream();
            // The loop starts at 1, so it writes 10 * SensorMapSize - 1 bytes; a size of 5, for
            // example, would give 49 bytes.
            for (int i = 1; i < 10 * ConstSetting.SensorMapSize; i++)
            {
                stream.WriteByte(0xFF);
            }
            // Writing leaves the position at the end; without seeking back to 0, the read would
            // start past the data.
            stream.Seek(0, SeekOrigin.Begin);
            this.Serialize(stream, FileAccess.Read);
        }
        #endregion

        #region File convert
        /// <summary>
        /// Values that implement IBitMapWriter print themselves through WriteToStream. Any other
        /// non-null value becomes one line of preset, " -- ", display name, " : " and value. Null
        /// values write nothing. For example, UserSpanConcentration1 holding 500 with preset " "
        /// gives "  -- Gas User Span Concentration 1 : 500".
        /// </summary>
        private void DumpObjects(StreamWriter writer, object obj, string strPreset)
        {
            
            PropertyDescriptorCollection pdc
                = TypeDescriptor.GetProperties(obj);
            
            foreach (PropertyDescriptor myProperty in pdc)
            {
                Object strCategory = myProperty.DisplayName;
                Object objValue = myProperty.GetValue(obj);
                if (objValue is IBitMapWriter)
                {
                    ((IBitMapWriter)objValue).WriteToStream(writer);
                }
                else if (objValue != null)
                {
                    writer.WriteLine(strPreset + " -- "
                        + strCategory.ToString() + " : "
                        + objValue.ToString());
                }
            }
        }

        /// <summary>
        /// Creates or overwrites the file. The finally block closes the writer even when dumping
        /// throws, and the null check covers File.CreateText itself failing.
        /// </summary>
        public void  WriteToFile(string filename)
        {
            StreamWriter writer = null;
            try
            {
                writer = File.CreateText(filename);
                DumpObjects(writer, this, " ");
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        #endregion

        #region ProtocolVer.3
        #region Description
        #region Availability
        /// <summary>
        /// Built from 0xFF; Serialize and the setter below later overwrite it, the former through
        /// its Bitmap property and the latter by replacing the object.
        /// </summary>
        UserCalBitmap userCalBitmap = new UserCalBitmap((byte)0xFF);
        [System.ComponentModel.CategoryAttribute(" User Calibration Data")]
        [System.ComponentModel.DescriptionAttribute("Gas User Calib Available Bitmap")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Calib Available Bitmap")]
        public UserCalBitmap UserCaliBitmap
        {
            get
            {
                return userCalBitmap;
            }
            // Replaces the object, copies its Bitmap into byte 3 of the stored word so a later
            // write sees the same value, and reruns visibility so the grid shows or hides the
            // matching points at once.
            set
            {
                userCalBitmap = value;
                byUserCaliBitmap.BigUint2Byte[3] = userCalBitmap.Bitmap;
                this.UserCaliBitmapChanged();
            }
        }

        /// <summary>
        /// Maps bits to properties by name. Bit00 controls the zero data alone, and Bit01 to Bit05
        /// each control both the concentration and the data of spans 1 to 5. A property is shown
        /// only when its bit equals EnumAvailable.Available. The names are plain strings, so they
        /// must be updated here whenever a property is renamed.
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
        #endregion

        #region calirration data

        /// <summary>
        /// Six raw values shown through MyArrayConvert with an array editor; ReadOnly(true) keeps
        /// the grid from editing them. The setter swaps the array reference, which also changes how
        /// many values Serialize reads for this record.
        /// </summary>
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(System.ComponentModel.Design.ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Zero Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Zero Calibration Data")]
        public uint[] UserCaliZeroData
        {
            get
            {
                return intUserCaliDataZero;
            }
            set
            {
                intUserCaliDataZero = value;
            }
        }

        /// <summary>
        /// Concentration paired with span 1 data; shown only while Bit01 is Available.
        /// </summary>
        [Category(" User Calibration Data")]
        [Description("1st span calibration concentration (not zero)")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 1")]
        public uint UserSpanConcentration1
        {
            get
            {
                return intUserCaliSpan1;
            }
            set
            {
                intUserCaliSpan1 = value;
            }
        }

        /// <summary>
        /// Values for span 1, hidden and shown together with UserSpanConcentration1 under Bit01.
        /// </summary>
        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(System.ComponentModel.Design.ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 1 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Calib Span 1 Data")]
        public uint[] UserCaliSpan1Data
        {
            get
            {
                return intUserCaliDataSpan1;
            }
            set
            {
                intUserCaliDataSpan1 = value;
            }
        }

        /// <summary>
        /// Span 2 follows the same pattern as span 1, under Bit02.
        /// </summary>
        [Category(" User Calibration Data")]
        [Description("2nd span calibration concentration (not zero)")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 2")]
        public uint UserSpanConcentration2
        {
            get
            {
                return intUserCaliSpan2;
            }
            set
            {
                intUserCaliSpan2 = value;
            }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(System.ComponentModel.Design.ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 2 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Calib Span 2 Data")]
        public uint[] UserCaliSpan2Data
        {
            get
            {
                return intUserCaliDataSpan2;
            }
            set
            {
                intUserCaliDataSpan2 = value;
            }
        }

        /// <summary>
        /// Span 3 pair, controlled by Bit03.
        /// </summary>
        [Category(" User Calibration Data")]
        [Description("3rd span calibration concentration (not zero)")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 3")]
        public uint UserSpanConcentration3
        {
            get
            {
                return intUserCaliSpan3;
            }
            set
            {
                intUserCaliSpan3 = value;
            }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(System.ComponentModel.Design.ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 3 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Calib Span 3 Data")]
        public uint[] UserCaliSpan3Data
        {
            get
            {
                return intUserCaliDataSpan3;
            }
            set
            {
                intUserCaliDataSpan3 = value;
            }
        }

        /// <summary>
        /// Span 4 pair, controlled by Bit04.
        /// </summary>
        [Category(" User Calibration Data")]
        [Description("4th span calibration concentration (not zero)")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 4")]
        public uint UserSpanConcentration4
        {
            get
            {
                return intUserCaliSpan4;
            }
            set
            {
                intUserCaliSpan4 = value;
            }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(System.ComponentModel.Design.ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 4 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Calib Span 4 Data")]
        public uint[] UserCaliSpan4Data
        {
            get
            {
                return intUserCaliDataSpan4;
            }
            set
            {
                intUserCaliDataSpan4 = value;
            }
        }

        /// <summary>
        /// Span 5 pair, controlled by Bit05; its six values are the last integers Serialize reads.
        /// </summary>
        [Category(" User Calibration Data")]
        [Description("5th span calibration concentration (not zero)")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Span Concentration 5")]
        public uint UserSpanConcentration5
        {
            get
            {
                return intUserCaliSpan5;
            }
            set
            {
                intUserCaliSpan5 = value;
            }
        }

        [Category(" User Calibration Data")]
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(System.ComponentModel.Design.ArrayEditor), typeof(UITypeEditor))]
        [Description("Gas User Span 5 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved.")]
        [Browsable(true), ReadOnly(true)]
        [DisplayName("Gas User Calib Span 5 Data")]
        public uint[] UserCaliSpan5Data
        {
            get
            {
                return intUserCaliDataSpan5;
            }
            set
            {
                intUserCaliDataSpan5 = value;
            }
        }
        #endregion
        #endregion
        #endregion




        #region IBitMapWriter 成员

        #region IBitMapWriter 成员

        /// <summary>
        /// Writes a single line formatted with ConstSetting.DUMPLINE around ToString, which is
        /// empty here, instead of the per-property lines DumpObjects produces.
        /// </summary>
        public void WriteToStream(StreamWriter sw)
        {
            sw.WriteLine(string.Format(ConstSetting.DUMPLINE, this.ToString()));
        }
        #endregion

        /// <summary>
        /// Any call throws NotSupportedException.
        /// </summary>
        public void WriteToXML(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IBitMapWriter 成员


        public void Serialize(System.IO.Stream fs)
        {
            ;
        }

        public void Deserialize(System.IO.Stream fs)
        {
            ;
        }

        #endregion
        #region IBitMapWriter 成员
        /// <summary>
        /// Collects what the one-argument Serialize writes into a fresh MemoryStream and returns
        /// those bytes; ToBinaryBytes returns the same result.
        /// </summary>
        public byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            this.Serialize(stream);
            return stream.ToArray();
        }

        public byte[] ToBinaryBytes()
        {
            return ToBytes();
        }
        #endregion



        #region ICustomTypeDescriptor 成员

        /// <summary>
        /// The attributes argument filters which of this type's properties are collected. Sort then
        /// places them in the listed order, and properties missing from the list follow in the
        /// collection's default order. A listed name that matches no property takes no place in the
        /// result.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] arrayProperties = new string[]
            {		
                "MapVersion"
                ,"SensorType"
                ,"SensorSN"
                ,"GasNumber"
               ,"SensorSubType"
                ,"UnitCode"

                ,"GasRange1"
                ,"GasRange2"

                ,"AlarmLimit1"
                ,"AlarmLimit2"
                ,"AlarmSTEL"
                ,"AlarmTWA"

                
                ,"SignalPolarity"
                ,"DriftAlarm"

                ,"DivideFactor"

                ,"DisplayResolution"
                ,"DecimalPoint"

                ,"CalibrationType"
                ,"MinimumCalibrationValue"
                ,"WarmupTime"


                ,"ZeroTempCompensationType"

                ,"ZeroTempFormulaCoefficientA"
                ,"ZeroTempFormulaCoefficientB"
                ,"ZeroTempFormulaCoefficientC"
                ,"ZeroTempFormulaCoefficientD"
                ,"ZeroTempFormulaCoefficientE"



                ,"SensiTempCompensationType"

                ,"SensiTempFormulaCoefficientF"
                ,"SensiTempFormulaCoefficientG"
                ,"SensiTempFormulaCoefficientH"
                ,"SensiTempFormulaCoefficientJ"
                ,"SensiTempFormulaCoefficientK"

                ,"HumidityCompensationType"
                ,"HumidityFormulaCoefficientM"
                ,"HumidityFormulaCoefficientN"
                ,"HumidityFormulaCoefficientP"
                ,"HumidityFormulaCoefficientQ"
                ,"HumidityFormulaCoefficientR"

                ,"UserCaliBitmap"
                ,"UserCaliZeroData"
                
                ,"UserSpanConcentration1"
                ,"UserCaliSpan1Data"
                
                ,"UserSpanConcentration2"
                ,"UserCaliSpan2Data"
                
                ,"UserSpanConcentration3"
                ,"UserCaliSpan3Data"

                ,"UserSpanConcentration4"
                ,"UserCaliSpan4Data"

                ,"UserSpanConcentration5"
                ,"UserCaliSpan5Data"

                ,"ManufactoryCaliBitmap"
                ,"ManuCaliZeroData"
                
                ,"SpanConcentration1"
                ,"ManuCaliSpan1Data"
                
                ,"SpanConcentration2"
                ,"ManuCaliSpan2Data"
                
                ,"SpanConcentration3"
                ,"ManuCaliSpan3Data"
                
                ,"SpanConcentration4"
                ,"ManuCaliSpan4Data"
                
                ,"SpanConcentration5"
                ,"ManuCaliSpan5Data"
                
                ,"EncryptionFlag"
                ,"EncryptionKey"
               
               ,"TableRowNumber"
                ,"TableColumnNumber"
                ,"TableAll"
                ,"Table1"
                ,"Table2"
                ,"Table3"
                ,"Table4"
                ,"Table5"
                ,"Table6"
                ,"Table7"
                ,"Table8"

            };

            return TypeDescriptor.GetProperties(this.GetType(), attributes).Sort(arrayProperties);
        }
        #endregion
    }
}
