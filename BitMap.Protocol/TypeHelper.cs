/*
 * Static helpers for protocol data. They turn device byte buffers into strings and write strings
 * and little-endian integers into fixed positions of a byte buffer. They also reverse byte order,
 * move values between flat arrays and row-major DataTables, and show or hide properties in a
 * property grid at run time. Three readonly dictionary fields map unit codes, sensor-type codes
 * and gas sub-IDs to display text. SetPropertyAvailability changes attribute instances held by the
 * component model, which other property descriptors may share.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Reflection;

namespace BitMap.Protocol
{
    public static class TypeHelper
    {
        #region Byte - ToString
        /// <summary>
        /// Maps each byte to the char with the same code, treats 0xFF as NUL, then trims NULs and
        /// spaces from both ends while keeping any inside. For example, {0x41, 0x42, 0xFF, 0x20}
        /// gives "AB", and an empty array gives an empty string.
        /// </summary>
        public static String ConvertToString(byte[] source)
        {
            char[] temp = new char[source.Length];

            for(int i=0;i<source.Length;i++)
            {
                if(source[i]==0xff)
                {
                    temp[i]='\0';
                }
                else
                {
                    temp[i]=(char)source[i];
                }
            }

            return new string(temp, 0, source.Length).Trim(new char[] { '\0', ' ' });
        }

        #endregion

        /// <summary>
        /// Copies length bytes into destination from index start, stopping silently at the end of
        /// destination. Source must still hold at least length bytes.
        /// </summary>
        public static void CopyTo(byte[] destination, byte[] source, int start, int length)
        {
            for (int i = 0; i < length; i++)
            {
                // For example, with an 8-byte destination, start 6 and length 4, only
                // destination[6] and [7] are written, from source[0] and [1].
                if (start + i >= destination.Length)
                {
                    return;
                }
                destination[start + i] = source[i];
            }
        }

        /// <summary>
        /// Non-ASCII characters encode as '?'. The string must yield at least length bytes.
        /// </summary>
        public static void CopyTo(byte[] destination, string str, int start, int length)
        {
            byte[] source;
            source = Encoding.ASCII.GetBytes(str);
            // Goes through the byte-array overload, so the same cut-off at the end of the
            // destination applies.
            CopyTo(destination,source,start,length);
        }

        /// <summary>
        /// Writes four bytes little-endian from start, with no bounds check: 0x12345678 becomes 78
        /// 56 34 12. Negative values write their two's-complement bytes, so -1 becomes FF FF FF FF.
        /// </summary>
        public static void CopyTo(byte[] destination, int value, int start)
        {
            destination[start] = (byte)(value & 0xff);
            destination[start + 1] = (byte)((value & 0xff00) >> 8);
            destination[start + 2] = (byte)((value & 0xff0000) >> 16);
            destination[start + 3] = (byte)((value >> 24) & 0xff);
        }

        /// <summary>
        /// Writes two bytes little-endian: -2 (0xFFFE) becomes FE FF.
        /// </summary>
        public static void CopyTo(byte[] destination, short value, int start)
        {
            destination[start] = (byte)(value & 0xff);
            destination[start + 1] = (byte)((value >> 8) & 0xff);
        }

        public static void CopyTo(byte[] destination, byte value, int start)
        {
            destination[start] = value;
        }

        /// <summary>
        /// Unlike the byte-array CopyTo, this throws IndexOutOfRangeException when it runs past the
        /// end instead of stopping.
        /// </summary>
        public static void FlushByte(byte[] destination, byte value, int start, int length)
        {
            for (int i = 0; i < length; i++)
            {
                destination[start + i] = value;
            }
        }

        /// <summary>
        /// Returns a new array and leaves the input untouched; for example, {1, 2, 3} gives {3, 2,
        /// 1}.
        /// </summary>
        public static byte[] ReverseBytes(byte[] bytes)
        {
            byte[] newBytes = new byte[bytes.Length];

            for (int i = 0; i < newBytes.Length; i++)
            {
                newBytes[i] = bytes[bytes.Length - i - 1];
            }

            return newBytes;
        }

        /// <summary>
        /// Flattens row by row: the cell at row i, column j goes to index i*columns+j, so with 3
        /// columns the cell at row 1, column 2 lands at index 5. Each cell goes through
        /// Convert.ChangeType, so a cell that cannot convert to T throws. An empty table gives an
        /// empty array.
        /// </summary>
        public static T[] ConvertDataTableToArray<T>(DataTable datatable) where T:struct
        {
            int c = datatable.Columns.Count;
            int r = datatable.Rows.Count;

            T[] ret = new T[c * r];

            for (int i = 0; i < r; i++)
            {
                for (int j = 0; j < c; j++)
                {
                    ret[i * c + j] = (T)Convert.ChangeType(datatable.Rows[i][j], typeof(T));
                }
            }

            return ret;
        }

        /// <summary>
        /// Turns a TryParse-style call into a nullable result: null or empty input and failed
        /// parses both give null. For example, TryParse&lt;int&gt;("12", int.TryParse) gives 12.
        /// </summary>
        private static T? TryParse<T>(string parseString, TryParseHandler<T> handler) where T : struct
        {
            if (string.IsNullOrEmpty(parseString)) return null;
            T result;
            if (handler(parseString, out result))
                return result;
            else
                return null;
        }

        /// <summary>
        /// Inverse of ConvertDataTableToArray: builds col columns of type T and row rows, putting
        /// element i*col+j into row i, column j. The array needs at least col*row elements; any
        /// extra elements are ignored.
        /// </summary>
        public static DataTable ConvertArrayToDataTable<T>(T[] array, int col, int row)
        {
            DataTable datatable = new DataTable();

            for (int i = 0; i < col; i++)
            {
                datatable.Columns.Add(new DataColumn()
                {
                    DataType=typeof(T)
                });
            }

            for (int i = 0; i < row; i++)
            {
                DataRow datarow = datatable.NewRow();
                for (int j = 0; j < col; j++)
                {
                    datarow[j] = array[i * col + j];
                }
                datatable.Rows.Add(datarow);
            }

            return datatable;
        }

        /// <summary>
        /// Shows or hides a property in a property grid by changing the value stored inside that
        /// property's BrowsableAttribute instance through reflection, because the attribute offers
        /// no public setter. An unknown property name does nothing, and any exception is logged
        /// through LogHelper instead of being thrown.
        /// </summary>
        public static void SetPropertyAvailability(object obj, string propertyName, bool visible)
        {
            try
            {
                //获取类型描述
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(obj)[propertyName];
                if (descriptor != null)
                {
                    //获取该类型的所有特性
                    AttributeCollection collection = descriptor.Attributes;

                    //获取用于修改的BrowsableAttribute声明
                    Type attrType = typeof(BrowsableAttribute);

                    //获取BrowsableAttribute声明中的browsable字段
                    FieldInfo fieldinfo = attrType.GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic)
                        ?? attrType.GetField("<Browsable>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);

                    System.Reflection.FieldInfo field = obj.GetType().GetField("browsable", BindingFlags.Instance | BindingFlags.NonPublic);
                    //修改Browsable所关联的特性值
                    // A property with no Browsable attribute of its own gets the shared default
                    // instance, which every such property uses, so it is left alone.
                    if (collection != null && fieldinfo != null
                        && !ReferenceEquals(collection[attrType], BrowsableAttribute.Default))
                    {
                        // The change is made on the attribute object itself, so every descriptor
                        // holding the same instance sees the new value. If the private field is
                        // found under neither name, nothing changes.
                        fieldinfo.SetValue(collection[attrType], visible);
                    }
                }
            }
            catch (Exception exc)
            {
                LogHelper.WriteLog(obj.GetType(), exc);
            }
        }

        /// <summary>
        /// Maps reading-unit codes to display strings. The codes are not contiguous (nothing
        /// between 0x0C and 0x10), and the indexer throws KeyNotFoundException for a missing code,
        /// so TryGetValue is the lookup that tolerates gaps.
        /// </summary>
        public static readonly Dictionary<byte, string> ReadingUnitDict = new Dictionary<byte, string>()
        {
            {0x01,"%VOL"},
            {0x02,"%V/V"},
            {0x03,"%LEL"},
            {0x04,"PPM"},
            {0x05,"PPB"},
            {0x06,"PPT"},
            {0x07,"g/m^3"},
            {0x08,"mg/m^3"},
            {0x09,"ug/m^3"},
            {0x0A,"mg/L"},
            {0x0B,"ug/L"},
            {0x0C,"mBar/%"},

            {0x10,"℃"},
            {0x11,"K"},
            {0x12,"%RH"},

            {0x13,"L/SEC"},
            {0x14,"L/MIN"},
            {0x15,"M^3/SEC"},
            {0x16,"M^3/MIN"},
            {0x17,"M^3/HOUR"},

            {0x18,"Pa"},
            {0x19,"hPa"},
            {0x1A,"KPa"},
            {0x1B,"Bar"},
            {0x1C,"mBar"},
            {0x1D,"PSI"},

            {0x1E,"M/S^2"},

            {0x1F,"cd"},
            {0x20,"Wb"},
            {0x21,"T"},
            {0x22,"lm"},
            {0x23,"lx"},

            {0x24,"Bq"},
            {0x25,"Ci"},
            {0x26,"mCi"},
            {0x27,"uCi"},
            {0x28,"Gy"},
            {0x29,"rad"},
            {0x2A,"Sv"},
            {0x2B,"mSv"},
            {0x2C,"uSv"},
            {0x2D,"rem"},
            {0x2E,"dB"},
            {0x2F,"Np"}
        };

        /// <summary>
        /// Maps sensor technology codes to names; 0x01 to 0x17 run without gaps, after which only
        /// 0x50 to 0x53 and 0x99 appear.
        /// </summary>
        public static readonly Dictionary<byte, string> SensorTypeDict = new Dictionary<byte, string>()
        {
            {0x01,"Non-Dispersive InfraRed"},
            {0x02,"Catalyst Combustible"},
            {0x03,"ElectroChemical"},
            {0x04,"Photo Ionisation Detector"},
            {0x05,"Metal Oxide Semiconductor"},
            {0x06,"PhotoAcoustic"},
            {0x07,"Zirconia"},
            {0x08,"Uncooled focal plane detector"},
            {0x09,"Ultrasonic wave"},
            {0x0A,"Fire Ionisation Detector"},
            {0x0B,"UV Spectroscopy"},
            {0x0C,"UV difference Absorption"},
            {0x0D,"UV Fluorescence"},
            {0x0E,"Paramagnetic"},
            {0x0F,"X-ray Fluorescence Spectroscopy"},
            {0x10,"Mass spectroscopy"},
            {0x11,"Acceleration"},
            {0x12,"Global Position System"},
            {0x13,"Nuclear Magnetic Resonance"},
            {0x14,"Piezoelectric"},
            {0x15,"Capacitor sensor"},
            {0x16,"Resistor sensor"},
            {0x17,"Biochemical"},
            {0x50,"Temperature"},
            {0x51,"Humidity"},
            {0x52,"Pressure"},
            {0x53,"Flow rate"},
            {0x99,"Combo"},
        };

        /// <summary>
        /// Keyed by int rather than byte. Each entry holds three strings in order: formula or short
        /// name, English name, and Chinese name. Key 0 is a reference entry with "REF" in all three
        /// slots. Keys come in groups with gaps (nothing from 41 to 47), so a lookup can miss.
        /// </summary>
        public static readonly Dictionary<int,string[]> SensorSubIdDict=new Dictionary<int,string[]>()
        {
            {0,new string[]{"REF","REF","REF"}},
            {1 ,new string[]{"CH4", "Methane", "甲烷"}},
            {2 ,new string[]{"CO", "Carbon Monoxide", "一氧化碳"}},
            {3 ,new string[]{"H2S", "Hydrogen sulfide", "硫化氢"}},
            {4 ,new string[]{"O2", "Oxygen", "氧气"}},
            {5 ,new string[]{"SO2", "Sulfur Oxide", "二氧化硫"}},
            {6 ,new string[]{"NO", "Nitric Oxide", "一氧化氮"}},
            {7 ,new string[]{"NO2", "Nitrogen Dioxide", "二氧化氮"}},
            {8 ,new string[]{"CL2", "Chlorine", "氯气"}},
            {9 ,new string[]{"CO2", "Carbon Dioxide", "二氧化碳"}},
            {10,new string[]{"NH3", "Ammonia", "氨气"}},
            {11,new string[]{"HCN", "Hydrogen Cyanide", "氰化氢"}},
            {12,new string[]{"O3", "Ozone", "臭氧"}},
            {13,new string[]{"ETO", "ETO, Ethylene Oxide", "环氧乙烷"}},
            {14,new string[]{"CLO2", "Chlorine Dioxide", "二氧化氯"}},
            {15,new string[]{"H2", "Hydrogen", "氢气"}},
            {16,new string[]{"HCL", "Hydrogen Chloride", "氯化氢"}},
            {17,new string[]{"HF", "Hydrogen Floride", "氟化氢"}},
            {18,new string[]{"F2", "Fluorine", "氟气"}},
            {19,new string[]{"CH3SH", "Methyl mercaptan", "甲硫醇"}},
            {20,new string[]{"AsH3", "Asine", "砷烷"}},
            {21,new string[]{"B2H6", "Diborane", "乙硼烷"}},
            {22,new string[]{"PH3", "Phosphine", "磷化氢"}},
            {23,new string[]{"SeH2", "Hydrogen Selenide", "硒化氢"}},
            {24,new string[]{"SiH4", "Silane", "硅烷"}},
            {25,new string[]{"CS2", "Carbon Disulfide", "二硫化碳"}},
            {26,new string[]{"VOC", "Volatile Organic Compounds", "挥发性有机化合物"}},
            {27,new string[]{"H2O", "Water Vapor", "水蒸气"}},
            {28,new string[]{"CH3CL", "CH3CL", "氯甲烷"}},
            {29,new string[]{"CH2CL2", "CH2CL2", "二氯甲烷"}},
            {30,new string[]{"CHCL3", "CHCL3", "三氯甲烷"}},
            {31,new string[]{"CCL4", "CCL4", "四氯甲烷"}},
            {32,new string[]{"C2H4(OH)2", "C2H4(OH)2", "乙二醇"}},
            {33,new string[]{"CH3COOH", "Acetic acid", "乙酸"}},
            {34,new string[]{"C2H5OH", "C2H5OH", "乙醇"}},
            {35,new string[]{"C2H2", "Acetylene", "乙炔"}},
            {36,new string[]{"CH2=CH2", "CH2=CH2", "乙烯"}},
            {37,new string[]{"CH2=CHCL", "CH2=CHCL", "氯乙烯"}},
            {38,new string[]{"CHCL=CHCL", "CHCL=CHCL", "1,2-氯乙烯"}},
            {39,new string[]{"CH3-CH2CL", "CH3-CH2CL", "氯乙烷"}},
            {40,new string[]{"CH2CL-CH2CL", "CH2CL-CH2CL", "1,2-氯乙烷"}},
            {48,new string[]{"C2H3COOH", "C2H3COOH", "丙烯酸"}},
            {49,new string[]{"CH3CH=CH2", "Propylene", "丙烯"}},
            {50,new string[]{"C3H6O", "C3H6O", "环氧丙烷"}},
            {51,new string[]{"CH2CHCN", "Acrylonitrile", "丙烯腈"}},
            {52,new string[]{"C3H8", "Propane", "丙烷"}},
            {64,new string[]{"C2H3COOCH3", "C2H3COOCH3", "醋酸乙烯"}},
            {65,new string[]{"CH2CHCHCH2", "CH2CHCHCH2", "丁二烯"}},
            {66,new string[]{"C4H10", "Butane", "丁烷"}},
            {67,new string[]{"C4H2O3", "C4H2O3", "顺丁烯二酸酐"}},
            {68,new string[]{"CH3COC2H5", "MEK, 2-Butanone", "甲基乙基酮"}},
            {69,new string[]{"C4H8(OH)2", "1,2-Butanediol", "丁二醇"}},
            {70,new string[]{"C4H8S", "THT, Tetrahydrothiophene", "四氢噻吩"}},
            {71,new string[]{"i-C4H8", "Isobutene", "异丁烯"}},
            {80,new string[]{"C5H12", "Pentane", "戊烷"}},
            {81,new string[]{"C5H10", "Cyclopentane", "环戊烷"}},
            {82,new string[]{"C5H8O2", "MMA, Methyl methacrylate", "甲基丙烯酸甲酯"}},
            {96,new string[]{"C6H6", "Benzene", "苯"}},
            {97,new string[]{"C6H5OH", "Phenol", "苯酚"}},
            {98,new string[]{"C6H14", "n-hexane", "正己烷"}},
            {99,new string[]{"HFC-152a", "Difluoroethane", "二氟乙烷"}},
            {100,new string[]{"HFC-236fa", "Hexafluoropropane", "六氟丙烷"}},
            {101,new string[]{"HFC-134a", "Tetrafluoroethane", "四氟乙烷"}},
            {102,new string[]{"HFC-32", "Difluoromethane", "二氟甲烷"}},
            {103,new string[]{"HFC-125", "Pentafluoroethane", "五氟乙烷"}},
            {104,new string[]{"HFC-227ea", "Heptafluoropropane", "七氟丙烷"}},
            {105,new string[]{"HFC-245fa", "Perfluoropropane", "五氟丙烷"}},
            {106,new string[]{"R-22", "Chlorodifluoromethane", "氟利昂22"}},
            {107,new string[]{"R-404a", "Genetron404A", "五氟乙烷/三氟/四氟乙烷"}},
            {108,new string[]{"SO2F2", "Sulfuryl Fluoride", "硫酰氟"}},
            {112,new string[]{"C6H5CH3", "Toluene", "甲苯"}},
            {128,new string[]{"p-C6H4(CH3)2", "p-xylene", "对二甲苯"}},
            {129,new string[]{"o-C6H4(CH3)2", "o-xylene", "邻二甲苯"}},
            {130,new string[]{"m-C6H4(CH3)2", "m-xylene", "间二甲苯"}},
            {131,new string[]{"C6H5C2H5", "ethylbenzene", "乙苯"}}
        };
    }
}
