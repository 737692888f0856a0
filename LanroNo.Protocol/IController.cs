/*
 * Contract pairing Start and Stop with the SNConnectedEvent and DatalogReceivedEvent subscriber
 * events.
 */
namespace LanroNo.Protocol
{
    public interface IController
    {
        event SNConnectedEventHandler SNConnectedEvent;

        event DatalogReceivedEventHandler DatalogReceivedEvent;

        void Start();
        void Stop();
    }
}
