/*
 * Gives a property a drop-down of the three calibration choices below. Because the values are
 * exclusive, the property grid accepts only one of these exact strings.
 */
using System;
using System.ComponentModel;

namespace BitMap.Protocol {
    public class GasCalcTypeConverter : StringConverter {
        public static readonly string[] GasCalcType = new string[] {
            "Single point calibration",
            "Two point calibration",
            "Multi-point calibration"
        };

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(GasCalcType);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
