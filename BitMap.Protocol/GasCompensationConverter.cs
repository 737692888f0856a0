/*
 * Shows a GasCompensation in the property grid as an expandable node labelled with a fixed text,
 * whatever its contents. All other conversions are passed to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace BitMap.Protocol {
    public class GasCompensationConverter : ExpandableObjectConverter {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture,
            object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is GasCompensation) {
                GasCompensation itm = (GasCompensation)value;
                return "X$ Gas Compensation";
            } else
                return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
