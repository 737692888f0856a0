/*
 * Request and reply layouts that StructConverter packs and unpacks field by field, so the field
 * order here is the byte order on the wire.
 */
using System.Runtime.InteropServices;
using LanroNo.Modbus.Converters;

namespace LanroNo.Modbus.DataTypes
{
    /// <summary>Read input registers.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RequestFunc04
    {
        public ushort firstRegisterAddress;
        public ushort numberOfRegisters;
    }

    /// <summary>Write single register.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RequestFunc06
    {
        public ushort registerAddress;
        public ushort value;
    }

    /// <summary>Write multiple registers.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RequestFunc10
    {
        public ushort firstRegisterAddress;
        public ushort numberOfRegisters;
        public byte numberOfByte;
        /// <summary>
        /// value has no MarshalAs size, so ToBytes writes every item it holds; numberOfByte and
        /// numberOfRegisters must be set to agree with it.
        /// </summary>
        public ushort[] value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ResponseFunc10
    {
        /// <summary>
        /// Marked Little so the address and count in the reply read as numbers, not in wire byte
        /// order.
        /// </summary>
        [Endian(Endianness.Little)]
        public ushort firstRegisterAddress;
        [Endian(Endianness.Little)]
        public ushort numberOfRegisters;
    }
}
