/*
 * Contract for a message handler; the server routes a message to the service whose Id equals the
 * message's Service field.
 */
using System.Net;

namespace Ralnomex.AppConnect
{
    public interface IService
    {
        string Id { get; }

        void Start(IServer server);
        void ReceivedMessage(IServer server, IPEndPoint sender, Message message);
    }
}
