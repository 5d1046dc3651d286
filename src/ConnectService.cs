/*
 * Answers every "connect" message with a fixed acknowledgement, sent back to the sender as a
 * response whose RequestId is the request's Id.
 */
using System.Net;

namespace Ralnomex.AppConnect
{
    public class ConnectService : Service
    {
        public override string Id => "connect";

        public override void ReceivedMessage(IServer server, IPEndPoint sender, Message message)
        {
            var response = message.CreateResponse("Server received your message");

            server.SendMessage(response, sender);
        }
    }
}
