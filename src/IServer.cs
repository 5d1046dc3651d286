/*
 * Lets services send messages to clients. In Server, a null client means the message is dropped.
 */
using System.Net;

namespace Ralnomex.AppConnect
{
    public interface IServer
    {
        void SendMessage(Message message, IPEndPoint client = null);
    }
}
