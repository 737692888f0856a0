/*
 * Supplies the property-grid layer for sensor calibration settings: a calibration object holding
 * four gas blocks, drop-down string converters, a row-by-column integer table, and editors and
 * converters for arrays and available/unavailable flags. LarkCalibration reads its four gas blocks
 * in order from one stream and then adjusts which inherited properties are visible or read-only
 * for Modbus devices. Table4Gas keeps a fixed 700-entry backing array and a rows*columns working
 * array, and Table4GasEditor and MyArrayConvert edit and summarize that array through the Table
 * property. In the array converter and array editor, int.MaxValue or uint.MaxValue marks an empty
 * slot that is shown as a blank.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime;
using System.IO;
using System.ComponentModel;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace BitMap.Protocol
{
    /// <summary>
    /// Groups four gas calibration objects that are filled from one sensor-map stream; each GasN
    /// setter swaps in a new object and sets the inherited NeedRefresh flag.
    /// </summary>
    public class LarkCalibration : CommonSetting
    {
        /// <summary>
        /// Read parameters of BitMap.
        /// </summary>
        /// <param name="stream">If access is Read, refer to byte read from map.</param>
        /// <param name="access">Read or Write. Only Read is handled.</param>
        public void Serialize(Stream stream, FileAccess access)
        {
            // Write is accepted but ignored, so only Read changes anything. The four blocks are
            // consumed back to back from the current stream position, so this order must match the
            // byte layout of the map: Gas1 first, Gas4 last.
            if (FileAccess.Read == access)//Bitmap-->
            {
                Gas1.Serialize(stream, FileAccess.Read);
                Gas2.Serialize(stream, FileAccess.Read);
                Gas3.Serialize(stream, FileAccess.Read);
                Gas4.Serialize(stream, FileAccess.Read);

                // Re-applies the Modbus visibility rules after the read.
                DataBitMapChanged();
            }
        }
        /// <summary>
        /// Field initializers run before the constructor body, so these objects already exist when
        /// the constructor reads into them through the Gas properties.
        /// </summary>
        LarkGasCalibration gas1 = new LarkGasCalibration(false);
        LarkGasCalibration2 gas2 = new LarkGasCalibration2(false);
        LarkGasCalibration3 gas3 = new LarkGasCalibration3(false);
        LarkGasCalibration4 gas4 = new LarkGasCalibration4(false);

        public LarkCalibration(bool bReadFromFile)
        {
            // When the data will come from a file, the objects stay as freshly constructed and no
            // default map is read here.
            if (bReadFromFile)
                return;

            //Initial bitmap of arrays.
            MemoryStream ms = new MemoryStream();
            // Builds a default map of SensorMapSize - 1 bytes, all 0xFF, because the loop starts
            // at 1; e.g. a size of 10 yields 9 bytes.
            for (int i = 1; i < ConstSetting.SensorMapSize; i++)
                ms.WriteByte(255);
            // Rewinds the stream so Serialize reads from byte 0 rather than from the end just
            // written.
            ms.Seek(0, SeekOrigin.Begin);
            Serialize(ms, FileAccess.Read);
            // IsModbusDevice is still false at this point, so this call and the one inside
            // Serialize change nothing; the Modbus rules only take effect when DataBitMapChanged
            // runs after IsModbusDevice has been set.
            DataBitMapChanged();
        }

        /// <summary>
        /// Hidden from the grid; its only effect here is through DataBitMapChanged, which reads it.
        /// </summary>
        [Browsable(false)]
        public bool IsModbusDevice { get; set; }

        #region GasCollection
        [Category(" User Calibration Data"), DisplayName("Gas 1"), Description("Gas 1 information")]
        [Browsable(true), ReadOnly(true)]
        public LarkGasCalibration Gas1
        {
            get { return gas1; }
            set { gas1 = value; NeedRefresh = true; }
        }

        [Category(" User Calibration Data"), DisplayName("Gas 2"), Description("Gas 2 information")]
        [Browsable(true), ReadOnly(true)]
        public LarkGasCalibration2 Gas2
        {
            get { return gas2; }
            set { gas2 = value; NeedRefresh = true; }
        }
        [Category(" User Calibration Data"), DisplayName("Gas 3"), Description("Gas 3 information")]
        [Browsable(true), ReadOnly(true)]
        public LarkGasCalibration3 Gas3
        {
            get { return gas3; }
            set { gas3 = value; NeedRefresh = true; }
        }
        [Category(" User Calibration Data"), DisplayName("Gas 4"), Description("Gas 4 information")]
        [Browsable(true), ReadOnly(true)]
        public LarkGasCalibration4 Gas4
        {
            get { return gas4; }
            set { gas4 = value; NeedRefresh = true; }
        }

        #endregion

        #region Common methods
        /// <summary>
        /// For Modbus devices, hides the sensor entries and map version and makes the listed
        /// descriptive fields read-only. Properties are named as strings, so these names must be
        /// kept in step with the property names. When IsModbusDevice is false nothing is changed,
        /// so hiding or locking applied earlier is not undone.
        /// </summary>
        public void DataBitMapChanged()
        {
            if (IsModbusDevice)
            {
                SetPropertyVisibility(this, "Sensor1", false);
                SetPropertyVisibility(this, "Sensor2", false);
                SetPropertyVisibility(this, "Sensor3", false);
                SetPropertyVisibility(this, "Sensor4", false);
                SetPropertyVisibility(this, "MapVersion", false);
                SetPropertyReadOnly(this, "SensorType", true);
                SetPropertyReadOnly(this, "ProduceDate", true);
                SetPropertyReadOnly(this, "WarrantyDate", true);
                SetPropertyReadOnly(this, "ManufactoryCalibrationDate", true);
                SetPropertyReadOnly(this, "UserCalibrationDate", true);
                SetPropertyReadOnly(this, "FrequencyIR", true);
                SetPropertyReadOnly(this, "SensorMap", true);
            }
        }
        //Customized the properties order.
        public override System.ComponentModel.PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
        {
            // Fixes the grid order: PropertyDescriptorCollection.Sort places properties whose
            // names appear here first, in this sequence, and the rest after them.
            string[] strProperties = { "MapVersion", "SensorType", "SensorSN", "ProduceDate", "WarrantyDate",
                                         "ManufactoryCalibrationDate", "UserCalibrationDate", "FrequencyIR", "SensorMap",
                                         "Sensor1","Sensor2","Sensor3","Sensor4",
                                          "Gas1","SimpleGas1","Gas2","SimpleGas2","Gas3","SimpleGas3","Gas4","SimpleGas4"};
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this.GetType(), attributes);
            return pdc.Sort(strProperties);
        }
        #endregion
    }

    public class SensorNameConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Copying into a SortedList keyed by the byte code makes the names appear in ascending
            // code order instead of dictionary order.
            SortedList tempList = new SortedList();
            foreach (KeyValuePair<byte, string> pair in TypeHelper.SensorTypeDict)
            {
                tempList.Add(pair.Key, pair.Value);
            }
            return new TypeConverter.StandardValuesCollection(tempList.Values);
        }

        /// <summary>
        /// Returning true makes the list closed, so the grid accepts only one of these names rather
        /// than free text.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
    /// <summary>
    /// Offers the same closed list as SensorNameConverter: sensor type names in ascending byte-code
    /// order.
    /// </summary>
    public class SensorIDConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            SortedList tempList = new SortedList();
            foreach (KeyValuePair<byte, string> pair in TypeHelper.SensorTypeDict)
            {
                tempList.Add(pair.Key, pair.Value);
            }
            return new TypeConverter.StandardValuesCollection(tempList.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
    public class SensorSubIDConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            SortedList tempList = new SortedList();
            foreach (KeyValuePair<Int32, string[]> pair in TypeHelper.SensorSubIdDict)
            {
                // Only the first string of each entry is offered, and entries are ordered by their
                // integer key.
                tempList.Add(pair.Key, pair.Value[0]);
            }
            return new TypeConverter.StandardValuesCollection(tempList.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
    public class UnitCodeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Values are passed straight through in the dictionary's own enumeration order, with
            // no sorting.
            return new TypeConverter.StandardValuesCollection(TypeHelper.ReadingUnitDict.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    /// <summary>
    /// Restricts the value to the strings 0 to 3 and maps between those strings and byte values;
    /// the static ConvertTo overloads are separate helpers, not TypeConverter overrides.
    /// </summary>
    public class DivideFactorConverter : StringConverter
    {
        public static string ConvertTo(Byte byDF)
        {
            try
            {
                SortedList tempList = new SortedList();
                tempList.Add("0", "0");
                tempList.Add("1", "1");
                tempList.Add("2", "2");
                tempList.Add("3", "3");
                // IndexOfKey returns -1 for any byte outside 0-3, which makes GetByIndex throw and
                // the catch return an empty string; e.g. 2 gives '2' while 7 gives ''.
                int index = tempList.IndexOfKey(byDF.ToString());
                return tempList.GetByIndex(index).ToString();
            }
            catch
            {
                return "";
            }
        }
        public static Byte ConvertTo(string strDF)
        {
            try
            {
                SortedList tempList = new SortedList();
                tempList.Add("0", "0");
                tempList.Add("1", "1");
                tempList.Add("2", "2");
                tempList.Add("3", "3");
                // An unknown or null string gives index -1, GetKey throws, and the catch returns
                // 0xFF as the not-found result; e.g. '3' gives 3 and '4' gives 0xFF.
                int index = tempList.IndexOfValue(strDF);
                return Byte.Parse(tempList.GetKey(index).ToString());
            }
            catch
            {
                return 0xff;
            }
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            SortedList tempList = new SortedList();
            tempList.Add("0", "0");
            tempList.Add("1", "1");
            tempList.Add("2", "2");
            tempList.Add("3", "3");
            return new TypeConverter.StandardValuesCollection(tempList.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    /// <summary>
    /// Same 0-3 mapping as DivideFactorConverter, with '' and 0xFF as the not-found results.
    /// </summary>
    public class DecimalPointConverter : StringConverter
    {
        public static string ConvertTo(Byte byDP)
        {
            try
            {
                SortedList tempList = new SortedList();
                tempList.Add("0", "0");
                tempList.Add("1", "1");
                tempList.Add("2", "2");
                tempList.Add("3", "3");
                int index = tempList.IndexOfKey(byDP.ToString());
                return tempList.GetByIndex(index).ToString();
            }
            catch
            {
                return "";
            }
        }
        public static Byte ConvertTo(string strDP)
        {
            try
            {
                SortedList tempList = new SortedList();
                tempList.Add("0", "0");
                tempList.Add("1", "1");
                tempList.Add("2", "2");
                tempList.Add("3", "3");
                int index = tempList.IndexOfValue(strDP);
                return Byte.Parse(tempList.GetKey(index).ToString());
            }
            catch
            {
                return 0xff;
            }
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            SortedList tempList = new SortedList();
            tempList.Add("0", "0");
            tempList.Add("1", "1");
            tempList.Add("2", "2");
            tempList.Add("3", "3");
            return new TypeConverter.StandardValuesCollection(tempList.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    /// <summary>
    /// Holds a table whose shape is set through TableRow and TableColumn, with rows*columns limited
    /// by ItemNums (175 by default). iTableData is the lasting store; iTempData is a working array
    /// of exactly rows*columns entries and is null while the shape is cleared. 0xFFFF in wRow or
    /// wColumn means the count is not set.
    /// </summary>
    [TypeConverter(typeof(Table4GasConverter))]
    public class Table4Gas : MyCustomTypeDescriptor
    {
        /// <summary>
        /// Fixed capacity of 700 entries; only the first rows*columns are read or written, so that
        /// product must stay at or below 700 even if ItemNums is raised above it.
        /// </summary>
        public int[] iTableData = new int[700];
        public UInt16 wColumn;
        public UInt16 wRow;
        private int[] iTempData = null;
        private bool bNeedRefresh = false;
        ushort wItemNums = 175;
        /// <summary>
        /// The table starts editable; wRow and wColumn start at 0, not at the 0xFFFF unset marker,
        /// and iTempData starts null.
        /// </summary>
        public Table4Gas()
        {
            this.IsReadOnly = false;
            this.IsSigned = false;
            IsEditable = true;
        }

        /// <summary>
        /// Right-aligns both counts to two characters; e.g. 12 rows and 3 columns give '12 Rows *
        /// 3 Columns'. Counts of 0xFFFF print as 65535.
        /// </summary>
        public string Display()
        {
            //in UI:e.g 
            // *Table    12 Rows * 12 Columns
            //
            string strrow, strcol;
            strcol = this.wColumn.ToString();
            strrow = this.wRow.ToString();
            while (strcol.Length < 2)
                strcol = " " + strcol;
            while (strrow.Length < 2)
                strrow = " " + strrow;
            return strrow + " Rows * " + strcol+" Columns";
        }

        //Notify redisplay data.
        public void TypeChanged()
        {
            // The count fields follow IsReadOnly, and Table becomes read-only whenever no working
            // array exists, so a table without a shape cannot be edited.
            CommonSetting.SetPropertyReadOnly(this, "TableColumn", IsReadOnly);
            CommonSetting.SetPropertyReadOnly(this, "TableRow", IsReadOnly);
            CommonSetting.SetPropertyReadOnly(this, "Table", iTempData == null);
        }

        #region Properties

        [Description("Table Name")]
        [DisplayName("Table Name")]
        [Browsable(false), ReadOnly(true)]
        public string TableName { get; set; }
        
        [Description("Begin Cell")]
        [DisplayName("Begin Cell")]
        [Browsable(false), ReadOnly(true)]
        public string BeginCell { get; set; }

        [Description("Number of columns,depend on table type.")]
        [DisplayName("Table Column")]
        [Browsable(false), ReadOnly(true)]
        public string TableColumn
        {
            get
            {
                if (this.wColumn == 0xffff)
                    return "";
                else
                    return this.wColumn.ToString();
            }
            set
            {
                // An empty string clears both dimensions to 0xFFFF and drops the working array.
                if (value == "")
                {
                    wColumn = 0xffff;
                    wRow = 0xffff;
                    iTempData = null;
                }
                else
                {
                    // UInt16.Parse throws on non-numeric or out-of-range text, leaving the setter
                    // before anything changes. A column count of 0 or above ItemNums becomes 1.
                    this.wColumn = UInt16.Parse(value);
                    if (this.wColumn == 0 || this.wColumn > wItemNums)
                        this.wColumn = 1;
                    // If the current rows no longer fit, rows are cut to ItemNums / columns. E.g.
                    // with ItemNums 175, 20 rows and 12 new columns, 240 exceeds 175, so rows
                    // become 14 (168 cells). An unset row count of 0xFFFF always exceeds the
                    // limit, so it is replaced the same way.
                    if (this.wRow * this.wColumn > wItemNums)
                        this.wRow = (ushort)(wItemNums / this.wColumn);
                    // A new zeroed working array replaces the old one, so a shape change discards
                    // the working values but leaves iTableData intact; a row count of 0 gives an
                    // empty array.
                    if (this.wColumn == 0xffff || this.wRow == 0xffff || this.wColumn * this.wRow > wItemNums)
                        iTempData = null;
                    else
                        iTempData = new int[this.wColumn * this.wRow];
                }

                // Set on every assignment, even an unchanged one, so the next read of NeedRefresh
                // re-runs TypeChanged.
                bNeedRefresh = true;
            }
        }

        [Description("Number of rows,depend on table type.")]
        [DisplayName("Table Row")]
        [Browsable(false), ReadOnly(true)]
        public string TableRow
        {
            get
            {
                if (this.wRow == 0xffff)
                    return "";
                else
                    return this.wRow.ToString();
            }
            set
            {
                // Mirrors TableColumn: clearing either dimension clears both.
                if (value == "")
                {
                    wRow = 0xffff;
                    wColumn = 0xffff;
                    iTempData = null;
                }
                else
                {
                    // Same clamping with the roles swapped; e.g. with ItemNums 175, 20 rows and 12
                    // columns, columns are cut to 175 / 20 = 8.
                    this.wRow = UInt16.Parse(value);
                    if (this.wRow == 0 || this.wRow > wItemNums)
                        this.wRow = 1;
                    if (this.wRow * this.wColumn > wItemNums)
                        this.wColumn = (ushort)(wItemNums / this.wRow);
                    if (this.wColumn == 0xffff || this.wRow == 0xffff || this.wColumn * this.wRow > wItemNums)
                        iTempData = null;
                    else
                        iTempData = new int[this.wColumn * this.wRow];
                }

                bNeedRefresh = true;
            }
        }
        /// <summary>
        /// UI setter and getter.
        /// int[] ,row*column,not all item used.
        /// </summary>
        [TypeConverter(typeof(MyArrayConvert))]
        [Editor(typeof(Table4GasEditor), typeof(UITypeEditor))]
        [Description("Data Details\nCan improt from Excel or export to Excel.")]
        [DisplayName("Data")]
        [Browsable(true), ReadOnly(false)]
        public int[] Table
        {
            get
            {
                // Each read refreshes the working array from the first rows*columns entries of
                // iTableData and returns that same array, not a copy, so a caller's changes to it
                // last only until the next read overwrites them.
                if (iTempData != null)
                {
                    for (int i = 0; i < (this.wRow * this.wColumn); i++)
                    {
                        iTempData[i] = iTableData[i];
                    }
                }
                return iTempData;
            }
            set
            {
                // The given array becomes the working array and its first rows*columns values are
                // copied into iTableData; it must hold at least that many entries, and must not be
                // null when the shape is non-empty, or the copy throws.
                iTempData = value;
                for (int i = 0; i < (this.wRow * this.wColumn); i++)
                {
                    iTableData[i] = iTempData[i];
                }
                bNeedRefresh = true;
            }
        }
        [Browsable(false), ReadOnly(true)]
        public ushort ItemNums
        {
            get { return wItemNums; }
            set
            {
                // Changing the limit does not re-clamp the existing rows or columns. It only
                // replaces the working array with a zeroed one when the current shape still fits,
                // and otherwise keeps the old working array.
                wItemNums = value;
                if (this.wColumn != 0xffff && this.wRow != 0xffff && this.wColumn * this.wRow <= wItemNums)
                    iTempData = new int[this.wColumn * this.wRow];
            }
        }
        /// <summary>
        /// If users chaned, should refresh the DatagridView.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public bool NeedRefresh
        {
            get
            {
                // Reading has a side effect: while the flag is set, each read re-applies the
                // read-only rules in TypeChanged. Reading does not clear the flag; only the setter
                // does.
                if (bNeedRefresh)
                {
                    TypeChanged();
                }
                return bNeedRefresh;
            }
            set { bNeedRefresh = value; }
        }
        
        [Browsable(false), ReadOnly(true)]
        public bool IsReadOnly { get; set; }
        [Browsable(false), ReadOnly(true)]
        public bool IsSigned { get; set; }
        
        [Browsable(false), ReadOnly(true)]
        [Description("Indicate Data Table can be edit or not.")]

        public bool IsEditable { get; set; }
        #endregion

        //Customized the properties order.
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Puts the two shape fields above the data they size.
            string[] strProperties = { "TableColumn", "TableRow", "Table" };
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(GetType(), attributes);
            return pdc.Sort(strProperties);
        }
    }

    /// <summary>
    /// Lets the grid expand a Table4Gas into its own properties while showing the Display summary,
    /// such as '12 Rows *  3 Columns', on the collapsed line.
    /// </summary>
    public class Table4GasConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(Table4Gas))
                return true;
            return base.CanConvertTo(context, destinationType);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Table4Gas)
            {
                Table4Gas t = (Table4Gas)value;
                return t.Display();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    public class Table4GasEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Opens FormDataTable on the object that owns the property, which must be a Table4Gas or
        /// the cast throws and is reported in a message box. The dialog is read-only when
        /// IsEditable is false.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            try
            {
                using (FormDataTable dlg = new FormDataTable())
                {
                    Table4Gas config = (Table4Gas)context.Instance;
                    dlg.IsReadOnly = !config.IsEditable;
                    dlg.Data4PID = config;
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // Reading Table refreshes it from iTableData, and a separate copy is
                        // returned so the value handed back is not the working array itself.
                        config = dlg.Data4PID;
                        int[] datas = new int[config.Table.Length];
                        config.Table.CopyTo(datas, 0);
                        return datas;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user; both an error and a cancelled dialog end by
                // returning the original value.
                MessageBox.Show(ex.Message);
            }
            return value;
        }
    }

    /// <summary>
    /// Summarizes an array on one line: at most the first six elements, comma-separated, with
    /// int.MaxValue and UInt32.MaxValue shown as blanks.
    /// </summary>
    public class MyArrayConvert : System.ComponentModel.ArrayConverter
    {
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
        {
            string val;
            try
            {
                Array array = (Array)value;
                val = "";
                int len = array.Length;
                if (len > 6)
                    len = 6;
                for (int i = 0; i < len; i++)
                {
                    object a = array.GetValue(i);
                    if (a is UInt32)
                    {
                        if (((UInt32)a) == UInt32.MaxValue)
                        {
                            // A blank slot still emits its separator so positions stay visible;
                            // e.g. {1, int.MaxValue, 3} becomes '1,,3'.
                            if (i < array.Length - 1)
                                val+=(",");
                            continue;
                        }
                        val += (a.ToString());
                        if (i < array.Length - 1)
                            val += (",");
                    }
                    else if(a is int)
                    {
                        if (((int)a) == int.MaxValue)
                        {
                            if (i < array.Length - 1)
                                val+=(",");
                            continue;
                        }
                        val += (a.ToString());
                        if (i < array.Length - 1)
                            val += (",");

                    }
                    else{
                        // Elements of any other type are appended with no separator.
                        val+= (a.ToString());
                    }
                }
                // Removes trailing commas, covering both the comma after the sixth element of a
                // longer array and trailing blanks; e.g. the values 1 to 8 give '1,2,3,4,5,6...'
                // and {1, 2, int.MaxValue} gives '1,2'.
                while (val.EndsWith(","))
                    val = val.Remove(val.Length - 1);
                if (array.Length > 6)
                    val+=("...");
            }
            catch
            {
                // A null or non-array value lands here and shows as an empty string; destType is
                // never checked, so the result is a string in every case.
                val = "";
            }
            return val;
        }
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            // False keeps the grid from expanding the array into one row per element.
            return false;
        }
    }
    public class BitEditor : UITypeEditor
    {
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            // Draw a checkbox, checked when the value is available.
            object val = e.Value;

            ButtonState state = ButtonState.Normal;
            // Only EnumAvailable.Available draws a checked box; any other value, including null or
            // another type, draws an unchecked one.
            if (val is EnumAvailable && ((EnumAvailable)val) == EnumAvailable.Available)
            {
                state = ButtonState.Checked;
            }
            ControlPaint.DrawCheckBox(e.Graphics, e.Bounds, state);
        }

    }
    /// <summary>
    /// Shows EnumAvailable as a tick or a cross. Any value other than Available becomes the cross
    /// whatever the destination type, and only the exact tick string converts back to Available;
    /// every other input, typed text included, gives Unavailable.
    /// </summary>
    public class MyBitConverter : EnumConverter
    {
        const string YES = "√";
        const string NO = "×";
        public MyBitConverter()
            : base(typeof(EnumAvailable))
        {
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (value is EnumAvailable && ((EnumAvailable)value) == EnumAvailable.Available)
                return YES;
            else
                return NO;
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string && ((string)value) == YES)
                return EnumAvailable.Available;
            else
                return EnumAvailable.Unavailable;
        }
    }

    /// <summary>
    /// Edits a uint array in a drop-down property grid with one string row per element, named by
    /// its index.
    /// </summary>
    public class ArrayEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            // Without the editor service no drop-down can be shown, so the value is returned
            // unchanged; values that are not uint[] are likewise returned as they are.
            if (editorService == null)
                return value;

            Control arrayDialog = new Control();
            if (!(value is uint[])) return value;
            uint[] arr = (uint[])value;
            string[] strArr = new string[arr.Length];
            PropertyGridEx.CustomPropertyCollection Properties = new PropertyGridEx.CustomPropertyCollection();

            for (int i = 0; i < arr.Length; i++)
            {
                string name = i.ToString();
                // uint.MaxValue is the empty-slot marker and is shown as a blank cell.
                if (arr[i] != uint.MaxValue)
                    strArr[i] = (arr[i]).ToString();
                else
                    strArr[i] = "";
                PropertyGridEx.CustomProperty proper = new PropertyGridEx.CustomProperty(name, new string[] { name },
                    typeof(System.String), strArr[i], strArr[i], false, true, null, null, null, null);
                Properties.Add(proper);
            }

            PropertyGrid pg = new PropertyGrid();
            pg.ToolbarVisible = false;
            pg.HelpVisible = false;
            pg.PropertySort = PropertySort.NoSort;
            pg.Dock = DockStyle.Fill;
            pg.SelectedObject = Properties;
            pg.ExpandAllGridItems();

            int LastYPos,LastXPos;
            LastXPos = 4;
            LastYPos = 4;
            pg.Location = new System.Drawing.Point(LastXPos, LastYPos);
            // Height is 20 pixels per element, and the host control adds 4-pixel margins; e.g. 5
            // elements give a 100-pixel grid inside a 108-pixel control.
            pg.Size = new System.Drawing.Size(200, arr.Length * 20);
            arrayDialog.Controls.Add(pg);
            LastYPos += arr.Length * 20 ;
            if(arrayDialog.Controls.Count==0)
                return value;
            arrayDialog.Size = new System.Drawing.Size(20, LastYPos + 4);
            arrayDialog.BackColor = System.Drawing.Color.LightGray;
            // DropDownControl does not return until the drop-down closes, so the edited values can
            // be read back right after it.
            editorService.DropDownControl(arrayDialog);

            Properties = (PropertyGridEx.CustomPropertyCollection)pg.SelectedObject;
            for (int i = 0; i < Properties.Count; i++)
            {
                strArr[i] = (string)Properties[i].Value;
            }
            arrayDialog.Dispose();
            // Blank cells become uint.MaxValue, and text that does not parse leaves that element
            // unchanged. The array passed in is modified and returned as the same instance.
            for (int i = 0; i < strArr.Length; i++)
            {
                if(strArr[i]=="")
                    arr[i]=uint.MaxValue;
                else
                    try
                    {
                        arr[i] = uint.Parse(strArr[i]);
                    }
                    catch
                    { 
                    }
            }
            return arr;
        }
    }
}
