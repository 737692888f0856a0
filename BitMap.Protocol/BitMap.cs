/*
 * Presents single configuration bytes in a property grid as groups of on/off flags. Each flag is
 * active-low: a cleared bit reads as Available and a set bit as Unavailable. Each bitmap class
 * decodes its byte into EnumAvailable fields through its Bitmap setter. Each BitNN setter writes
 * one flag back into the shared bBitmap byte, sets NeedRefresh from whether the value changed, and
 * rebuilds the Display summary. DataBitmapConverter shows that summary as the row text.
 * BitmapEditor opens a drop-down of check boxes, writes the choices back through the setters and
 * returns a new instance built from the resulting byte.
 */
using System;
using System.Collections.Generic;
using PropertyGridEx;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace BitMap.Protocol
{
    /// <summary>
    /// Holds the raw byte and the state that the bitmap subclasses share; each subclass keeps
    /// bBitmap and its own decoded flag fields in step.
    /// </summary>
    public class DataBitmap : MyCustomTypeDescriptor
    {
        /// <summary>
        /// Each flag setter sets this to true when the assigned value differs from the stored one
        /// and to false otherwise, so it reflects only the most recent flag write.
        /// </summary>
        private bool bNeedRefresh = false;
        private string strDisplay;


        [Browsable(false)]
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

        /// <summary>
        /// Comma-separated names of the flags that are currently Available, rebuilt by the subclass
        /// after every change; it is empty when no flag is available.
        /// </summary>
        [Browsable(false)]
        public string Display
        {
            get
            {
                return this.strDisplay;
            }
            set
            {
                this.strDisplay = value;
            }
        }

        /// <summary>
        /// Raw byte shared by the subclass flag setters, which only ever touch their own bit. It
        /// starts at 255, every bit set, which decodes as all flags Unavailable. The subclass
        /// constructors replace it through Bitmap, and BitmapEditor reads it directly after editing
        /// to build the returned instance.
        /// </summary>
        public byte bBitmap = 255;
    }

    /// <summary>
    /// Supplies the collapsed row text for a bitmap, while the base converter still lets the row
    /// expand into its flags.
    /// </summary>
    public class DataBitmapConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
    object value, Type destinationType)
        {
            // Only a DataBitmap converted to a string takes this branch and yields its Display
            // summary; any other pair goes to the expandable-object default.
            if (destinationType == typeof(String) && value is DataBitmap)
            {
                return ((DataBitmap)value).Display;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Drop-down editor attached to each bitmap class. It edits the flags on the passed object in
    /// place, then returns a new object built from the final byte.
    /// </summary>
    public class BitmapEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Returns value unchanged when no editor service is available or when the object has no
        /// EnumAvailable properties to show.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            if (edSvc == null)
            {
                return value;
            }

            Control Item = new Control();
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(value);

            // Check boxes stack down from a 4-pixel margin, each row 20 pixels tall.
            int xPoint = 4, yPoint = 4;

            foreach (PropertyDescriptor pd in properties)
            {
                // Only properties typed EnumAvailable become check boxes; Bitmap, Display and
                // NeedRefresh fail this type test and are skipped.
                if (pd.PropertyType == typeof(EnumAvailable))
                {
                    CheckBox ctrl = new CheckBox();
                    ctrl.Text = pd.DisplayName;
                    // The box's Name carries the property name so the write-back loop below can
                    // find the same property again by reflection.
                    ctrl.Name = pd.Name;
                    object obj = pd.GetValue(value);

                    // A property value that is not an EnumAvailable leaves its box unchecked.
                    if (obj is EnumAvailable)
                    {
                        EnumAvailable enTemp = (EnumAvailable)obj;
                        ctrl.Checked = (enTemp == EnumAvailable.Available) ? true : false;
                    }
                    ctrl.Location = new Point(xPoint, yPoint);
                    ctrl.Size = new Size(400, 20);
                    Item.Controls.Add(ctrl);
                    yPoint += 20;
                }
            }

            // Nothing to edit means no drop-down is shown at all.
            if (Item.Controls.Count == 0 )
            {
                return value;
            }

            // Height is the last stacked position plus a bottom margin. With two flags, yPoint
            // goes 4, 24, 44, and the control ends up 48 pixels tall.
            Item.Size = new Size(20, yPoint += 4);
            Item.BackColor = Color.LightGray;

            // Returns when the drop-down closes, so the check states read below are the user's
            // final choices.
            edSvc.DropDownControl(Item);

            for (int i = 0; i < Item.Controls.Count; i++)
            {
                // Checked maps to Available, which every flag setter stores as a cleared bit. Each
                // control is cast to CheckBox because the loop above adds nothing else.
                EnumAvailable bTemp = ((CheckBox)Item.Controls[i]).Checked ? EnumAvailable.Available : EnumAvailable.Unavailable;
                // Writes through the Bit setter, which updates bBitmap and Display. Not through the
                // descriptor: Mono's skips writes to the rows marked ReadOnly.
                value.GetType().GetProperty(Item.Controls[i].Name).SetValue(value, bTemp, null);
            }
            // Disposed only after every check state has been read and written back.
            Item.Dispose();

            // Every bitmap comes back as a new instance of its own type built from the edited
            // byte, since a grid commits an editor's result only when it is another object, and
            // only then runs the owner's setter.
            return Activator.CreateInstance(value.GetType(), ((DataBitmap)value).bBitmap);
        }
    }

    #region Item encryption enable/disable
    /// <summary>
    /// Two flags over bits 0 and 1; bits 2 to 7 are kept as given. For a byte of 0xFD, bit 0 is set
    /// and bit 1 is clear, so Encryption is Unavailable, Use Encryption Key is Available, and
    /// Display reads "Use Encryption Key".
    /// </summary>
    [TypeConverter(typeof(DataBitmapConverter))]
    [Editor(typeof(BitmapEditor), typeof(UITypeEditor))]
    public class EncryptionBitmap : DataBitmap
    {
        private EnumAvailable enEncryption;
        /// <summary>
        /// This initializer is overwritten when the constructor assigns Bitmap.
        /// </summary>
        private EnumAvailable enKey = EnumAvailable.Unavailable;

        /// <summary>
        /// Decodes newMap through the Bitmap setter, which already builds Display; the second
        /// assignment produces the same text again.
        /// </summary>
        public EncryptionBitmap(byte newMap)
        {
            this.Bitmap = newMap;
            this.Display = this.GetDisplay();
        }

        /// <summary>
        /// Appends each available flag's name with a trailing comma, then drops the last comma.
        /// Both flags available gives "Encryption,Use Encryption Key"; neither gives an empty
        /// string.
        /// </summary>
        private string GetDisplay()
        {
            string strDisplay = "";
            if (this.Bit00 == EnumAvailable.Available)
            {
                strDisplay += "Encryption,";
            }

            if (this.Bit01 == EnumAvailable.Available)
            {
                strDisplay += "Use Encryption Key,";
            }

            if (strDisplay.Length > 0)
            {
                strDisplay = strDisplay.Remove(strDisplay.Length - 1);
            }

            return strDisplay;
        }

        [Description("Encryption available\nBit0")]
        [DisplayName("Encryption")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit00
        {
            get
            {
                return enEncryption;
            }
            set
            {
                // Compares before storing, so NeedRefresh is true only when this write actually
                // changes the flag.
                this.NeedRefresh = (enEncryption == value) ? false : true;
                enEncryption = value;

                // Available clears bit 0 and Unavailable sets it, leaving the other bits alone;
                // 0xFD with Available becomes 0xFC.
                if (enEncryption == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x01);
                }
                else
                {
                    bBitmap |= 0x01;
                }

                // Rebuilt after the field is stored so the summary includes this change.
                this.Display = this.GetDisplay();
            }
        }

        [Description("Use Serial Number or Encryption Key to encrypt or decrypt data ")]
        [DisplayName("Use Encryption Key")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit01
        {
            get
            {
                return enKey;
            }
            set
            {
                this.NeedRefresh = (enKey == value) ? false : true;
                enKey = value;

                if (enKey == EnumAvailable.Available)
                {
                    // Clears only bit 1; for example, 0xFF with Available becomes 0xFD.
                    bBitmap &= unchecked((byte)~0x02);
                }
                else
                {
                    bBitmap |= 0x02;
                }

                this.Display = this.GetDisplay();
            }
        }

        /// <summary>
        /// Hidden from the grid. Setting it replaces the whole byte and re-derives both flag fields
        /// and Display at once, without changing NeedRefresh.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public byte Bitmap
        {
            get
            {
                return bBitmap;
            }
            set
            {
                bBitmap = value;
                // A zero bit decodes to Available, matching the setters, which clear the bit for
                // Available.
                enEncryption = ((bBitmap & 0x01) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enKey = ((bBitmap & 0x02) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                this.Display = this.GetDisplay();
            }
        }

        /// <summary>
        /// Returns the type's properties matching attributes, with Bit00 and then Bit01 placed
        /// first.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] arr = new string[] { "Bit00", "Bit01" };

            return TypeDescriptor.GetProperties(this.GetType(), attributes).
                Sort(arr);
        }
    }

    #endregion

    #region Item gas compensation enable/disable
    /// <summary>
    /// A single flag over bit 0; bits 1 to 7 pass through the byte untouched by any setter.
    /// </summary>
    [TypeConverter(typeof(DataBitmapConverter))]
    [Editor(typeof(BitmapEditor), typeof(UITypeEditor))]
    public class CompensationBitmap : DataBitmap
    {
        private EnumAvailable enCompensation;

        /// <summary>
        /// For 0xFE, bit 0 is clear, so Compensation is Available and Display reads "Compensation";
        /// for 0xFF, Display is empty.
        /// </summary>
        public CompensationBitmap(byte newMap)
        {
            this.Bitmap = newMap;
            this.Display = this.GetDisplay();
        }

        /// <summary>
        /// Yields "Compensation" when the flag is Available and an empty string otherwise; the
        /// comma trimming follows the same pattern as the other bitmap classes.
        /// </summary>
        private string GetDisplay()
        {
            string strDisplay = "";
            if (this.Bit00 == EnumAvailable.Available)
            {
                strDisplay += "Compensation,";
            }

            if (strDisplay.Length > 0)
            {
                strDisplay = strDisplay.Remove(strDisplay.Length - 1);
            }

            return strDisplay;
        }

        [Description("Gas X$ compensation available\nBit0")]
        [DisplayName("Compensation")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit00
        {
            get
            {
                return enCompensation;
            }
            set
            {
                this.NeedRefresh = (enCompensation == value) ? false : true;
                enCompensation = value;

                // Clears bit 0 for Available and sets it otherwise; 0xFF with Available becomes
                // 0xFE.
                if (enCompensation == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x01);
                }
                else
                {
                    bBitmap |= 0x01;
                }

                this.Display = this.GetDisplay();
            }
        }

        /// <summary>
        /// Hidden raw-byte access; setting it decodes bit 0 and rebuilds Display without changing
        /// NeedRefresh.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public byte Bitmap
        {
            get
            {
                return bBitmap;
            }
            set
            {
                bBitmap = value;
                enCompensation = ((bBitmap & 0x01) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                this.Display = this.GetDisplay();
            }
        }

        /// <summary>
        /// Orders the collection with Bit00 first.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] arr = new string[] { "Bit00" };

            return TypeDescriptor.GetProperties(this.GetType(), attributes).
                Sort(arr);
        }
    }
  

    #endregion

    #region Item gas channels available/not available
    /// <summary>
    /// Four gas-channel flags over bits 0 to 3. The flag properties are marked ReadOnly for the
    /// grid, yet BitmapEditor selects them by type and writes them through reflection, so the
    /// drop-down can still change them.
    /// </summary>
    [TypeConverter(typeof(DataBitmapConverter))]
    [Editor(typeof(BitmapEditor), typeof(UITypeEditor))]
    public class LarkMainBitmap : DataBitmap
    {
        private EnumAvailable enGas1;
        private EnumAvailable enGas2 = EnumAvailable.Unavailable;
        private EnumAvailable enGas3 = EnumAvailable.Unavailable;
        private EnumAvailable enGas4 = EnumAvailable.Unavailable;

        /// <summary>
        /// For newMap 0xF5 (binary 11110101), bits 1 and 3 are clear, so GAS 2 and GAS 4 are
        /// Available and Display reads "GAS 2,GAS 4".
        /// </summary>
        public LarkMainBitmap(byte newMap)
        {
            this.Bitmap = newMap;
            this.Display = this.GetDisplay();
        }

        /// <summary>
        /// Names follow bit order, GAS 1 through GAS 4, joined with commas and with no trailing
        /// comma.
        /// </summary>
        private string GetDisplay()
        {
            string strDisplay = "";

            if (this.Bit00 == EnumAvailable.Available)
            {
                strDisplay += "GAS 1,";
            }

            if (this.Bit01 == EnumAvailable.Available)
            {
                strDisplay += "GAS 2,";
            }

            if (this.Bit02 == EnumAvailable.Available)
            {
                strDisplay += "GAS 3,";
            }


            if (this.Bit03 == EnumAvailable.Available)
            {
                strDisplay += "GAS 4,";
            }

            if (strDisplay.Length > 0)
            {
                strDisplay = strDisplay.Remove(strDisplay.Length - 1);
            }

            return strDisplay;
        }

        #region Item
        [Description("GAS 1 available or not available\nBit0")]
        [DisplayName("GAS 1")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit00
        {
            get
            {
                return enGas1;
            }
            set
            {
                this.NeedRefresh = (enGas1 == value) ? false : true;
                enGas1 = value;
                // Bit 0, mask 0x01: Available clears it and Unavailable sets it.
                if (enGas1 == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x01);
                }
                else
                {
                    bBitmap |= 0x01;
                }
                this.Display = this.GetDisplay();
            }
        }
        #endregion

        #region Item
        [Description("GAS 2 available or not available\nBit1")]
        [DisplayName("GAS 2")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit01
        {
            get
            {
                return enGas2;
            }
            set
            {
                this.NeedRefresh = (enGas2 == value) ? false : true;
                enGas2 = value;
                // Bit 1, mask 0x02; 0xFF with Available becomes 0xFD.
                if (enGas2 == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x02);
                }
                else
                {
                    bBitmap |= 0x02;
                }
                this.Display = this.GetDisplay();
            }
        }

        #endregion

        #region Item
        [Description("GAS 3 available or not available\nBit2")]
        [DisplayName("GAS 3")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit02
        {
            get
            {
                return enGas3;
            }
            set
            {
                this.NeedRefresh = (enGas3 == value) ? false : true;
                enGas3 = value;
                // Bit 2, mask 0x04; 0xFF with Available becomes 0xFB.
                if (enGas3 == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x04);
                }
                else
                {
                    bBitmap |= 0x04;
                }
                this.Display = this.GetDisplay();
            }
        }
        #endregion

        #region Item
        [Description("GAS 4 available or not available\nBit3")]
        [DisplayName("GAS 4")]
        [Browsable(true)]
        [ReadOnly(true)]
        public EnumAvailable Bit03
        {
            get
            {
                return enGas4;
            }
            set
            {
                this.NeedRefresh = (enGas4 == value) ? false : true;
                enGas4 = value;
                // Bit 3, mask 0x08; 0xFF with Available becomes 0xF7.
                if (enGas4 == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x08);
                }
                else
                {
                    bBitmap |= 0x08;
                }
                this.Display = this.GetDisplay();
            }
        }
        #endregion
        /// <summary>
        /// Hidden raw-byte access. Bits 4 to 7 are stored as given but decode to no flag.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public byte Bitmap
        {
            get
            {
                return bBitmap;
            }
            set
            {
                bBitmap = value;
                enGas1 = ((bBitmap & 0x01) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enGas2 = ((bBitmap & 0x02) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enGas3 = ((bBitmap & 0x04) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enGas4 = ((bBitmap & 0x08) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                this.Display = this.GetDisplay();
            }
        }

        /// <summary>
        /// Orders the collection with the four channel flags first, in bit order.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] arr = new string[] { "Bit00", "Bit01", "Bit02", "Bit03" };

            return TypeDescriptor.GetProperties(this.GetType(), attributes).
                Sort(arr);
        }
    }
    #endregion

    /// <summary>
    /// Six calibration flags over bits 0 to 5; bits 6 and 7 are carried through unchanged.
    /// </summary>
    [TypeConverter(typeof(DataBitmapConverter))]
    [Editor(typeof(BitmapEditor), typeof(UITypeEditor))]
    public class FactoryCalBitmap : DataBitmap
    {
        private EnumAvailable enZero;
        private EnumAvailable enSpan1 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan2 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan3 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan4 = EnumAvailable.Unavailable;
        private EnumAvailable enSpan5 = EnumAvailable.Unavailable;

        /// <summary>
        /// For 0xC2 (binary 11000010), bit 1 is the only set bit among bits 0 to 5. Every flag
        /// except Span 1 is therefore Available, and Display reads "Zero,Span 2,Span 3,Span 4,Span
        /// 5".
        /// </summary>
        public FactoryCalBitmap(byte newMap)
        {
            this.Bitmap = newMap;
            this.Display = this.GetDisplay();
        }

        /// <summary>
        /// Names follow bit order, Zero first and then Span 1 to Span 5.
        /// </summary>
        private string GetDisplay()
        {
            string strDisplay = "";

            if (this.Bit00 == EnumAvailable.Available)
            {
                strDisplay += "Zero,";
            }

            if (this.Bit01 == EnumAvailable.Available)
            {
                strDisplay += "Span 1,";
            }

            if (this.Bit02 == EnumAvailable.Available)
            {
                strDisplay += "Span 2,";
            }


            if (this.Bit03 == EnumAvailable.Available)
            {
                strDisplay += "Span 3,";
            }

            if (this.Bit04 == EnumAvailable.Available)
            {
                strDisplay += "Span 4,";
            }

            if (this.Bit05 == EnumAvailable.Available)
            {
                strDisplay += "Span 5,";
            }

            if (strDisplay.Length > 0)
            {
                strDisplay = strDisplay.Remove(strDisplay.Length - 1);
            }

            return strDisplay;
        }

        #region Item Zero Calibration
        [Description("Zero calibration available\nBit0")]
        [DisplayName("Zero Calibration")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit00
        {
            get
            {
                return enZero;
            }
            set
            {
                this.NeedRefresh = (enZero == value) ? false : true;
                enZero = value;

                // Bit 0, mask 0x01: Available clears it and Unavailable sets it.
                if (enZero == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x01);
                }
                else
                {
                    bBitmap |= 0x01;
                }

                this.Display = this.GetDisplay();
            }
        }
        #endregion

        #region Item Span 1 Calibration
        [Description("Span 1 calibration available\nBit1")]
        [DisplayName("Span 1 Calibration")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit01
        {
            get
            {
                return enSpan1;
            }
            set
            {
                this.NeedRefresh = (enSpan1 == value) ? false : true;
                enSpan1 = value;

                // Bit 1, mask 0x02; 0xFF with Available becomes 0xFD.
                if (enSpan1 == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x02);
                }
                else
                {
                    bBitmap |= 0x02;
                }

                this.Display = this.GetDisplay();
            }
        }
        #endregion

        #region Item Span 2 Calibration
        [Description("Span 2 Calibration available\nBit2")]
        [DisplayName("Span 2 Calibration")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit02
        {
            get
            {
                return enSpan2;
            }
            set
            {
                this.NeedRefresh = (enSpan2 == value) ? false : true;
                enSpan2 = value;

                if (enSpan2 == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x04);
                }
                else
                {
                    bBitmap |= 0x04;
                }

                this.Display = this.GetDisplay();
            }
        }
        #endregion

        #region Item Span 3 Calibration
        [Description("Span 3 Calibration available\nBit3")]
        [DisplayName("Span 3 Calibration")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit03
        {
            get
            {
                return enSpan3;
            }
            set
            {
                this.NeedRefresh = (enSpan3 == value) ? false : true;
                enSpan3 = value;

                if (enSpan3 == EnumAvailable.Available)
                {
                    bBitmap &= unchecked((byte)~0x08);
                }
                else
                {
                    bBitmap |= 0x08;
                }

                this.Display = this.GetDisplay();
            }
        }
        #endregion

        #region Item Span 4 Calibration
        [Description("Span 4 Calibration available\nBit4")]
        [DisplayName("Span 4 Calibration")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit04
        {
            get
            {
                return enSpan4;
            }
            set
            {
                this.NeedRefresh = (enSpan4 == value) ? false : true;
                enSpan4 = value;

                if (enSpan4 == EnumAvailable.Available)
                {
                    // Bit 4, mask 0x10; 0xFF with Available becomes 0xEF.
                    bBitmap &= unchecked((byte)~0x10);
                }
                else
                {
                    bBitmap |= 0x10;
                }

                this.Display = this.GetDisplay();
            }
        }
        #endregion

        #region Item Span 5 Calibration
        [Description("Span 5 Calibration available\nBit5")]
        [DisplayName("Span 5 Calibration")]
        [Browsable(true)]
        [ReadOnly(false)]
        public EnumAvailable Bit05
        {
            get
            {
                return enSpan5;
            }
            set
            {
                this.NeedRefresh = (enSpan5 == value) ? false : true;
                enSpan5 = value;

                if (enSpan5 == EnumAvailable.Available)
                {
                    // Bit 5, mask 0x20, the highest flag bit in this class; 0xFF with Available
                    // becomes 0xDF.
                    bBitmap &= unchecked((byte)~0x20);
                }
                else
                {
                    bBitmap |= 0x20;
                }

                this.Display = this.GetDisplay();
            }
        }
        #endregion

        /// <summary>
        /// Hidden raw-byte access. Setting it re-derives all six flag fields and Display in one
        /// step.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public byte Bitmap
        {
            get
            {
                return bBitmap;
            }
            set
            {
                bBitmap = value;
                enZero = ((bBitmap & 0x01) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enSpan1 = ((bBitmap & 0x02) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enSpan2 = ((bBitmap & 0x04) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enSpan3 = ((bBitmap & 0x08) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enSpan4 = ((bBitmap & 0x10) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                enSpan5 = ((bBitmap & 0x20) == 0x00) ? EnumAvailable.Available : EnumAvailable.Unavailable;
                this.Display = this.GetDisplay();
            }
        }

        /// <summary>
        /// Places Bit00 through Bit05 first, in bit order.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            string[] arr = new string[] { "Bit00", "Bit01", "Bit02", "Bit03","Bit04","Bit05" };

            return TypeDescriptor.GetProperties(this.GetType(), attributes).
                Sort(arr);
        }
    }
}
