/*
 * Callback type for IController.DatalogReceivedEvent, receiving one Datalog per call.
 */
namespace LanroNo.Protocol
{
    public delegate void DatalogReceivedEventHandler(Datalog data);
}
