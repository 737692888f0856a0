using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

namespace BitMap.Protocol {

	/// <summary>
    /// 大端序4字节整数
	/// </summary>
    public class BigEndianInt : IBitMapWriter {

		#region 字段

        private uint uintData;
        private Int32 intData;
        private byte[] chData=new byte[4];
 		#endregion

		#region 构造函数
        /// <summary>
        /// BitConverter uses the machine's byte order, which is little-endian on x86.
        /// </summary>
        private BigEndianInt(uint iData ) {
            chData = BitConverter.GetBytes(iData);
            uintData = iData;
        }

        public BigEndianInt() {
            // All four bytes are 0xFF, the same in either byte order.
            BigUint = uint.MaxValue;
        }

		#endregion

		#region 属性

        public UInt32 BigUint
        {
            get {
                return uintData;
            }
            set {
                // chData holds the big-endian bytes, the order Serialize writes and Deserialize
                // reads.
                byte[] chDatatmp = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(chDatatmp);
                chData = chDatatmp;
                uintData = value;
            }
        }

        public int BigInt {
            get {
                // Only set by Deserialize2.
                return intData;
            }
        }

        public byte[] BigUint2Byte
        {
            get
            {
                return chData;
            }
        }

		#endregion

		#region 方法
        /// <summary>
        /// 输出到文本流
        /// </summary>
        /// <param name="sw"></param>
        public void WriteToStream(StreamWriter sw)
        {
            sw.WriteLine(ConstSetting.DUMPLINE, this.ToString());
        }

        public void WriteToXML(System.Xml.XmlWriter writer)
        {
            throw new NotSupportedException();
        }


        public void Serialize (Stream fs) {
            // Writes chData as stored: big-endian.
            fs.Write(chData, 0, chData.Length);
        }

        public void Deserialize(Stream fs) {
            ReadBytes(fs);
            // A copy is reversed so chData keeps the raw big-endian bytes; e.g. 00 00 01 02 gives
            // 258.
            byte[] chDatatmp = new byte[4];
            chData.CopyTo(chDatatmp, 0);
            Array.Reverse(chDatatmp);
            uintData = BitConverter.ToUInt32(chDatatmp, 0);
        }
        public void Deserialize2(Stream fs)
        {
            // Reads as Deserialize does, so chData keeps the big-endian bytes, and takes the same
            // bits as signed.
            Deserialize(fs);
            intData = (int)uintData;
        }

        /// <summary>
        /// Fills all four bytes of chData, however the stream splits them; a stream that ends
        /// first throws.
        /// </summary>
        private void ReadBytes(Stream fs)
        {
            for (int read = 0, n; read < chData.Length; read += n)
                if ((n = fs.Read(chData, read, chData.Length - read)) == 0)
                    throw new EndOfStreamException();
        }

        public byte[] ToBytes() {
            // Returns the internal array, so callers' changes affect this object.
            return chData;
        }

        public byte[] ToBinaryBytes() {
            return ToBytes();
        }
		#endregion
	}
}
