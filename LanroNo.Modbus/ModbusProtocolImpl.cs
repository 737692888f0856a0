/*
 * Builds a request frame with a CRC-16 trailer, sends it through SerialStream, and reads the reply
 * in two steps. The first step reads the address and function bytes. The second reads either a
 * three-byte exception body or the expected data plus CRC. The reply's CRC, address and function
 * are then checked in that order, and an exception reply becomes a ModbusException carrying its
 * code. A short read at either step returns null instead of throwing.
 */
using System;
using System.Linq;
using LanroNo.Modbus.Streams;

namespace LanroNo.Modbus
{
    /// <summary>Raised for an exception reply (function code with bit 7 set).</summary>
    public class ModbusException : Exception
    {
        public ModbusException(byte function, byte exceptionCode)
            : base(string.Format("Modbus exception {0} for function 0x{1:X2}", exceptionCode, function))
        {
            ExceptionCode = exceptionCode;
        }

        public byte ExceptionCode { get; private set; }
    }

    /// <summary>
    /// Modbus RTU framing: address, function, data, then the CRC-16/MODBUS low byte first.
    /// </summary>
    public class ModbusProtocolImpl
    {
        private readonly SerialStream stream;

        public ModbusProtocolImpl(SerialStream stream)
        {
            this.stream = stream;
        }

        static ushort Crc(byte[] bytes, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }

        static byte[] WithCrc(byte[] frame)
        {
            ushort crc = Crc(frame, frame.Length);
            // The low byte goes first, so a CRC of 0x1234 is appended as 0x34 then 0x12.
            return frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        static void CheckCrc(byte[] frame)
        {
            // The last two bytes are the received CRC, so only the bytes before them are summed.
            ushort crc = Crc(frame, frame.Length - 2);
            if (frame[frame.Length - 2] != (byte)crc || frame[frame.Length - 1] != (byte)(crc >> 8))
                throw new InvalidOperationException("Modbus reply with a bad CRC");
        }

        /// <summary>
        /// Sends one request and returns the replyLength data bytes that follow the function code
        /// in the reply, or null when no whole reply comes within the read timeout.
        /// </summary>
        public byte[] Transact(byte address, byte function, byte[] data, int replyLength)
        {
            stream.Write(WithCrc(new[] { address, function }.Concat(data).ToArray()));
            byte[] head = stream.Read(2);
            if (head.Length < 2)
                return null;
            // For function 3, an exception reply carries 0x83.
            bool exception = head[1] == (function | 0x80);
            // An exception body is one exception code plus two CRC bytes.
            byte[] rest = stream.Read(exception ? 3 : replyLength + 2);
            if (rest.Length < (exception ? 3 : replyLength + 2))
                return null;
            byte[] frame = head.Concat(rest).ToArray();
            // The CRC is checked first, so a corrupted header byte is reported as a bad CRC rather
            // than a wrong address or function.
            CheckCrc(frame);
            if (head[0] != address)
                throw new InvalidOperationException("Modbus reply from address " + head[0] + " instead of " + address);
            if (exception)
                throw new ModbusException(function, rest[0]);
            if (head[1] != function)
                throw new InvalidOperationException("Modbus reply for function " + head[1] + " instead of " + function);
            // This drops the two trailing CRC bytes.
            return rest.Take(replyLength).ToArray();
        }
    }
}
