using LanroNo.Modbus.Converters;

namespace LanroNo.Modbus
{
    /// <summary>A decoded reply.</summary>
    public class ModbusResponse<T>
    {
        public T Data { get; set; }
    }

    /// <summary>Requests to one station on the bus.</summary>
    public class ModbusRtuSession
    {
        private readonly ModbusProtocolImpl protocol;
        private readonly byte address;

        public ModbusRtuSession(ModbusProtocolImpl protocol, int address)
        {
            this.protocol = protocol;
            this.address = (byte)address;
        }

        /// <summary>
        /// Sends the request's fields and fills a T from the reply; null when the station does not
        /// answer in time.
        /// </summary>
        public ModbusResponse<T> SendRequest<T>(int function, object request)
        {
            byte[] reply = protocol.Transact(address, (byte)function, StructConverter.ToBytes(request), StructConverter.SizeOf(typeof(T)));
            return reply == null ? null : new ModbusResponse<T> { Data = StructConverter.FromBytes<T>(reply) };
        }
    }
}
