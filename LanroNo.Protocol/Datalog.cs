/*
 * Turns a byte buffer from the device into twenty-four readings and makes them available for
 * display, lookup and comparison. Decoding copies the buffer into a MemoryStream and has each
 * BigEndianInt field read its own value from that stream in declaration order: eight sensor and
 * lamp readings, then four values for each of four gas channels. The int properties return each
 * decoded value. The uint views and the Signal and Reference lookups reinterpret the summed
 * channel values. GetValue reaches any public property by name through reflection. Address is
 * never read from the buffer and must be set separately, while equality compares it together with
 * all readings.
 */
using System;
using System.IO;
using BitMap.Protocol;

namespace LanroNo.Protocol
{
    /// <summary>
    /// 具有相同构造体反序列化的类。
    /// 顺序禁止更改
    /// </summary>
    public class Datalog
    {
        #region 序列化需要
        /// <summary>
        /// 通讯地址
        /// </summary>
        public int Address { get; set; }
        /// <summary>
        /// 探测器温度
        /// </summary>
        private BigEndianInt bySensorDet_Temp = new BigEndianInt();        
		/// <summary>
        /// IR温度
        /// </summary>
        private BigEndianInt bySensorIR_Temp = new BigEndianInt();          
		/// <summary>
        /// 大气压
        /// </summary>
        private BigEndianInt byAirPressure = new BigEndianInt();            
		/// <summary>
        /// 气体压力
        /// </summary>
        private BigEndianInt byGasPressure = new BigEndianInt();            
		/// <summary>
        /// 气体温度
        /// </summary>
        private BigEndianInt byGasTemp = new BigEndianInt();                
		/// <summary>
        /// 气体湿度
        /// </summary>
        private BigEndianInt byGasHumidity = new BigEndianInt();            
		/// <summary>
        /// 灯电压
        /// </summary>
        private BigEndianInt byLamp_Vol = new BigEndianInt();               
		/// <summary>
        /// 灯电流
        /// </summary>
        private BigEndianInt byLamp_Cur = new BigEndianInt();               
		/// <summary>
        /// 第一路原始A/D值
        /// </summary>
        private BigEndianInt byGas1Reading = new BigEndianInt();            
		/// <summary>
        /// 第一路总和
        /// </summary>
        private BigEndianInt byGas1Sig_CTS = new BigEndianInt();            
		/// <summary>
        /// 第一路校准后的浓度值
        /// </summary>
        private BigEndianInt byGas1Sig_P = new BigEndianInt();              
		/// <summary>
        /// 第一路信号值
        /// </summary>
        private BigEndianInt byGas1Sig_V = new BigEndianInt();              
		/// <summary>
        /// 第二路原始A/D值
        /// </summary>
        private BigEndianInt byGas2Reading = new BigEndianInt();            
		/// <summary>
        /// 第二路总和
        /// </summary>
        private BigEndianInt byGas2Sig_CTS = new BigEndianInt();            
		/// <summary>
        /// 第二路校准后的浓度值
        /// </summary>
        private BigEndianInt byGas2Sig_P = new BigEndianInt();              
		/// <summary>
        /// 第二路信号值
        /// </summary>
        private BigEndianInt byGas2Sig_V = new BigEndianInt();              
		/// <summary>
        /// 第三路原始A/D值
        /// </summary>
        private BigEndianInt byGas3Reading = new BigEndianInt();            
		/// <summary>
        /// 第三路和的信号值
        /// </summary>
        private BigEndianInt byGas3Sig_CTS = new BigEndianInt();            
		/// <summary>
        /// 第三路校准后的浓度值
        /// </summary>
        private BigEndianInt byGas3Sig_P = new BigEndianInt();              
		/// <summary>
        /// 第三路信号值
        /// </summary>
        private BigEndianInt byGas3Sig_V = new BigEndianInt();              
		/// <summary>
        /// 第四路原始A/D值
        /// </summary>
        private BigEndianInt byGas4Reading = new BigEndianInt();            
		/// <summary>
        /// 第四路和的信号值
        /// </summary>
        private BigEndianInt byGas4Sig_CTS = new BigEndianInt();            
		/// <summary>
        /// 第四路校准后的浓度值
        /// </summary>
        private BigEndianInt byGas4Sig_P = new BigEndianInt();              
		/// <summary>
        /// 第四路信号值
        /// </summary>
        private BigEndianInt byGas4Sig_V = new BigEndianInt();              
		#endregion
        
        /// <summary>
        /// Leaves every reading at whatever its BigEndianInt initializer holds and Address at 0;
        /// Default below is built this way, and Decoding can fill the object later.
        /// </summary>
        public Datalog()
        {
        }

        #region 实参
        /// <summary>
        /// 探测器温度
        /// </summary>
        public int Det_Temp { get { return bySensorDet_Temp.BigInt; } } 
        /// <summary>
        /// IR温度
        /// </summary>
        public int IR_Temp { get { return bySensorIR_Temp.BigInt; } }
        /// <summary>
        /// 大气压
        /// </summary>
        public int AirPressure { get { return byAirPressure.BigInt; } }
        /// <summary>
        /// 气体压力
        /// </summary>
        public int GasPressure { get { return byGasPressure.BigInt; } }
        /// <summary>
        /// 气体温度
        /// </summary>
        public int GasTemp { get { return byGasTemp.BigInt; } }
        /// <summary>
        /// 气体湿度
        /// </summary>
        public int GasHumidity { get { return byGasHumidity.BigInt; } }
        /// <summary>
        /// 灯电压
        /// </summary>
        public int Lamp_Vol { get { return byLamp_Vol.BigInt; } }
        /// <summary>
        /// 灯电流
        /// </summary>
        public int Lamp_Cur { get { return byLamp_Cur.BigInt; } }
        /// <summary>
        /// 第一路原始A/D值
        /// </summary>
        public int Gas1_Reading { get { return byGas1Reading.BigInt; } }

        /// <summary>
        /// 第一路和的信号值
        /// </summary>
        public int Gas1_Sig { get { return byGas1Sig_CTS.BigInt; } }

        /// <summary>
        /// 第一路校准后的浓度值
        /// </summary>
        public int Gas1Sig_P { get { return byGas1Sig_P.BigInt; } }

        /// <summary>
        /// 第一路信号值
        /// </summary>
        public int Gas1Sig_V { get { return byGas1Sig_V.BigInt; } }

        /// <summary>
        /// 第二路原始A/D值
        /// </summary>
        public int Gas2_Reading { get { return byGas2Reading.BigInt; } }

        /// <summary>
        /// 第二路和的信号值
        /// </summary>
        public int Gas2_Sig { get { return byGas2Sig_CTS.BigInt; } }

        /// <summary>
        /// 第二路校准后的浓度值
        /// </summary>
        public int Gas2Sig_P { get { return byGas2Sig_P.BigInt; } }

        /// <summary>
        /// 第二路信号值
        /// </summary>
        public int Gas2Sig_V { get { return byGas2Sig_V.BigInt; } }

        /// <summary>
        /// 第三路原始A/D值
        /// </summary>
        public int Gas3_Reading { get { return byGas3Reading.BigInt; } }

        /// <summary>
        /// 第三路和的信号值
        /// </summary>
        public int Gas3_Sig { get { return byGas3Sig_CTS.BigInt; } }
        
        /// <summary>
        /// 第三路校准后的浓度值
        /// </summary>
        public int Gas3Sig_P { get { return byGas3Sig_P.BigInt; } }
        
        /// <summary>
        /// 第三路信号值
        /// </summary>
        public int Gas3Sig_V { get { return byGas3Sig_V.BigInt; } }

        /// <summary>
        /// 第四路原始A/D值
        /// </summary>
        public int Gas4_Reading { get { return byGas4Reading.BigInt; } }
        
        /// <summary>
        /// 第四路和的信号值
        /// </summary>
        public int Gas4_Sig { get { return byGas4Sig_CTS.BigInt; } }
        
        /// <summary>
        /// 第四路校准后的浓度值
        /// </summary>
        public int Gas4Sig_P { get { return byGas4Sig_P.BigInt; } }
        
        /// <summary>
        /// 第四路信号值
        /// </summary>
        public int Gas4Sig_V { get { return byGas4Sig_V.BigInt; } }
        #endregion

        #region 虚参
        /// <summary>
        /// 探测器温度
        /// </summary>
        public uint DetectorTemp { get { return (uint)bySensorDet_Temp.BigInt; } }
        /// <summary>
        /// Lamp温度
        /// </summary>
        public uint LampTemp { get { return (uint)bySensorIR_Temp.BigInt; } }
        /// <summary>
        /// 气体信号和
        /// </summary>
        public uint Signal(string gasIndex)
        {
            // Maps a property-style name to one of the four summed channel values; the match is
            // exact and case-sensitive, so "gas1_sig" does not select Gas1_Sig.
            switch (gasIndex)
            {
               case "Gas1_Sig":
                    // The uint cast reinterprets the int bits in the default unchecked context, so
                    // a decoded -1 comes back as 4294967295; the same holds for every cast in this
                    // region.
                    return (uint)byGas1Sig_CTS.BigInt;
               case "Gas2_Sig":
                    return (uint)byGas2Sig_CTS.BigInt;
               case "Gas3_Sig":
                    return (uint)byGas3Sig_CTS.BigInt;
               case "Gas4_Sig":
                    return (uint)byGas4Sig_CTS.BigInt;
               // Any other name, including null or "Gas5_Sig", falls back to the second channel,
               // unlike Reference, whose fallback is the first channel.
               default:
                    return (uint)byGas2Sig_CTS.BigInt;
            }
        }

        /// <summary>
        /// 根据气体编号返回气体信号和
        /// </summary>
        public uint Reference(int idxGas)
        {
            // Takes a zero-based channel index, so 0 selects Gas1 and 3 selects Gas4; for those
            // four indexes the result equals what Signal returns for "Gas1_Sig" through
            // "Gas4_Sig".
            switch (idxGas)
            {
                case 0:
                    return (uint)byGas1Sig_CTS.BigInt;
                case 1:
                    return (uint)byGas2Sig_CTS.BigInt;
                case 2:
                    return (uint)byGas3Sig_CTS.BigInt;
                case 3:
                    return (uint)byGas4Sig_CTS.BigInt;
                // Negative indexes and anything above 3 fall back to the first channel, so
                // Reference(7) returns the same value as Reference(0).
                default:
                    return (uint)byGas1Sig_CTS.BigInt;
            }
        }
        #endregion

        /// <summary>
        /// Decodes immediately, so the new object holds the readings from data while Address stays
        /// 0 until set.
        /// </summary>
        public Datalog(byte[] data)
        {
            Decoding(data);
        }

        /// <summary>
        /// Can be called again on an existing instance: each call overwrites all twenty-four
        /// readings but leaves Address untouched.
        /// </summary>
        public void Decoding(byte[] data)
        {
            // The stream holds its own copy of the buffer, so the caller's array is only read; the
            // stream is disposed when decoding finishes.
            using (MemoryStream ms = new MemoryStream())
            {
                // A null data throws NullReferenceException on data.Length before any reading
                // changes.
                ms.Write(data, 0, data.Length);
                // Writing left the position at the end of the copied bytes; rewinding lets the
                // first Deserialize2 start at the first byte of data.
                ms.Seek(0, SeekOrigin.Begin);
                // Each Deserialize2 call continues from where the previous one stopped, so this
                // sequence is the wire layout: moving or removing a line shifts every later field
                // onto the wrong bytes.
                bySensorDet_Temp.Deserialize2(ms);
                bySensorIR_Temp.Deserialize2(ms);
                byAirPressure.Deserialize2(ms);
                byGasPressure.Deserialize2(ms);
                byGasTemp.Deserialize2(ms);
                byGasHumidity.Deserialize2(ms);
                byLamp_Vol.Deserialize2(ms);
                byLamp_Cur.Deserialize2(ms);
                // From here the four gas channels follow one pattern, repeated for channels 1 to
                // 4: raw reading, summed signal, calibrated concentration, signal value.
                byGas1Reading.Deserialize2(ms);
                byGas1Sig_CTS.Deserialize2(ms);
                byGas1Sig_P.Deserialize2(ms);
                byGas1Sig_V.Deserialize2(ms);
                byGas2Reading.Deserialize2(ms);
                byGas2Sig_CTS.Deserialize2(ms);
                byGas2Sig_P.Deserialize2(ms);
                byGas2Sig_V.Deserialize2(ms);
                byGas3Reading.Deserialize2(ms);
                byGas3Sig_CTS.Deserialize2(ms);
                byGas3Sig_P.Deserialize2(ms);
                byGas3Sig_V.Deserialize2(ms);
                byGas4Reading.Deserialize2(ms);
                byGas4Sig_CTS.Deserialize2(ms);
                byGas4Sig_P.Deserialize2(ms);
                byGas4Sig_V.Deserialize2(ms);
            }
        }

        public Datalog Clone()
        {
            // MemberwiseClone copies every field, Address included, into a new object without
            // running a constructor; it is shallow, so whether the clone shares the BigEndianInt
            // readings depends on whether BigEndianInt is a class or a struct.
            return MemberwiseClone() as Datalog;
        }

        /// <summary>
        /// One shared, undecoded instance: Address and Decoding are public, so a change made
        /// through any reference is seen by every caller that uses Default.
        /// </summary>
        public static Datalog Default = new Datalog();

        public int GetValue(string propertyName)
        {
            // Looks up a public instance property by exact, case-sensitive name, e.g.
            // GetValue("Gas1Sig_P") returns Gas1Sig_P. An unknown name makes GetProperty return
            // null and the call throw NullReferenceException, and the int unboxing throws
            // InvalidCastException for the uint properties DetectorTemp and LampTemp.
            return (int)this.GetType().GetProperty(propertyName).GetValue(this, null);
        }

        #region 实现Datalog的比较和判等方法
        /// <summary>
        /// 判断相等
        /// </summary>
        public static bool operator ==(Datalog dl1, Datalog dl2)
        {
            // The same reference, or null on both sides, counts as equal without reading any
            // field.
            if (ReferenceEquals(dl1, dl2))
            {
                return true;
            }
            // Exactly one null side is unequal; this check also keeps the field reads below from
            // dereferencing null.
            if (ReferenceEquals(dl1, null) || ReferenceEquals(dl2, null))
            {
                return false;
            }
            // Every property compared here is an int, so Math.Abs yields an int and "<
            // double.Epsilon" holds only for a difference of 0, making each test exact equality:
            // 100 and 101 differ by 1 and are unequal. A difference equal to int.MinValue makes
            // Math.Abs throw OverflowException.
            return dl1.Address == dl2.Address 
                && Math.Abs(dl1.Det_Temp - dl2.Det_Temp) < double.Epsilon
                && Math.Abs(dl1.IR_Temp - dl2.IR_Temp) < double.Epsilon
                && Math.Abs(dl1.AirPressure - dl2.AirPressure) < double.Epsilon
                && Math.Abs(dl1.GasPressure - dl2.GasPressure) < double.Epsilon
                && Math.Abs(dl1.GasTemp - dl2.GasTemp) < double.Epsilon
                && Math.Abs(dl1.GasHumidity - dl2.GasHumidity) < double.Epsilon
                && Math.Abs(dl1.Lamp_Vol - dl2.Lamp_Vol) < double.Epsilon
                && Math.Abs(dl1.Lamp_Cur - dl2.Lamp_Cur) < double.Epsilon
                && Math.Abs(dl1.Gas1_Reading - dl2.Gas1_Reading) < double.Epsilon
                && Math.Abs(dl1.Gas1_Sig - dl2.Gas1_Sig) < double.Epsilon
                && Math.Abs(dl1.Gas1Sig_P - dl2.Gas1Sig_P) < double.Epsilon
                && Math.Abs(dl1.Gas1Sig_V - dl2.Gas1Sig_V) < double.Epsilon
                && Math.Abs(dl1.Gas2_Reading - dl2.Gas2_Reading) < double.Epsilon
                && Math.Abs(dl1.Gas2_Sig - dl2.Gas2_Sig) < double.Epsilon
                && Math.Abs(dl1.Gas2Sig_P - dl2.Gas2Sig_P) < double.Epsilon
                && Math.Abs(dl1.Gas2Sig_V - dl2.Gas2Sig_V) < double.Epsilon
                && Math.Abs(dl1.Gas3_Reading - dl2.Gas3_Reading) < double.Epsilon
                && Math.Abs(dl1.Gas3_Sig - dl2.Gas3_Sig) < double.Epsilon
                && Math.Abs(dl1.Gas3Sig_P - dl2.Gas3Sig_P) < double.Epsilon
                && Math.Abs(dl1.Gas3Sig_V - dl2.Gas3Sig_V) < double.Epsilon
                && Math.Abs(dl1.Gas4_Reading - dl2.Gas4_Reading) < double.Epsilon
                && Math.Abs(dl1.Gas4_Sig - dl2.Gas4_Sig) < double.Epsilon
                && Math.Abs(dl1.Gas4Sig_P - dl2.Gas4Sig_P) < double.Epsilon
                && Math.Abs(dl1.Gas4Sig_V - dl2.Gas4Sig_V) < double.Epsilon;
        }

        /// <summary>
        /// 判断不等
        /// </summary>
        public static bool operator !=(Datalog dl1, Datalog dl2)
        {
            // Defined through == so the two operators always agree, including on null operands.
            return !(dl1 == dl2);
        }

        /// <summary>
        /// 判断相等
        /// </summary>
        public override bool Equals(object obj)
        {
            // as yields null for a null argument or for any object that is not a Datalog, and both
            // then compare unequal.
            var test = obj as Datalog;
            // This null test goes through the overloaded ==, whose ReferenceEquals checks return
            // true when test is null.
            if (test == null)
            { 
                return false; 
            }
            // Delegates to the operator so Equals and == compare Address and the same twenty-four
            // readings.
            return this == test; 
        }

        public override int GetHashCode()
        {
            // The same value for every instance stays consistent with ==, which compares Address
            // and readings that Decoding can change; hash-based collections then tell entries
            // apart only through Equals.
            return 0;
        }
        #endregion
    }
}
