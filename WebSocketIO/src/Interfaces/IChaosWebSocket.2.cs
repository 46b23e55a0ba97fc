/*
 * Contract for a socket component that can be started and stopped.
 */
using WebSocketSharp.Server;

namespace WebSocketIO.Interfaces
{
    public interface IChaosWebSocket
    {
        void Start();

        void Stop();

    }
}
