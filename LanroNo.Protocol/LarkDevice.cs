using BitMap.Protocol;

namespace LanroNo.Protocol
{
    /// <summary>
    /// A sensor found on the bus: its serial number, station address, whether it is polled, and
    /// the header map it answered with.
    /// </summary>
    public class LarkDevice
    {
        public string SerialNumber { get; set; }
        public int Address { get; set; }
        public bool IsChosen { get; set; }
        public LarkMain DeviceInfo { get; set; }
    }
}
