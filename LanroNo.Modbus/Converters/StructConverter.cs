/*
 * Packs public and private instance fields of a struct into Modbus bytes and unpacks reply bytes
 * the same way. ToBytes writes numbers high byte first and spreads arrays item by item. SizeOf
 * gives the reply length a caller should wait for, and FromBytes walks the reply with a running
 * offset. The fields must match the wire order, and arrays in a reply type need a MarshalAs
 * SizeConst.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LanroNo.Modbus.Converters
{
    /// <summary>
    /// Turns request structs into the bytes of a Modbus PDU and reply bytes into response structs,
    /// field by field in declaration order.
    /// </summary>
    public static class StructConverter
    {
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            // Ordered by metadata token to follow declaration order, since GetFields does not
            // promise any order.
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.MetadataToken);
        }

        static int Width(Type type)
        {
            return type == typeof(byte) || type == typeof(sbyte) ? 1 : Marshal.SizeOf(type);
        }

        /// <summary>Every number big-endian, arrays item by item.</summary>
        public static byte[] ToBytes(object request)
        {
            MemoryStream ms = new MemoryStream();
            foreach (FieldInfo field in Fields(request.GetType()))
            {
                object value = field.GetValue(request);
                // Array items go out one after another with no length in front of them, so any
                // count the frame needs must be a field of its own.
                IEnumerable<object> items = value is Array ? ((Array)value).Cast<object>() : new[] { value };
                foreach (object item in items)
                {
                    byte[] bytes = item is byte ? new[] { (byte)item } : BigEndian(item);
                    ms.Write(bytes, 0, bytes.Length);
                }
            }
            return ms.ToArray();
        }

        static byte[] BigEndian(object number)
        {
            // short and int are cast to unsigned first so negative values keep their
            // two's-complement bits: (short)-2 becomes 0xFFFE and is sent as FF FE.
            ulong value = Convert.ToUInt64(number is short ? (ushort)(short)number : number is int ? (uint)(int)number : number);
            int width = Width(number.GetType());
            byte[] bytes = new byte[width];
            for (int i = 0; i < width; i++)
                bytes[i] = (byte)(value >> (8 * (width - 1 - i)));
            return bytes;
        }

        /// <summary>Bytes that a reply of this type takes; a byte array takes its SizeConst.</summary>
        public static int SizeOf(Type type)
        {
            // ResponseFunc10 gives 2 + 2 = 4 bytes; an array field counts SizeConst items, each of
            // its element's width.
            return Fields(type).Sum(f => f.FieldType.IsArray
                ? f.GetCustomAttribute<MarshalAsAttribute>().SizeConst * Width(f.FieldType.GetElementType())
                : Width(f.FieldType));
        }

        /// <summary>
        /// Fills a T from the reply bytes. A number marked Endian(Little) becomes the host's number;
        /// byte arrays and other numbers keep the bytes as sent.
        /// </summary>
        public static T FromBytes<T>(byte[] data)
        {
            object result = Activator.CreateInstance(typeof(T));
            int position = 0;
            foreach (FieldInfo field in Fields(typeof(T)))
            {
                if (field.FieldType.IsArray)
                {
                    byte[] bytes = new byte[field.GetCustomAttribute<MarshalAsAttribute>().SizeConst];
                    // A short reply fills only what it has, and the rest of the array stays zero.
                    Array.Copy(data, position, bytes, 0, Math.Min(bytes.Length, data.Length - position));
                    field.SetValue(result, bytes);
                    position += bytes.Length;
                    continue;
                }
                int width = Width(field.FieldType);
                byte[] raw = new byte[8];
                // The field's bytes go to the start of a zeroed 8-byte buffer. BitConverter then
                // reads that buffer in host order, and the high bytes are later cut off.
                Array.Copy(data, position, raw, 0, width);
                EndianAttribute endian = field.GetCustomAttribute<EndianAttribute>();
                // Reply bytes 12 34: reversed to 34 12, they read as 0x1234 on a little-endian
                // host. Without the attribute they read as 0x3412, which keeps the wire order in
                // memory.
                if (endian != null && endian.Endianness == Endianness.Little && BitConverter.IsLittleEndian)
                    Array.Reverse(raw, 0, width);
                field.SetValue(result, Narrow(BitConverter.ToUInt64(raw, 0), field.FieldType));
                position += width;
            }
            return (T)result;
        }

        static object Narrow(ulong value, Type type)
        {
            if (type == typeof(byte)) return (byte)value;
            if (type == typeof(short)) return (short)value;
            if (type == typeof(ushort)) return (ushort)value;
            if (type == typeof(int)) return (int)value;
            if (type == typeof(uint)) return (uint)value;
            // Any type not listed gets the ulong itself.
            return value;
        }
    }
}
