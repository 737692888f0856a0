/*
 * Gives a property a drop-down of humidity compensation models. Only the descriptive texts, the
 * dictionary's values, are offered and accepted. The numeric keys "1"–"4" and "9" are not shown in
 * the grid but remain available to code that uses the public dictionary. Exclusive standard values
 * stop the grid from accepting free text.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BitMap.Protocol {
    public class HumidityCompensationTypeConverter : StringConverter {
        public static readonly Dictionary<string, string> HumidityCompensationType =
            new Dictionary<string, string> {
            {"1","Linear, ie y=Mx+N"},
            {"2","Curve of the 2nd degree, ie y=Mx^2+Nx+P"},
            {"3","Cubic curve, ie y=Mx^3+Nx^2+Px+Q"},
            {"4","4 equation curve, ie y=Mx^4+Nx^3+P^x2+Qx+R"},
            {"9","Look up Table"}};

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(HumidityCompensationType.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
