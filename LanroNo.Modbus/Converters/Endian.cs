using System;

namespace LanroNo.Modbus.Converters
{
    /// <summary>
    /// Byte order a response field is kept in. Modbus sends numbers big-endian; Little turns them
    /// into the host's number, Big keeps the bytes as they came.
    /// </summary>
    public enum Endianness
    {
        Little,
        Big
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EndianAttribute : Attribute
    {
        public EndianAttribute(Endianness endianness)
        {
            Endianness = endianness;
        }

        public Endianness Endianness { get; private set; }
    }
}
