/*
 * Base class for the sensor-map settings objects shown in a PropertyGrid. It provides reader and
 * writer wrappers, conversions between raw field values and editable strings, and reflection
 * helpers that change a property's Browsable and ReadOnly flags or move the grid's splitter at run
 * time. Raw values use the all-ones value of their type, or NaN for floats, to mean "no value",
 * and the string conversions show that as an empty string. The NeedRefresh property links a
 * LarkMain subclass to its sensor map and serial number: setting it pushes the flag down to both,
 * and reading it runs their pending change handlers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;


namespace BitMap.Protocol
{
    public class CommonSetting : MyCustomTypeDescriptor
    {
        /// <summary>
        /// Backing flag for NeedRefresh. Writing it directly skips the push-down to the sensor map
        /// and serial number that the NeedRefresh setter does.
        /// </summary>
        public bool bNeedRefresh;
        /// <summary>
        /// Thin wrappers over BinaryReader and BinaryWriter, so these values use those classes'
        /// little-endian byte order.
        /// </summary>
        public uint ReadUInt32(BinaryReader br)
        {
            return br.ReadUInt32();
        }

        public short ReadInt16(BinaryReader br)
        {
            return br.ReadInt16();
        }


        public void WriteUInt32(BinaryWriter bw, uint data)
        {
            bw.Write(data);
        }

        public void WriteInt16(BinaryWriter bw, short data)
        {
            bw.Write(data);
        }

        [Browsable(false)]
        public string[] VisibleCategory
        {
            get
            {
                // A new array is built on each call: three category names trimmed with
                // ConstSetting.TrimChar(), followed by three null slots.
                string[] strs = { " Basic Info".Trim(ConstSetting.TrimChar()), "\u00A0X$ Gas Compensation".Trim(ConstSetting.TrimChar()), "Default Sensor Value".Trim(ConstSetting.TrimChar()), null, null, null };
                return strs;
            }
        }

        [Browsable(false)]
        public bool NeedRefresh
        {
            // Reading has side effects for a LarkMain: a pending sensor-map change reruns
            // DataBitMapChanged, and a pending serial-number change reruns SerialNumberChanged.
            // Their flags are OR-ed in, so once the result is true it stays true until the setter
            // clears it. Any other subclass gets a message box on every read.
            get
            {
                 if (this is LarkMain)
                 {
                     var struSetting = this as LarkMain;
                    
                     if (struSetting.SensorMap.NeedRefresh)
                     {
                         struSetting.DataBitMapChanged();
                         bNeedRefresh |= struSetting.SensorMap.NeedRefresh;
                     }
                     if( struSetting.SensorSN.NeedRefresh)
                     {
                         struSetting.SerialNumberChanged();
                         bNeedRefresh |= struSetting.SensorSN.NeedRefresh;
                     }
                 }
                 else
                {
                    MessageBox.Show("Unsupported Version!");
                 }
                return bNeedRefresh;
            }
            set
            {
                // For a LarkMain the value is also copied into the sensor map's and serial
                // number's own flags. Setting true therefore makes the next read run both
                // handlers, and setting false clears all three flags.
                bNeedRefresh = value;
                if (this is LarkMain)
                 {
                     var struSetting = (LarkMain)this;
                     struSetting.SensorMap.NeedRefresh = bNeedRefresh;
                      struSetting.SensorSN.NeedRefresh = bNeedRefresh;
                 }
            }
        }

        [Browsable(false)]
        public ushort FileLength { get; set; }

        public void SetReadOnly(string propertyName)
        {
        }

        /// <summary>
        /// Acts only when obj is a DataBitmap. In that case every browsable property receives the
        /// same read-only flag; for any other object nothing happens.
        /// </summary>
        public static void SetReadOnly(object obj, bool m_bReadOnly)
        {
            var ps = TypeDescriptor.GetProperties(obj);
            if (obj is DataBitmap)
            {
                foreach (PropertyDescriptor p in ps)
                {
                    if (p.IsBrowsable)
                    {
                        SetPropertyReadOnly(obj, p.Name, m_bReadOnly);
                    }
                }
            }
        }

        /// <summary>
        /// Stored values are tenths of a degree offset by 100. Raw 1253 gives 125.3 - 100 = "25.3",
        /// and raw 0 gives "-100.0". 0xFFFF is the empty marker and yields an empty string.
        /// </summary>
        public static string TempToString(ushort wTemp)
        {
            return wTemp == 0xFFFF ? "" : (((float)wTemp / 10) - 100f).ToString("F1");
        }

        public static ushort StringToTemp(string strTemp)
        {
            float fTemp;
            // Inverse of TempToString, rounded half away from zero before the cast. For example,
            // "25.3" gives (25.3 + 100) * 10 ≈ 1253.0; adding 0.5 and truncating gives 1253, which
            // also absorbs float error such as 1252.9999. An empty string gives 0xFFFF, and text
            // that is not a number makes float.Parse throw.
            if (strTemp != "")
            {
                fTemp = (float.Parse(strTemp) + 100) * 10;
                return (ushort)(fTemp + ((fTemp > 0) ? 0.5 : -0.5));
            }
            else
            {
                return 0xFFFF;
            }
        }

        /// <summary>
        /// Each byte becomes the char with the same code. NUL and space are trimmed from both ends,
        /// so a field padded with zeros or 0x20 reads as its text alone.
        /// </summary>
        public static string BytesToString(byte[] byTemp)
        {
            char[] cTemp = new char[byTemp.Length];
            for (int i = 0; i < byTemp.Length; i++)
            {
                cTemp[i] = (char)byTemp[i];
            }
            return (new string(cTemp,0,cTemp.Length).Trim(new char[] { (char)0, ' ' }));
        } //BytesToString

        /// <summary>
        /// The maximum value of byte, ushort or uint, and NaN for float, mean "no value" and become
        /// an empty string. Any other type also gives an empty string.
        /// </summary>
        public static string MyToString(Object data)
        {
            if (data is byte)
            {
                byte by = (byte)data;
                return by == byte.MaxValue ? "" : by.ToString();
            }
            if (data is ushort)
            {
                ushort us = (ushort)data;
                return us == ushort.MaxValue ? "" : us.ToString();
            }
            if (data is uint)
            {
                uint ui = (uint)data;
                return ui == uint.MaxValue ? "" : ui.ToString();
            }
            if (data is float)
            {
                float fl = (float)data;
                return float.IsNaN(fl) ? "" : fl.ToString();
            }
            return "";
        }

        /// <summary>
        /// Inverses of MyToString: an empty string yields the type's maximum value. Anything else
        /// goes through Parse, which throws on non-numeric or out-of-range text, such as "256" for
        /// a byte.
        /// </summary>
        public static byte ToByte(string data)
        {
            return data == "" ? byte.MaxValue : byte.Parse(data);
        }
        public static ushort ToUshort(string data)
        {
            return data == "" ? ushort.MaxValue : ushort.Parse(data);
        }
        public static uint ToUint(string data)
        {
            return data == "" ? uint.MaxValue : uint.Parse(data);
        }
        /// <summary>
        /// Unlike the integer versions, an empty or unparsable string yields 0 rather than NaN,
        /// because TryParse leaves 0 in its output on failure.
        /// </summary>
        public static float ToFloat(string data)
        {
            float f = 0;
            float.TryParse(data, out f);
            return f;
        }


        public static void SetPropertyVisibility(object obj, string propertyName, bool visible)
        {
            // Exceptions from the lookup or from reflection are shown in a message box and then
            // swallowed. A property name that does not exist returns silently.
            try
            {
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(obj)[propertyName];

                if (descriptor == null)
                    return;

                AttributeCollection attrs = descriptor.Attributes;

                Type attrType = typeof(BrowsableAttribute);

                // Writes the private field of the attribute instance returned for this property.
                // Attribute instances from the descriptor can be shared with other properties or
                // objects of the same type, so the change may reach more than this one property.
                // Mono keeps the flag in an auto-property's backing field instead.
                FieldInfo info = attrType.GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?? attrType.GetField("<Browsable>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);

                // If the property has no Browsable attribute, the indexer returns the default
                // instance that every such property shares, so nothing is written.
                if (attrs == null || info == null || ReferenceEquals(attrs[attrType], BrowsableAttribute.Default))
                    return;

                info.SetValue(attrs[attrType], visible);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same approach as SetPropertyVisibility, applied to ReadOnlyAttribute. A property without
        /// its own ReadOnly attribute gets the shared default instance and is left unchanged.
        /// </summary>
        public static void SetPropertyReadOnly(object obj, string propertyName, bool readOnly)
        {
            try
            {
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(obj)[propertyName];

                if (descriptor == null)
                    return;

                AttributeCollection attrs = descriptor.Attributes;

                Type attrType = typeof(ReadOnlyAttribute);

                FieldInfo info = attrType.GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance|BindingFlags.CreateInstance)
                    ?? attrType.GetField("<IsReadOnly>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);

                if (attrs == null || info == null || ReferenceEquals(attrs[attrType], ReadOnlyAttribute.Default))
                    return;

                info.SetValue(attrs[attrType], readOnly);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }


        /// <summary>
        /// Returns null both when no property has that name and when the lookup throws; in the
        /// second case a message box is shown first.
        /// </summary>
        public static PropertyDescriptor GetPropertyDescriptor(object obj, string propertyName)
        {
            try
            {
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(obj)[propertyName];
                return descriptor;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }
        }


        /// <summary>
        /// Moves the label/value splitter to width pixels by invoking the private MoveSplitterTo on
        /// the grid's private gridView field. Only an object whose type is exactly PropertyGrid is
        /// handled, not a subclass, and any reflection failure is ignored silently.
        /// </summary>
        public static void SetColumnWidth(Object obj, int width)
        {

            try
            {
                Type t = obj.GetType();
                if (t != typeof(PropertyGrid))
                {
                    return;
                }
                Object gridview = t.GetField("gridView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
                gridview.GetType().GetMethod("MoveSplitterTo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gridview, new object[] { width });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps a shown label back to its property name, returning the first match in collection
        /// order, or null if nothing has that display name. Labels shared by several properties,
        /// such as "Gas 1" in LarkMain, resolve to whichever property is listed first.
        /// </summary>
        public static string GetPropertyName(object obj, string propertyDisplayName)
        {
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(obj))
            {
                if (p.DisplayName == propertyDisplayName)
                {
                    return p.Name;
                }
            }
            return null;
        }
    }

}
