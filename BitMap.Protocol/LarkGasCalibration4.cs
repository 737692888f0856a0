/*
 * Holds one gas sensor's user calibration block and presents it in a property grid. Serialize with
 * FileAccess.Read fills it from a stream: a bitmap word, six zero-calibration values, then five
 * spans, each a concentration followed by six values. One byte of that word goes into a
 * UserCalBitmap, and UserCaliBitmapChanged then shows or hides each zero or span property by its
 * availability bit. An instance not built from a file is filled by reading a stream of 0xFF bytes,
 * and GetProperties fixes the order in which the grid lists the properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Collections;

using System.IO;
using System.Xml;

using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Data.OleDb;

using System.Windows.Forms;
using log4net;

namespace BitMap.Protocol
{
    [Serializable]
    [TypeConverter("BitMap.Protocol.LarkGasCalibrationConverter")]
    public class LarkGasCalibration4 : MyCustomTypeDescriptor, IBitMapWriter
    {
        /// <summary>
        /// Holds the same five strings as ConstSetting's category constants, indexed 0 to 4 as the
        /// trailing notes show.
        /// </summary>
        List<string> categorys = new List<string>(new string[] {
			" Basic Info",		    //0 Basic
			" Lookup Table",	//1 Table4Gas
			" User Calibration Data",	        //2 UserCalibData
			"\u00A0Manufactory Calibration Data",	        //3 CalibData
			"\u00A0X$ Gas Compensation"		//4 SensorValue
				});

        #region private members

        /// <summary>
        /// Span concentrations 1 to 5; each is read from the stream just before its six-value data
        /// array.
        /// </summary>
        private UInt32 intUserCaliSpan1, intUserCaliSpan2, intUserCaliSpan3, intUserCaliSpan4, intUserCaliSpan5;//Span 1-5 teach pendent



		#endregion

        /// <summary>
        /// Reads 42 big-endian values in a fixed order: the bitmap, 6 zero values, then for spans 1
        /// to 5 a concentration and 6 data values (1 + 6 + 5 × 7 = 42 with the default arrays).
        /// Each loop runs to the current array's Length, so replacing an array with one of another
        /// size changes how much is consumed and shifts every later field. Any access other than
        /// Read leaves the object unchanged.
        /// </summary>
        public void Serialize(Stream stream, FileAccess access)
        {
            if (access == FileAccess.Read)
            {
                BinaryReader fs = new BinaryReader(stream);
                // Only element 3 of the word's byte view is kept as the UserCalBitmap value; the
                // visibility refresh has to follow so the grid matches the new bits.
                byUserCaliBitmap.Deserialize(stream);
                this.userCalBitmap.Bitmap = byUserCaliBitmap.BigUint2Byte[3];
                this.UserCaliBitmapChanged();

                for (int i = 0; i < intUserCaliDataZero.Length; ++i)
                {
                    // beIntTemp is a reused scratch reader, so its value is copied out before the
                    // next Deserialize overwrites it.
                    beIntTemp.Deserialize(stream);
                    intUserCaliDataZero[i] = beIntTemp.BigUint;
                }

                //1st span calibration
                beIntTemp.Deserialize(stream);
            // The span's concentration comes before its data array in the stream; spans 2 to 5
            // repeat this pattern.
            intUserCaliSpan1 = beIntTemp.BigUint;
            for (int i = 0; i < intUserCaliDataSpan1.Length; ++i)
              {
                  beIntTemp.Deserialize(stream);
                  intUserCaliDataSpan1[i] = beIntTemp.BigUint;
              }

            //2nd span calibration
                beIntTemp.Deserialize(stream);
           
                intUserCaliSpan2 = beIntTemp.BigUint;
            for (int i = 0; i < intUserCaliDataSpan2.Length; ++i)
             {
                 beIntTemp.Deserialize(stream);
                 intUserCaliDataSpan2[i] = beIntTemp.BigUint;
             }

            //3rd span calibration
                beIntTemp.Deserialize(stream);
              
                    intUserCaliSpan3 = beIntTemp.BigUint;
            for (int i = 0; i < intUserCaliDataSpan3.Length; ++i)
              {
                  beIntTemp.Deserialize(stream);
                  intUserCaliDataSpan3[i] = beIntTemp.BigUint;
              }

           //4th span calibration
                   beIntTemp.Deserialize(stream);
                
                    intUserCaliSpan4 = beIntTemp.BigUint;
              
            for (int i = 0; i < intUserCaliDataSpan4.Length; ++i)
              {
                  beIntTemp.Deserialize(stream);
                  intUserCaliDataSpan4[i] = beIntTemp.BigUint;
              }

            //5th span calibration
                    beIntTemp.Deserialize(stream);
              
                    // Span 5 is the last field read; any bytes after it in the stream are left
                    // unread.
                    intUserCaliSpan5 = beIntTemp.BigUint;
            for (int i = 0; i < intUserCaliDataSpan5.Length; ++i)
              {
                  beIntTemp.Deserialize(stream);
                  intUserCaliDataSpan5[i] = beIntTemp.BigUint;
              }
            }
        }
        /// <summary>
        /// Scratch value shared by every numeric read in Serialize; it holds only the last value
        /// read.
        /// </summary>
        BigEndianInt beIntTemp = new BigEndianInt();
        /// <summary>
        /// Keeps the whole bitmap word so the UserCaliBitmap setter can update element 3 of
        /// BigUint2Byte in place.
        /// </summary>
        BigEndianInt byUserCaliBitmap = new BigEndianInt();
      
        /// <summary>
        /// Six values per set, and this size drives the loop counts in Serialize. Field
        /// initializers run before the constructor body, so these arrays exist when the constructor
        /// calls NewLarkGas, even though they are declared after Serialize.
        /// </summary>
        UInt32[] intUserCaliDataZero = new UInt32[6];
        UInt32[] intUserCaliDataSpan1 = new UInt32[6];
        UInt32[] intUserCaliDataSpan2 = new UInt32[6];
        UInt32[] intUserCaliDataSpan3 = new UInt32[6];
        UInt32[] intUserCaliDataSpan4 = new UInt32[6];
        UInt32[] intUserCaliDataSpan5 = new UInt32[6];
        /// <summary>
        /// Starts at 0xff; Serialize replaces its Bitmap in place rather than replacing the object.
        /// </summary>
        UserCalBitmap userCalBitmap = new UserCalBitmap(0xff);

        /// <summary>
        /// With bReadFromFile true nothing is read: the arrays stay zero, the bitmap stays 0xff and
        /// visibility is not refreshed. A later Serialize call has to fill and refresh the object.
        /// </summary>
        public LarkGasCalibration4(bool bReadFromFile)
        {
            if (bReadFromFile)
                return;
            NewLarkGas();

        }
        /// <summary>
        /// Always empty, so the dump line written by WriteToStream carries only the DUMPLINE
        /// prefix.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
        /// <summary>
        /// Writes 0xFF bytes and reads them back, so every field takes the value a blank 0xFF image
        /// decodes to. The loop starts at 1, writing 1024 × 10 − 1 = 10239 bytes.
        /// </summary>
        void NewLarkGas()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            for(int i = 1; i < ConstSetting.SensorMapSize*10; ++i)
                stream.WriteByte(0xff);
            // The rewind is needed because writing left the position at the end, where the reads
            // would find no data.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            // Read is the only access Serialize acts on, and it ends by refreshing property
            // visibility from the bitmap decoded from the 0xFF bytes.
            Serialize(stream, System.IO.FileAccess.Read);
        }
        /// <summary>
        /// Walks the descriptor-supplied properties of obj. Values implementing IBitMapWriter write
        /// their own line through WriteToStream, other non-null values are written as "prefix --
        /// DisplayName : value", and nulls are skipped. strPreset is not passed on to the nested
        /// writers.
        /// </summary>
        void DumpObjects(System.IO.StreamWriter writer, Object obj, string strPreset) 
        { 
            // Get the Type and PropertyInfo for the specified instance. 
            
            System.ComponentModel.PropertyDescriptorCollection props =TypeDescriptor.GetProperties(obj);

            System.Collections.IEnumerator ie = props.GetEnumerator(); 
            while (ie.MoveNext())
            { 
                System.ComponentModel.PropertyDescriptor p = (System.ComponentModel.PropertyDescriptor)ie.Current; 
                Object Name = p.DisplayName;
                Object Value = p.GetValue(obj);
                if (Value is IBitMapWriter) 
                { 
                    ((IBitMapWriter)Value).WriteToStream(writer); 
                } 
                else if(Value != null)
                { 
                    writer.WriteLine(strPreset + " -- " + Name.ToString() + " : " + Value.ToString()); 
                } 
            } 
        } 


        /// <summary>
        /// Creates or overwrites filename with a text dump of this object. The finally block closes
        /// the writer even if the dump throws; a failed CreateText leaves writer null, so Close is
        /// skipped.
        /// </summary>
        public void WriteToFile(string filename)
        {
            System.IO.StreamWriter writer = null;
            try
            {
                writer = System.IO.File.CreateText(filename);
                DumpObjects(writer, this, " ");
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }
		#region user cal data


        /// <summary>
        /// Shown read-only in the grid, like every property in this region; code can still assign
        /// it.
        /// </summary>
        [CategoryAttribute(" User Calibration Data"),
            DescriptionAttribute("Gas User Calib Available Bitmap"),
            BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Calib Available Bitmap")
        ]
        public UserCalBitmap UserCaliBitmap
        {
            get { return userCalBitmap; }
            // Stores the new object, copies its Bitmap into element 3 of the stored word and
            // refreshes visibility. Changing the instance returned by the getter skips both steps,
            // so assign a whole object to trigger them.
            set
            {
                userCalBitmap = value;
                byUserCaliBitmap.BigUint2Byte[3] = userCalBitmap.Bitmap;
                UserCaliBitmapChanged();
            }
        }

        /// <summary>
        /// Bit 0 gates the zero data, and bits 1 to 5 each gate the matching span's concentration
        /// and data together. Property names are passed as strings, so renaming a property means
        /// changing its string here too.
        /// </summary>
        public void UserCaliBitmapChanged()
        {

            CommonSetting.SetPropertyVisibility(this, "UserCaliZeroData",
                  userCalBitmap.Bit00 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration1",
                  userCalBitmap.Bit01 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan1Data",
                userCalBitmap.Bit01 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration2",
                userCalBitmap.Bit02 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan2Data",
                userCalBitmap.Bit02 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration3",
                userCalBitmap.Bit03 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan3Data",
                userCalBitmap.Bit03 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration4",
                userCalBitmap.Bit04 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan4Data",
                userCalBitmap.Bit04 == EnumAvailable.Available);

            CommonSetting.SetPropertyVisibility(this, "UserSpanConcentration5",
                userCalBitmap.Bit05 == EnumAvailable.Available);
            CommonSetting.SetPropertyVisibility(this, "UserCaliSpan5Data",
                userCalBitmap.Bit05 == EnumAvailable.Available);
        }

      
        [CategoryAttribute(" User Calibration Data"),
		TypeConverter(typeof(MyArrayConvert)), Editor(typeof(ArrayEditor), typeof(UITypeEditor)),
       	DescriptionAttribute("Gas User Zero Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Zero Calibration Data")
        ]
        public UInt32[] UserCaliZeroData
        {
            get { return intUserCaliDataZero; }
            // Replacing the array changes how many zero values Serialize reads.
            set { intUserCaliDataZero = value; }
        }

        [CategoryAttribute(" User Calibration Data"),
		DescriptionAttribute("1st span calibration concentration (not zero)"),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Span Concentration 1")
        ]
        public UInt32 UserSpanConcentration1
        {
            get { return intUserCaliSpan1; }
            set { intUserCaliSpan1 = value; }
        }


        [CategoryAttribute(" User Calibration Data"),
		TypeConverter(typeof(MyArrayConvert)), Editor(typeof(ArrayEditor), typeof(UITypeEditor)),
       	DescriptionAttribute("Gas User Span 1 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Calib Span 1 Data")
        ]
        public UInt32[] UserCaliSpan1Data
        {
            get { return intUserCaliDataSpan1; }
            // The same rule as for the zero data: the new array's Length sets how many span-1
            // values Serialize reads, and spans 2 to 5 behave alike.
            set { intUserCaliDataSpan1 = value; }
        }


        [CategoryAttribute(" User Calibration Data"),
		DescriptionAttribute("2nd span calibration concentration (not zero)"),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Span Concentration 2")
        ]
        public UInt32 UserSpanConcentration2
        {
            get { return intUserCaliSpan2; }
            set { intUserCaliSpan2 = value; }
        }

        [CategoryAttribute(" User Calibration Data"),
		TypeConverter(typeof(MyArrayConvert)), Editor(typeof(ArrayEditor), typeof(UITypeEditor)),
       	DescriptionAttribute("Gas User Span 2 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Calib Span 2 Data")
        ]
        public UInt32[] UserCaliSpan2Data
        {
            get { return intUserCaliDataSpan2; }
            set { intUserCaliDataSpan2 = value; }
        }

        [CategoryAttribute(" User Calibration Data"),
		DescriptionAttribute("3rd span calibration concentration (not zero)"),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Span Concentration 3")
        ]
        public UInt32 UserSpanConcentration3
        {
            get { return intUserCaliSpan3; }
            set { intUserCaliSpan3 = value; }
        }


        [CategoryAttribute(" User Calibration Data"),
		TypeConverter(typeof(MyArrayConvert)), Editor(typeof(ArrayEditor), typeof(UITypeEditor)),
       	DescriptionAttribute("Gas User Span 3 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Calib Span 3 Data")
        ]
        public UInt32[] UserCaliSpan3Data
        {
            get { return intUserCaliDataSpan3; }
            set { intUserCaliDataSpan3 = value; }
        }

        [CategoryAttribute(" User Calibration Data"),
        DescriptionAttribute("4th span calibration concentration (not zero)"),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Span Concentration 4")
        ]
        public UInt32 UserSpanConcentration4
        {
            get { return intUserCaliSpan4; }
            set { intUserCaliSpan4 = value; }
        }

        [CategoryAttribute(" User Calibration Data"),
		 TypeConverter(typeof(MyArrayConvert)), Editor(typeof(ArrayEditor), typeof(UITypeEditor)),
        DescriptionAttribute("Gas User Span 4 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."),
         BrowsableAttribute(true),
         ReadOnlyAttribute(true),
         DisplayNameAttribute("Gas User Calib Span 4 Data")
        ]
        public UInt32[] UserCaliSpan4Data
        {
            get { return intUserCaliDataSpan4; }
            set { intUserCaliDataSpan4 = value; }
        }

        [CategoryAttribute(" User Calibration Data"),
        DescriptionAttribute("5th span calibration concentration (not zero)"),
        BrowsableAttribute(true),
        ReadOnlyAttribute(true),
        DisplayNameAttribute("Gas User Span Concentration 5")
        ]
        public UInt32 UserSpanConcentration5
        {
            get { return intUserCaliSpan5; }
            set { intUserCaliSpan5 = value; }
        }

        [CategoryAttribute(" User Calibration Data"),
		 TypeConverter(typeof(MyArrayConvert)), Editor(typeof(ArrayEditor), typeof(UITypeEditor)),
        DescriptionAttribute("Gas User Span 5 Calibration Data, eg. Sig CTS (Data 1), Ref CTS (Data 2), DET Temp (Data 3), Lamp Temp (Data 4), Data 5 & Data 6 are reserved."),
         BrowsableAttribute(true),
         ReadOnlyAttribute(true),
         DisplayNameAttribute("Gas User Calib Span 5 Data")
        ]
        public UInt32[] UserCaliSpan5Data
        {
            get { return intUserCaliDataSpan5; }
            set { intUserCaliDataSpan5 = value; }
        }

		#endregion 

	

		#region IBitMapWriter Members

		/// <summary>
		/// Called by DumpObjects when this object is a nested property value; writes the DUMPLINE
		/// prefix followed by ToString's text.
		/// </summary>
		public void WriteToStream(StreamWriter sw)
		{
			sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
		}

		public void WriteToXML(System.Xml.XmlWriter writer)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// This stream-only overload writes nothing; the stream format is handled by
		/// Serialize(Stream, FileAccess).
		/// </summary>
		public void Serialize(Stream fs)
		{
		}

		public void Deserialize(Stream fs)
		{
		}

		/// <summary>
		/// Because Serialize(Stream) writes nothing, this returns an empty array.
		/// </summary>
		public byte[] ToBytes()
		{
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			Serialize(stream);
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

		#region get properties

		/// <summary>
		/// Gets properties to show in property grid, sorted in a fixed order.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// Properties named here come first, in this order, and the rest follow alphabetically;
			// names that match no property of this type are ignored.
			string [] opOrder = {
                "MapVersion",
                "SensorType",
                "SensorSN",
                "GasNumber",

                "SensorSubType",
                "UnitCode",
                "GasRange1",
                "GasRange2",

                "AlarmLimit1",
                "AlarmLimit2",
                "AlarmSTEL",
                "AlarmTWA",
                "SignalPolarity",
                "DriftAlarm",
                "DivideFactor",
                "DisplayResolution",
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
			// Queries by Type rather than by this instance, so TypeDescriptor reads the declared
			// metadata instead of calling back into this override.
			return TypeDescriptor.GetProperties(GetType(), attributes).Sort(opOrder);
		}

		#endregion
	}
}
