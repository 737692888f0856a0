/*
 * Models a sensor header record: a 28-byte file name, a sub-ID word, a 12-byte gas name, a
 * unit-code word and an 8-byte unit name. Serialize and Deserialize write and read these fields in
 * that order. SensorSubType and UnitCode translate the stored codes through TypeHelper
 * dictionaries, and their setters also refresh the padded name bytes. The constructor seeds both
 * through their setters from key 1, and SensorBitMapConverter shows the object in the grid as
 * ToString's "SubType(Unit)" text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Text;

using System.IO;
using System.Xml;

using System.Reflection;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Data.OleDb;

using System.Windows.Forms;
using log4net;

namespace BitMap.Protocol
{
    [TypeConverter("BitMap.Protocol.SensorBitMapConverter")]
    public class SensorBitMap : MyCustomTypeDescriptor, IBitMapWriter
    {
        private bool bNeedRefresh;

        #region basic properties
        [DisplayName("Bitmap Name"), Description("Default file name should be: GASn_SN.BIN. All alphabets should be upper case."), Browsable(true), ReadOnly(false)]
        public string BitmapName
        {
            get
            {
                // Each byte becomes one char, with 0xFF turned into NUL. NULs and spaces are then
                // trimmed from the ends only, so "GAS1_1.BIN" followed by zero bytes yields
                // "GAS1_1.BIN".
                Char[] szTemp = new char[chFilePath.Length];
                for (int x = 0; x < chFilePath.Length; ++x)
                {
                    if (chFilePath[x] == 0xFF)
                        szTemp[x] = '\0';
                    else
                        szTemp[x] = (char)chFilePath[x]; 
                }
                return new string(szTemp, 0, szTemp.Length).Trim(new char[] { '\0', ' ' });
            }
            set 
            { 
                string strBitMap = value;
                // A null value throws at ToUpper.
                strBitMap = strBitMap.ToUpper();
                // Directories are stripped only when the last backslash is past index 0, so
                // c:\x\gas1.bin becomes GAS1.BIN.
                int iLastBack = strBitMap.LastIndexOf('\\');
                if (iLastBack > 0)
                {
                    strBitMap = strBitMap.Substring(iLastBack + 1);
                }
                // Drops trailing characters one at a time until the Encoding.Default byte count
                // fits the 28-byte field.
                int nlength = System.Text.Encoding.Default.GetByteCount(strBitMap);
                while (nlength > chFilePath.Length)
                {
                    strBitMap = strBitMap.Remove(strBitMap.Length - 1, 1);
                    nlength = System.Text.Encoding.Default.GetByteCount(strBitMap);
                }

                if (nlength <= chFilePath.Length)
                {
                    // The whole field is cleared first so bytes left from a longer previous name
                    // do not survive the copy.
                    byte[] bT = System.Text.Encoding.Default.GetBytes(strBitMap);
                    for (int i = 0; i < chFilePath.Length; ++i)
                        chFilePath[i] = 0x00;
                    bT.CopyTo(this.chFilePath, 0);
                }
            }

        }

        [TypeConverter(typeof(SensorSubIDConverter)), Description("Gas Classification. Defined in document S00-0000-002"), Browsable(true), ReadOnly(false), DisplayName("Gas SubID")]
        public string SensorSubType
        {
            get {
                // Linear search. The int key and the unsigned code both widen to long before
                // comparing, so the 0xFFFFFFFF set for an empty value matches no key and reads
                // back as "".
                foreach (KeyValuePair<int, string[]> MyKey in TypeHelper.SensorSubIdDict)
                {
                    if (MyKey.Key == chSensorSubID.BigUint)
                        return MyKey.Value[0];
                }

                return "";
            
            }
            set {
                if (value == "")
                {
                    this.chSensorSubID.BigUint = 0xFFFFFFFF;
                    return;
                }

                foreach (KeyValuePair<int, string[]> MyKey in TypeHelper.SensorSubIdDict)
                {
                    // The loop does not stop at the first match, so if two keys share the text the
                    // last one wins. Text that matches no entry leaves the code and the name
                    // unchanged.
                    if (MyKey.Value[0] == value)
                    {
                        this.chSensorSubID.BigUint = (uint)MyKey.Key;
                        string strName = value;
                        // Left-pads with spaces to the 12-byte field, so "ABC" becomes nine spaces
                        // plus "ABC". Longer text is not cut, so the new array, and the bytes
                        // Serialize writes, grow with it.
                        while (strName.Length < chGasName.Length)
                            strName = " " + strName;
                        chGasName = Encoding.ASCII.GetBytes(strName);
                    }
                }
            }
        }
        byte[] chFilePath = new Byte[28];
        
        BigEndianInt chSensorSubID = new BigEndianInt();
        byte[] chGasName = new byte[12];

        [DisplayName("Unit Code"), Description("Defined in document S00-0000-003"), TypeConverter(typeof(UnitCodeConverter)), Browsable(true), ReadOnly(false)]
        public string UnitCode
        {
            get {
                // The same lookup as SensorSubType, but the keys are bytes, so they never equal
                // the 0xFFFFFFFF stored for an empty value.
                foreach (KeyValuePair<byte, string> MyKey in TypeHelper.ReadingUnitDict)
                {
                    if (MyKey.Key == chUnitCode.BigUint)
                        return MyKey.Value;
                }

                return "";
            
            }
            set {
                if (value == "")
                {
                    this.chUnitCode.BigUint = 0xFFFFFFFF;
                    return;
                }

                foreach (KeyValuePair<byte, string> MyKey in TypeHelper.ReadingUnitDict)
                {
                    if (MyKey.Value == value)
                    {
                        this.chUnitCode.BigUint = MyKey.Key;
                        string strName = value;
                        // Padded to the 8-byte unit name field the same way as the gas name.
                        while (strName.Length < chUnitName.Length)
                            strName = " " + strName;
                        chUnitName = Encoding.ASCII.GetBytes(strName);
                    }
                }
            }
        }
        BigEndianInt chUnitCode = new BigEndianInt();

        byte[] chUnitName = new byte[8];
        #endregion


        /// <summary>
        /// Default constructor
        /// </summary>
        public SensorBitMap()
        {
            // The raw codes are set first; the setters then look up key 1 in each dictionary and
            // fill the name bytes. A dictionary without key 1 makes the indexer throw
            // KeyNotFoundException.
            chSensorSubID.BigUint = 1;
            chUnitCode.BigUint=1;
            UnitCode = TypeHelper.ReadingUnitDict[1]; 
            SensorSubType =TypeHelper.SensorSubIdDict[1][0];
        }

        public override string ToString()
        {
            // Needs both lookups to succeed, so sub-type "ABC" with unit "U" gives "ABC(U)", while
            // any unmatched code gives "".
            if( SensorSubType.Length > 0 && UnitCode.Length > 0 )
                return SensorSubType + "(" + UnitCode + ")";
            return "";

        }

        [ Browsable(false), ReadOnly(true)]
        public string FullName
        {
            get
            {
                return this.ToString();
            }
        }

        [Browsable(false), ReadOnly(true)]
        public bool NeedRefresh
        {
            get
            {
                return this.bNeedRefresh;
            }
            set
            {
                this.bNeedRefresh = value;
            }
        }
        #region IBitMapWriter Members
        public override PropertyDescriptorCollection
			GetProperties(Attribute[] attributes)
		{
			// Custom sort order
			string[] opOrder = new string[] {
				"BitmapName",

                "SensorSubType",
                "UnitCode"
			};

			// The three listed properties come first; the rest follow alphabetically.
			return TypeDescriptor.GetProperties(GetType(), attributes).Sort(opOrder);
		}
		public void WriteToStream(StreamWriter sw)
		{
			sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
		}

		public void WriteToXML(System.Xml.XmlWriter writer)
		{
			throw new NotImplementedException();
		}

		public byte[] ToBinaryBytes()
		{
			return ToBytes();
		}

		/// <summary>
		/// Order and sizes here must match Deserialize: 28 name bytes, sub-ID word, gas name bytes,
		/// unit-code word, unit name bytes.
		/// </summary>
		public void Serialize(Stream fs)
		{
			fs.Write(this.chFilePath, 0, chFilePath.Length);
			chSensorSubID.Serialize(fs);
			fs.Write(this.chGasName, 0, chGasName.Length);

			chUnitCode.Serialize(fs);
			fs.Write(this.chUnitName, 0, chUnitName.Length);

 
		}

		public void Deserialize(Stream fs)
		{
			// Reads into the existing arrays, so each field's size is the current array Length:
			// 28, 12 and 8 unless a setter has replaced an array.
			fs.Read(this.chFilePath, 0, chFilePath.Length);
			chSensorSubID.Deserialize(fs);
			fs.Read(this.chGasName, 0, chGasName.Length);

			chUnitCode.Deserialize(fs);
			fs.Read(this.chUnitName, 0, chUnitName.Length);

		}

        public byte[] ToBytes()
        {
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            this.Serialize(stream);
            return stream.ToArray();
        }
#endregion

        
    }

    #region SensorBitMap Converter
    /// <summary>
    /// A ExpandableObjectConverter class for SensorBitMap properties,
    /// To display the composite class.
    /// </summary>
    public class SensorBitMapConverter : ExpandableObjectConverter
    {

        /// <summary>
        /// Overrides ConvertTo default function to show what user wants to see.
        /// This overriding makes sure we only deals with the string type.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context,
                                    CultureInfo culture,
                                    object value,
                                    Type destinationType)
        {
            // Only conversion of a SensorBitMap to string is customised; it returns FullName,
            // which is ToString's text.
            if (destinationType == typeof(string) &&
            value is SensorBitMap)
            {
                SensorBitMap mys = (SensorBitMap)value;
                return mys.FullName;
            }
            return base.ConvertTo(
                context, culture, value, destinationType);
        }


        /// <summary>
        /// Overrides converter back from string to everything default function.
        /// Always returns a new default SensorBitMap.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context,
                                      CultureInfo culture,
                                      object value)
        {
            // Both branches build a default instance through the constructor, so the result
            // depends on TypeHelper's key-1 entries, not on the value passed in.
            if (value is string)// string containing text from the cell editor
            {
                string[] v = ((string)value).Split(new char[] { ',' });
                    return new SensorBitMap();
                        // Convert back to the Composite type
            }
            else
                return new SensorBitMap();
        }
    }
    #endregion
}
