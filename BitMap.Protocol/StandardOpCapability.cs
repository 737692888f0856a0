/*
 * Defines the value types a property grid shows for protocol data: a six-flag calibration byte, a
 * year-month-day date, and two drop-down date editors. UserCalBitmap keeps its six flag fields and
 * the shared bBitmap byte in step, so setting the whole byte decodes every flag and setting one
 * flag changes only its own bit; each change rebuilds the Display text. The two editors turn a
 * numeric string into a DateTime, let the base calendar editor change it, and format the result
 * back into the same digit layout. BitMapDate holds a date as separate year, month and day fields
 * and writes it as eight ASCII digits, and BitMapDateConverter maps strings to it.
 * BitMapWriterAbstract gives empty default implementations of the writer interface.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace BitMap.Protocol
{
    /// <summary>
    /// 使用者校正位元圖
    /// </summary>
    [TypeConverter(typeof(DataBitmapConverter))]
    [Editor(typeof(BitmapEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class UserCalBitmap : DataBitmap
    {
        /// <summary>
        /// Each field mirrors one of bits 0 to 5 of bBitmap; the initial values are replaced
        /// because the constructor goes through the Bitmap setter, which assigns all six.
        /// </summary>
        private EnumAvailable enZero;
        private EnumAvailable enSpan1 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan2 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan3 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan4 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan5 = EnumAvailable.Unavailable;

        /// <summary>
        /// The Bitmap setter decodes all six flags from newMap and fills Display, so the object is
        /// consistent as soon as it is built.
        /// </summary>
        public UserCalBitmap(byte newMap)
        {
            Bitmap = newMap;
            Display = GetDisplay();
        }

        /// <summary>
        /// Joins the names of the flags that are Available in bit order, separated by commas; for
        /// example Zero and Span 2 available give "Zero,Span 2", and no flags give an empty string.
        /// </summary>
        private string GetDisplay()
        {
            string str = "";
            if (Bit00 == EnumAvailable.Available)
            {
                str += "Zero,";
            }
            if (Bit01 == EnumAvailable.Available)
            {
                str += "Span 1,";
            }
            if (Bit02 == EnumAvailable.Available)
            {
                str += "Span 2,";
            }
            if (Bit03 == EnumAvailable.Available)
            {
                str += "Span 3,";
            }
            if (Bit04 == EnumAvailable.Available)
            {
                str += "Span 4,";
            }
            if (Bit05 == EnumAvailable.Available)
            {
                str += "Span 5,";
            }
            // The length check matters: on an empty string Remove would get -1 and throw
            // ArgumentOutOfRangeException.
            if (str.Length > 0)
            {
                str = str.Remove(str.Length - 1);
            }
            return str;
        }

        [Description("Zero calibration available\nBit0")]
        [DisplayName("Zero Calibration")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit00
        {
            get { return enZero; }
            set
            {
                // Compared before the assignment, so NeedRefresh is true only when the new value
                // differs from the old one.
                NeedRefresh = !(enZero == value);
                enZero = value;
                // Available clears bit 0 and any other value sets it, leaving the other bits
                // alone; for example 0x3F with Available becomes 0x3E.
                if (enZero == EnumAvailable.Available)
                    bBitmap = (byte)(bBitmap & 0xfe);
                else
                    bBitmap = (byte)(bBitmap | 0x01);

                Display = GetDisplay();
            }
        }

        [Description("Span 1 calibration available\nBit1")]
        [DisplayName("Span 1 Calibration")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit01
        {
            get { return enSpan1; }
            set
            {
                NeedRefresh = !(enSpan1 == value);
                enSpan1 = value;
                // 0xfd is every bit except 0x02, so only bit 1 changes.
                if (enSpan1 == EnumAvailable.Available)
                    bBitmap = (byte)(bBitmap & 0xfd);
                else
                    bBitmap = (byte)(bBitmap | 0x02);

                Display = GetDisplay();
            }
        }

        [Description("Span 2 Calibration available\nBit2")]
        [DisplayName("Span 2 Calibration")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit02
        {
            get { return enSpan2; }
            set
            {
                NeedRefresh = !(enSpan2 == value);
                enSpan2 = value;
                // 0xfb keeps every bit except 0x04, so only bit 2 changes.
                if (enSpan2 == EnumAvailable.Available)
                    bBitmap = (byte)(bBitmap & 0xfb);
                else
                    bBitmap = (byte)(bBitmap | 0x04);

                Display = GetDisplay();
            }
        }

        [Description("Span 3 Calibration available\nBit3")]
        [DisplayName("Span 3 Calibration")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit03
        {
            get { return enSpan3; }
            set
            {
                NeedRefresh = !(enSpan3 == value);
                enSpan3 = value;
                // 0xf7 keeps every bit except 0x08, so only bit 3 changes.
                if (enSpan3 == EnumAvailable.Available)
                    bBitmap = (byte)(bBitmap & 0xf7);
                else
                    bBitmap = (byte)(bBitmap | 0x08);

                Display = GetDisplay();
            }
        }

        [Description("Span 4 Calibration available\nBit4")]
        [DisplayName("Span 4 Calibration")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit04
        {
            get { return enSpan4; }
            set
            {
                NeedRefresh = !(enSpan4 == value);
                enSpan4 = value;
                // 0xef keeps every bit except 0x10, so only bit 4 changes.
                if (enSpan4 == EnumAvailable.Available)
                    bBitmap = (byte)(bBitmap & 0xef);
                else
                    bBitmap = (byte)(bBitmap | 0x10);

                Display = GetDisplay();
            }
        }

        [Description("Span 5 Calibration available\nBit5")]
        [DisplayName("Span 5 Calibration")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit05
        {
            get { return enSpan5; }
            set
            {
                NeedRefresh = !(enSpan5 == value);
                enSpan5 = value;
                // 0xdf clears only bit 5; none of the six flag setters ever touch bits 6 and 7.
                if (enSpan5 == EnumAvailable.Available)
                    bBitmap = (byte)(bBitmap & 0xdf);
                else
                    bBitmap = (byte)(bBitmap | 0x20);

                Display = GetDisplay();
            }
        }

        [Browsable(false)]
        [ReadOnly(true)]
        public byte Bitmap
        {
            get { return bBitmap; }
            set
            {
                // The whole byte is stored, bits 6 and 7 included, and each of bits 0 to 5 is
                // decoded as (EnumAvailable)0 when clear or (EnumAvailable)1 when set, without
                // raising NeedRefresh.
                bBitmap = value;

                enZero = (EnumAvailable)((bBitmap & 0x01) == 0 ? 0 : 1);
                enSpan1 = (EnumAvailable)((bBitmap & 0x02) == 0 ? 0 : 1);
                enSpan2 = (EnumAvailable)((bBitmap & 0x04) == 0 ? 0 : 1);
                enSpan3 = (EnumAvailable)((bBitmap & 0x08) == 0 ? 0 : 1);
                enSpan4 = (EnumAvailable)((bBitmap & 0x10) == 0 ? 0 : 1);
                enSpan5 = (EnumAvailable)((bBitmap & 0x20) == 0 ? 0 : 1);

                Display = GetDisplay();
            }
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // PropertyDescriptorCollection.Sort puts the named properties first in this order and
            // sorts any others by name after them.
            string[] PropertiesOrder = { "Bit00", "Bit01", "Bit02", "Bit03", "Bit04", "Bit05", };
            return TypeDescriptor.GetProperties(GetType(), attributes).Sort(PropertiesOrder);
        }
    }

    /// <summary>
    /// Edits a date held as an eight-digit YYYYMMDD number, with the calendar drop-down of
    /// DateTimeEditor.
    /// </summary>
    public class MyDateTimeEditor : DateTimeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // If the value is null or cannot be parsed, the calendar opens on today's date.
            DateTime dt = DateTime.Now;
            if (value != null)
            {
                try
                {
                    // The number is split with integer arithmetic, for example 12345678 gives
                    // y=1234, r=5678, m=56 and day=78. A month or day out of range makes the
                    // DateTime constructor throw.
                    int d = int.Parse(value.ToString());
                    int y = d / 10000;
                    int r = d - (y * 10000);
                    int m = r / 100;
                    int day = r - (m * 100);
                    dt = new DateTime(y, m, day);
                }
                catch (Exception ex)
                {
                    // A parse or range error is shown to the user and dt keeps today's date, so
                    // editing still goes on.
                    MessageBox.Show(ex.Message, ex.Source);
                }
            }

            // The base editor returns the chosen DateTime, which is formatted back into eight
            // digits; for example 5 March 2024 gives "20240305", a string whatever type came in.
            dt = (DateTime)base.EditValue(context, provider, dt);
            return string.Format("{0:D4}{1:D2}{2:D2}", dt.Year, dt.Month, dt.Day);
        }
    }

    /// <summary>
    /// Edits a year and month held as a four-digit YYMM number, with years counted from 2000 and
    /// the day fixed to 1.
    /// </summary>
    public class ShortDateTimeEditor : DateTimeEditor
    {
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            DateTime dt = DateTime.Now;
            if (value != null)
            {
                try
                {
                    int d = int.Parse(value.ToString());
                    // For example 2503 gives y=25 and m=3, so the calendar opens on 1 March 2025;
                    // a month outside 1 to 12 makes the constructor throw.
                    int y = d / 100;
                    int m = d - (y * 100);
                    dt = new DateTime(2000 + y, m, 1);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, ex.Source);
                }
            }

            dt = (DateTime)base.EditValue(context, provider, dt);
            // Only the year offset from 2000 and the month are written, so the day picked in the
            // calendar is dropped; 2025 and March give "2503".
            return string.Format("{0:D2}{1:D2}", dt.Year - 2000, dt.Month);
        }
    }

    /// <summary>
    /// 物件在傳輸協定里面會以ASCII的方式傳輸
    /// 物件作為記憶體中的存放用
    /// </summary>
    [Serializable]
    public class BitMapDate : MyCustomTypeDescriptor, IBitMapWriter
    {
        /// <summary>
        /// The date is kept as separate parts and written only from a DateTime, so the DT getter
        /// always rebuilds a valid date.
        /// </summary>
        short yy;
        byte mm;
        byte dd;

        [Browsable(true)]
        [DisplayName("DateTime")]
        public DateTime DT
        {
            // Builds a new DateTime on every read, so changing the returned value never changes
            // this object.
            get { return new DateTime(yy, mm, dd); }
            set
            {
                yy = (short)value.Year;
                mm = (byte)value.Month;
                dd = (byte)value.Day;
            }
        }

        public BitMapDate(DateTime dt)
        {
            DT = dt;
        }

        public BitMapDate()
        {
            // The default date is 0001-01-01, which ConvertFrom also returns when its input is too
            // short or fails to parse.
            this.yy = (short)DateTime.MinValue.Year;
            this.mm = (byte)DateTime.MinValue.Month;
            this.dd = (byte)DateTime.MinValue.Day;
        }

        /// <summary>
        /// 延後時間
        /// </summary>
        /// <param name="y">多少年</param>
        /// <param name="m">多少月</param>
        /// <param name="d">多少日</param>
        /// <returns></returns>
        public BitMapDate Postpone(int y, int m, int d)
        {
            // Days are added first, then months, then years, each step clamping to the end of the
            // month; for example from 2024-01-31 with m=1 and y=1 the result is 2024-02-29 and
            // then 2025-02-28. The original object is not changed.
            BitMapDate newBitMapDate = new BitMapDate();
            newBitMapDate.DT = DT.AddDays(d);
            newBitMapDate.DT = newBitMapDate.DT.AddMonths(m);
            newBitMapDate.DT = newBitMapDate.DT.AddYears(y);
            return newBitMapDate;
        }

        public override string ToString()
        {
            //YYYYMMDD
            return string.Format("{0:D4}{1:D2}{2:D2}", DT.Year, DT.Month, DT.Day);
        }

        public DateTime ToDateTime()
        {
            return DT;
        }

        public static BitMapDate ConvertFrom(string data)
        {
            BitMapDate date = new BitMapDate();
            // Input shorter than eight characters gives the default date, and characters past the
            // eighth are ignored; data must not be null.
            if (data.Length < 8) return date;

            //YYYYMMDD
            string[] d = new string[3];
            // For example "20240315" splits into "2024", "03" and "15", giving 15 March 2024.
            d[0] = data.Substring(0, 4);
            d[1] = data.Substring(4, 2);
            d[2] = data.Substring(6, 2);
            try
            {
                date.DT = new DateTime(int.Parse(d[0]), int.Parse(d[1]), int.Parse(d[2]));
            }
            catch (Exception ex)
            {
                // On a parse or range error the message is shown and the default date is returned.
                MessageBox.Show(ex.Message);
            }
            return date;
        }

        public static BitMapDate ConvertFrom(DateTime dt)
        {
            return new BitMapDate { DT = dt };
        }

        public byte[] ToBytes()
        {
            //YYYYMMDD
            string sd = ToString();
            // ToString always gives exactly eight digits, because DateTime years run from 1 to
            // 9999 and D4 pads them, so each character is one ASCII digit byte.
            byte[] bd = new byte[8];
            for (int i = 0; i < bd.Length; i++) bd[i] = (byte)sd[i];
            return bd;
        }
        #region IBitMapWriter 成員

        public byte[] ToBinaryBytes()
        {
            return ToBytes();
        }
        
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] PropertiesOrder = { "DT"};
            return TypeDescriptor.GetProperties(GetType(), attributes).Sort(PropertiesOrder);
        }

        public void WriteToStream(StreamWriter sw)
        {
            // ConstSetting.DUMPLINE is used as the composite format string, with the YYYYMMDD text
            // as its only argument.
            sw.WriteLine(ConstSetting.DUMPLINE, ToString());
        }
        //以XML的方式輸出
        public void WriteToXML(XmlWriter writer)
        {
            // XML output and both stream methods throw NotSupportedException, so callers must use
            // ToBytes, ToBinaryBytes or WriteToStream.
            throw new NotSupportedException();
        }

        //序列化到檔案當中
        public void Serialize(Stream fs)
        {
            throw new NotSupportedException();
        }

        //反序列化到檔案當中
        public void Deserialize(Stream fs)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    /// <summary>
    /// Lets a property grid turn typed text into a BitMapDate through BitMapDate.ConvertFrom and
    /// show a BitMapDate as its YYYYMMDD text.
    /// </summary>
    public class BitMapDateConverter : ExpandableObjectConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                return BitMapDate.ConvertFrom((string)value);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is BitMapDate)
            {
                // Any BitMapDate becomes its string form, whatever destinationType asks for; other
                // values go to the base converter.
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class BitMapWriterAbstract : IBitMapWriter
    {
        #region IBitMapWriter 成員

        /// <summary>
        /// The stream, XML and serialize methods do nothing unless a subclass overrides them, so
        /// calling them has no effect by default.
        /// </summary>
        public virtual void WriteToStream(System.IO.StreamWriter sw)
        {
        }

        public virtual void WriteToXML(System.Xml.XmlWriter writer)
        {
        }

        //序列化到檔案當中
        public virtual void Serialize(Stream fs)
        {
        }

        //反序列化到檔案當中
        public virtual void Deserialize(Stream fs)
        {
        }

        public virtual byte[] ToBinaryBytes()
        {
            // Unlike the other members, the binary form has no default: it throws
            // NotSupportedException unless a subclass overrides it.
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
