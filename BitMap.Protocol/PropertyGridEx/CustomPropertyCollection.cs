/*
 * Exposes a list of CustomProperty entries to designers such as a property grid as though each
 * entry were a property of one object. The attribute-taking GetProperties builds one
 * CustomPropertyDescriptor per entry, in list order, from that entry's browsable, read-only and
 * editor settings. The remaining descriptor members defer to TypeDescriptor's default handling of
 * the list object itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;

namespace PropertyGridEx
{
    /// <summary>
    /// Items are added through the List API; descriptors are rebuilt from the current items on
    /// every GetProperties(Attribute[]) call.
    /// </summary>
    public class CustomPropertyCollection : List<CustomProperty>, ICustomTypeDescriptor
    {
        #region ICustomTypeDescriptor Members
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(System.Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Builds the descriptors from the entries alone, without using the attributes argument.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);
            foreach (CustomProperty prop in this)
            {
                List<Attribute> attrs = new List<Attribute>();
                // Attributes are added only when they differ from the defaults (browsable,
                // writable, no editor), so an entry with defaults gets an empty array.
                if (!prop.IsBrowsable) attrs.Add(new BrowsableAttribute(prop.IsBrowsable));
                if (prop.IsReadOnly) attrs.Add(new ReadOnlyAttribute(prop.IsReadOnly));
                if (prop.EditorType != null) attrs.Add(new EditorAttribute(prop.EditorType, typeof(UITypeEditor)));
                pds.Add(new CustomPropertyDescriptor(prop, attrs.ToArray()));
            }
            return pds;
        }

        /// <summary>
        /// Bypasses the custom entries and returns the list type's own reflected properties.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        /// <summary>
        /// Every descriptor is resolved against this collection as its owner.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        #endregion
    }
}
