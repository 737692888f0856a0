/*
 * Serves one CustomProperty to a property grid as a PropertyDescriptor. Reads, writes, read-only
 * state and type all come from that object, whatever component the grid passes in.
 */
using System;
using System.ComponentModel;

namespace PropertyGridEx
{
    /// <summary>
    /// Reads and writes the Value of one CustomProperty, so a grid edits the item itself.
    /// </summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private readonly CustomProperty property;

        public CustomPropertyDescriptor(CustomProperty property, Attribute[] attrs)
            : base(property.Name, attrs)
        {
            this.property = property;
        }

        public override Type ComponentType { get { return typeof(CustomPropertyCollection); } }
        public override bool IsReadOnly { get { return property.IsReadOnly; } }
        public override Type PropertyType { get { return property.Type; } }
        /// <summary>
        /// No default value is kept, so Reset does nothing and the value never counts as changed
        /// from a default.
        /// </summary>
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
        public override object GetValue(object component) { return property.Value; }

        public override void SetValue(object component, object value)
        {
            property.Value = value;
            // Raised after the store, so handlers added with AddValueChanged already see the new
            // Value.
            OnValueChanged(component, EventArgs.Empty);
        }
    }
}
