/*
 * Wraps a ushort temperature value, given directly or parsed from text, and serializes it as two
 * big-endian bytes.
 */
namespace LanroNo.DataModel
{
    public class Temp
    {
        public static Temp DefaultTemp = new Temp(27300);//为了防止采集的温度为0报错，采用27300的默认值

        public ushort Value { get; set; }

        public Temp()
        {
            this.Value = 0;
        }

        public Temp(ushort data)
        {
            this.Value = data;
        }

        /// <summary>
        /// Text that is not a valid ushort, including negative values or values above 65535, gives
        /// 0.
        /// </summary>
        public Temp(string data)
        {
            ushort tmpData;
            if (ushort.TryParse(data, out tmpData))
            {
                this.Value = tmpData;
            }
            else
            {
                this.Value = 0;
            }
        }

        /// <summary>
        /// The high byte comes first; e.g. 0x1234 gives {0x12, 0x34}.
        /// </summary>
        public byte[] ToBytes()
        {
            return new byte[] { (byte)( Value / 256) , (byte)( Value % 256)};
        }

        public override string ToString()
        {
            return string.Format("{0}", Value);
        }
    }
}
