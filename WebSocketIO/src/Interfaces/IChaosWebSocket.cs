/*
 * Declares a two-method contract for starting and stopping a component.
 */
namespace WebSocketIO.Interfaces
{
    public interface IChaosWebSocket
    {
        void Start();
        void Stop();
    }
}
