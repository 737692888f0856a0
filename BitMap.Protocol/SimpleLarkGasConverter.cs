using System;
using System.ComponentModel;
using System.Globalization;

namespace BitMap.Protocol
{
    /// <summary>
    /// Lets a gas summary row expand with its own property list and shows its ToString when collapsed.
    /// </summary>
    public class SimpleLarkGasConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is SimpleLarkGas)
                return value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
