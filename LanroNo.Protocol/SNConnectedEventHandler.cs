/*
 * Callback type for IController.SNConnectedEvent, passing a BitMap.Protocol LarkMain and an int
 * address.
 */
using BitMap.Protocol;
namespace LanroNo.Protocol
{
    public delegate void SNConnectedEventHandler(LarkMain larkMain, int address);
    
}
