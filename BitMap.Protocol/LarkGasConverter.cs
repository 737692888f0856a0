using System;
using System.ComponentModel;
using System.Globalization;

namespace BitMap.Protocol
{
    /// <summary>
    /// Lets a gas row expand with the gas's own property list and shows its gas name when collapsed.
    /// </summary>
    public class LarkGasConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is LarkGas)
                return ((LarkGas)value).SensorSubType;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
