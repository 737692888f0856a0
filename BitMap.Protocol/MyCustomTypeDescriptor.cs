/*
 * Base class that lets the protocol classes describe their own properties to a property grid. Each
 * ICustomTypeDescriptor member forwards to TypeDescriptor with the object's runtime type, so
 * attributes, converter and editor come from the subclass. The attribute-filtered GetProperties is
 * virtual and returns null here; subclasses override it to supply a sorted property list.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Data.OleDb;

using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;

namespace BitMap.Protocol
{
    /// <summary>
    /// Custom type descriptor.
    /// 
    /// Used to defines a type descriptor. Implments ICustomTypeDescriptor dealing class.
    /// </summary>
	[Serializable]
	public class MyCustomTypeDescriptor : ICustomTypeDescriptor
	{
		#region ICustomTypeDescriptor Members

		public AttributeCollection GetAttributes()
		{
			return TypeDescriptor.GetAttributes(this.GetType());
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this.GetType());
		}

		public string GetComponentName()
		{
			return 
				TypeDescriptor.GetComponentName(
					this.GetType());
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this.GetType());
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this.GetType());
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this.GetType());
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this.GetType(), editorBaseType); 
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return
				TypeDescriptor.GetEvents(this.GetType(), attributes);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this.GetType());
		}

		/// <summary>
		/// The parameterless overload is not virtual and returns the type's properties unsorted;
		/// only the filtered overload is overridden.
		/// </summary>
		public PropertyDescriptorCollection GetProperties()
		{
			return TypeDescriptor.GetProperties(this.GetType());
		}

		/// <summary>
		/// Returns this, so the grid reads and writes property values on the object itself.
		/// </summary>
		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

        public virtual PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return null;
        } 
		#endregion
	}
}
