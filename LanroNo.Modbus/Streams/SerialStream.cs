using System;
using System.Diagnostics;
using System.IO.Ports;

namespace LanroNo.Modbus.Streams
{
    /// <summary>
    /// The bytes of a serial port. Nothing touches the port until the first write or read, since
    /// the caller may not have opened it.
    /// </summary>
    public class SerialStream
    {
        private readonly SerialPort port;

        public SerialStream(SerialPort port)
        {
            this.port = port;
        }

        /// <summary>Milliseconds that one Read waits for all its bytes.</summary>
        public int ReadTimeout { get; set; }

        /// <summary>Drops what a late reply left in the buffer, then sends the frame.</summary>
        public void Write(byte[] frame)
        {
            port.DiscardInBuffer();
            port.Write(frame, 0, frame.Length);
        }

        /// <summary>Up to count bytes: fewer when ReadTimeout passes first.</summary>
        public byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            Stopwatch clock = Stopwatch.StartNew();
            while (read < count && clock.ElapsedMilliseconds < ReadTimeout)
            {
                port.ReadTimeout = Math.Max(1, ReadTimeout - (int)clock.ElapsedMilliseconds);
                try
                {
                    read += port.Read(buffer, read, count - read);
                }
                catch (TimeoutException)
                {
                    break;
                }
            }
            Array.Resize(ref buffer, read);
            return buffer;
        }
    }
}
