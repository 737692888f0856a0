/*
 * Two-state availability flag whose string conversion goes through MyBitConverter.
 */
using System.ComponentModel;

namespace BitMap.Protocol
{
    [TypeConverter(typeof(MyBitConverter))]
    public enum EnumAvailable
    {
        Available,
        Unavailable
    }
}
