/*
 * Wraps one uint lookup value, given directly or parsed from text, and serializes it as four
 * big-endian bytes.
 */
namespace LanroNo.DataModel
{
    public class LookupNode
    {
        public uint Value { get; set; }
        /// <summary>
        /// uint.MaxValue is the same value the lookup tables use for unset cells.
        /// </summary>
        public static LookupNode DefaultLookupNode = new LookupNode(uint.MaxValue);
        public static LookupNode DefaultConcentrationNode = new LookupNode(0x0);

        public LookupNode()
        {
            this.Value = 0;
        }

        public LookupNode(uint data)
        {
            this.Value = data;
        }

        /// <summary>
        /// Text that is not a valid uint, including negative or too-large numbers, gives 0 instead
        /// of throwing.
        /// </summary>
        public LookupNode(string data)
        {
            uint tmpData;
            if (uint.TryParse(data, out tmpData))
            {
                this.Value = tmpData;
            }
            else
            {
                this.Value = 0;
            }
        }

        /// <summary>
        /// The most significant byte comes first; e.g. 0x01020304 gives {1, 2, 3, 4}.
        /// </summary>
        public byte[] ToBytes()
        {
            return new byte[] { (byte)(Value / 256 / 256 / 256),
                           (byte)(Value  / 256 / 256 % 256),
                           (byte)(Value / 256  % 256),
                           (byte)(Value  % 256)};
        }

        public override string ToString()
        {
            return string.Format("{0}", Value);
        }
    }
}
