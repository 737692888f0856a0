/*
 * Gives a property a drop-down of temperature compensation models for zero, with coefficients A to
 * E. Only the descriptive texts, the dictionary's values, are offered and accepted. The numeric
 * keys "1"–"4" and "9" stay available to code through the public dictionary. Exclusive values
 * reject any free text.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BitMap.Protocol {
    public class TempCompensationTypeZeroConverter : StringConverter {
        public static readonly Dictionary<string, string> TempCompensationTypeZero =
            new Dictionary<string, string> {
            {"1","Linear, ie y=Ax+B"},
            {"2","Curve of the 2nd degree, ie y=Ax^2+Bx+C"},
            {"3","Cubic curve, ie y=Ax^3+Bx^2+Cx+D"},
            {"4","4 equation curve, ie y=Ax^4+Bx^3+C^x2+Dx+E"},
            {"9","Look up Table"}};

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(TempCompensationTypeZero.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
