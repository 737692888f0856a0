/*
 * Gives a property a drop-down of temperature compensation models for sensitivity, with
 * coefficients F to K. Only the descriptive texts, the dictionary's values, are offered and
 * accepted. The numeric keys "1"–"4" and "9" stay available to code through the public dictionary.
 * Exclusive values reject any free text.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace BitMap.Protocol {
    public class TempCompensationTypeSensiConverter : StringConverter {
        public static readonly Dictionary<string, string> TempCompensationTypeSensi =
            new Dictionary<string, string> {
            {"1","Linear, ie y=Fx+G"},
            {"2","Curve of the 2nd degree, ie y=Fx^2+Gx+H"},
            {"3","Cubic curve, ie y=Fx^3+Gx^2+Hx+J"},
            {"4","4 equation curve, ie y=Fx^4+Gx^3+H^x2+Jx+K"},
            {"9","Look up Table"}};

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(TempCompensationTypeSensi.Values);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
