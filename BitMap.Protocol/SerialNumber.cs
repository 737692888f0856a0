/*
 * Holds a five-part product serial number as fixed-width text fields and shows them to
 * property-grid editors in a fixed order. Each setter accepts a value only if it is at least its
 * field's width (1, 2, 4, 5 and 4 characters), then raises SNChangedEvent. The handler attached in
 * the constructor cuts every field back to its width and sets NeedRefresh, so the joined serial is
 * always 16 characters. ConvertFrom slices a 16-character string into the fields; ToString,
 * ToBytes and WriteToStream emit the joined form. SerialNumberConverter displays an instance as
 * that string and lets the editor expand its fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace BitMap.Protocol
{
    public class SerialNumber:MyCustomTypeDescriptor,IBitMapWriter
    {
        /// <summary>
        /// Backing store for NeedRefresh; the change handler sets it to true after every accepted
        /// edit, and this class never clears it.
        /// </summary>
        private bool bNeedRefresh;
        /// <summary>
        /// Raised by every accepted property set; it is never null after construction because the
        /// constructor subscribes the truncating handler.
        /// </summary>
        public event BasicChangedEventHandler SNChangedEvent;
 
        /********* No.1 *************/
        /// <summary>
        /// 硬件版本
        /// </summary>
        [DisplayName("1: Hardware Version")]
        [NotifyParentProperty(true)]
        [ReadOnly(true)]
        public string HardwareVersion
        {
            get
            {
                return hardwareversion;
            }
            set
            {
                // A null or too-short value is dropped silently, keeping the old value and raising
                // no event; a longer value is stored and then cut to 1 character by the handler.
                if (value != null && value.Length >= 1)
                {
                    hardwareversion = value;
                    // Raised after the assignment so that the handler sees the new value and can
                    // truncate it.
                    SNChangedEvent();
                }
            }
        }

        /*************** No.2 ****************/
        /// <summary>
        /// 软件版本
        /// </summary>
        [DisplayName("2: Firmware Version")]
        [NotifyParentProperty(true)]
        [ReadOnly(true)]
        public string FirmwareVersion
        {
            get
            {
                return firmwareversion;
            }
            set
            {
                if (value != null && value.Length >= 2)
                {
                    firmwareversion = value;
                    SNChangedEvent();
                }
            }
        }

        /*************** No.3 *******************/
        /// <summary>
        /// 机型号
        /// </summary>
        [DisplayName("3: Model Series Number")]
        [NotifyParentProperty(true)]
        [ReadOnly(true)]
        public string ModelNumber
        {
            get
            {
                return modelNumber;
            }
            set
            {
                // For example, "000245" is stored and then cut to "0002", while "02" is ignored.
                if (value != null && value.Length >= 4)
                {
                    modelNumber = value;
                    SNChangedEvent();
                }
            }
        }

        /******************** No.4 ********************/
        /// <summary>
        /// 流水号
        /// </summary>
        [DisplayName("4: Running Water Number")]
        [NotifyParentProperty(true)]
        [ReadOnly(true)]
        public string RunningWaterNO
        {
            get
            {
                return runningwaternumber;
            }
            set
            {
                if (value != null && value.Length >= 5)
                {
                    runningwaternumber = value;
                    SNChangedEvent();
                }
            }
        }

        /********************** No.5  ***********************/
        /// <summary>
        /// 生产年月
        /// </summary>
        [DisplayName("5: Year Month")]
        [NotifyParentProperty(true)]
        [ReadOnly(true)]
        [Editor(typeof(ShortDateTimeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string YearMonth
        {
            get
            {
                return yearmonth;
            }
            set
            {
                if (value != null && value.Length >= 4)
                {
                    yearmonth = value;
                    SNChangedEvent();
                }
            }
        }

        /// <summary>
        /// The defaults already have the exact field widths, so a new instance yields a
        /// 16-character serial before any edit.
        /// </summary>
        private string hardwareversion = "1";
        private string firmwareversion = "01";
        private string modelNumber = "0002";
        private string runningwaternumber = "00000";
        private string yearmonth = "1711";

        public SerialNumber()
        {
            // Subscribed in the constructor, so it runs before any later subscriber. It trims
            // whichever fields exceed their widths (normally only the one just set) and flags the
            // object for refresh.
            SNChangedEvent += new BasicChangedEventHandler(() =>
            {
                if (hardwareversion.Length > 1)
                {
                    hardwareversion = hardwareversion.Substring(0, 1);
                }
                if (firmwareversion.Length > 2)
                {
                    firmwareversion = firmwareversion.Substring(0, 2);
                }
                if (modelNumber.Length > 4)
                {
                    modelNumber = modelNumber.Substring(0, 4);
                }
                if (runningwaternumber.Length > 5)
                {
                    runningwaternumber = runningwaternumber.Substring(0, 5);
                }
                if (yearmonth.Length > 4)
                {
                    yearmonth = yearmonth.Substring(0, 4);
                }
                NeedRefresh = true;
            });
        }

        public static SerialNumber ConvertFrom(string data)
        {
            // Strings shorter than 16 characters give null, and characters after the 16th are
            // ignored. The slices are 1+2+4+5+4 characters: "ABBCCCCDDDDDEEEE" gives A, BB, CCCC,
            // DDDDD and EEEE.
            if (data.Length < 16) { return null; }
            // The fields are set through the property setters, so each assignment raises
            // SNChangedEvent and the returned object has NeedRefresh set to true.
            return new SerialNumber()
            {
                HardwareVersion = data.Substring(0, 1),
                FirmwareVersion = data.Substring(1, 2),
                ModelNumber = data.Substring(3,4),
                RunningWaterNO=data.Substring(7,5),
                YearMonth=data.Substring(12,4)
            };
        }

        public byte[] ToBytes()
        {
            string serialnumber = String.Join("", new string[]{
                HardwareVersion,
                FirmwareVersion,
                ModelNumber,
                RunningWaterNO,
                YearMonth});
            // ASCII encoding gives one byte per character and turns any non-ASCII character into
            // '?', so the result is 16 bytes.
            return Encoding.ASCII.GetBytes(serialnumber);
        }

        public override string ToString()
        {
            // Same joined form as ToBytes; FullSerialNumber and SerialNumberConverter both return
            // this string.
            return String.Join("", new string[] { 
                HardwareVersion,
                FirmwareVersion,
                ModelNumber,
                RunningWaterNO,
                YearMonth});
        }

        [Browsable(false)]
        [ReadOnly(true)]
        public string FullSerialNumber
        {
            get
            {
                return this.ToString();
            }
        }

        [Browsable(false)]
        [ReadOnly(true)]
        public bool NeedRefresh
        {
            get
            {
                return bNeedRefresh;
            }
            set
            {
                bNeedRefresh = value;
            }
        }

        /// <summary>
        /// This method returns the properties to be displayed
        /// in proper order.
        /// </summary>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Sort places these five names first, in this order, and any remaining properties
            // after them.
            string[] propertiesInOrder = new string[]{
                "HardwareVersion",
                "FirmwareVersion",
                "ModelNumber",
                "RunningWaterNO",
                "YearMonth"
            };
            return TypeDescriptor.GetProperties(this.GetType(), attributes).Sort(propertiesInOrder);
        }

        #region IBitMapWriter 成员

        public void WriteToStream(System.IO.StreamWriter sw)
        {
            // Writes one line using ConstSetting.DUMPLINE as the format string, with the joined
            // serial as its only argument.
            sw.WriteLine(ConstSetting.DUMPLINE, ToString());
        }

        #endregion

        #region IBitMapWriter 成员


        /// <summary>
        /// Only the text dump and the binary image are implemented; the XML and stream
        /// serialization members throw NotSupportedException.
        /// </summary>
        public void WriteToXML(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IBitMapWriter 成员

        /// <summary>
        /// The binary image is the 16 ASCII bytes from ToBytes, with no length prefix or
        /// terminator.
        /// </summary>
        public byte[] ToBinaryBytes()
        {
            return ToBytes();
        }

        #endregion

        #region IBitMapWriter 成员


        public void Serialize(Stream fs)
        {
            throw new NotSupportedException();
        }

        public void Deserialize(Stream fs)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    //To:敬请参见MSDN ==>> How to: Implement a Type Converter
    public class SerialNumberConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(SerialNumber))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Renders a SerialNumber as its 16-character joined form; other values and target types go
        /// to ExpandableObjectConverter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is SerialNumber)
            {
                SerialNumber so = (SerialNumber)value;
                return so.FullSerialNumber;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Returns a new SerialNumber holding the default field values, whatever the input is.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string[] v = ((string)value).Split(new char[] { ',' });
                return new SerialNumber();
            }
            return new SerialNumber();
        }

        /// <summary>
        /// Together with GetPropertiesSupported returning true, this lets a property grid expand
        /// the serial number into its individual fields.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return TypeDescriptor.GetProperties(value.GetType(), attributes);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
