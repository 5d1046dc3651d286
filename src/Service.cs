/*
 * Base class for AppConnect services: subclasses supply the Id and the message handler, and
 * inherit a Start that does nothing.
 */
using System.Net;

namespace Ralnomex.AppConnect
{
    public abstract class Service : IService
    {
        public abstract string Id { get; }

        public virtual void Start(IServer server)
        {
        }

        public abstract void ReceivedMessage(IServer server, IPEndPoint sender, Message message);
    }
}
