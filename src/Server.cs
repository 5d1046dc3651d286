/*
 * Wraps a generic-protocol server of Message values and routes each incoming message to a service
 * by Id. The static Start builds a server, registers the services and starts it. A received
 * message whose Service names a registered service is queued for that service's handler. Outgoing
 * messages go through a separate queue.
 */
using System.Collections.Generic;
using System.Net;
using System;

namespace Ralnomex.AppConnect
{
    using GenericProtocol.Implementation;
 
    public class Server : IServer
    {
        public static void Start(IPAddress address, int port, List<IService> services)
        {
            var server = new Server(address, port);

            foreach (var service in services)
            {
                server.AddService(service);
            }

            server.Start();
        }

        private Server(IPAddress address, int port)
        {
            _server = new ProtoServer<Message>(address, port);

            _server.ReceivedMessage += ReceivedMessage;
        }

        private void Start()
        {
            _server?.Start(false);
        }

        private void AddService(IService service)
        {
            // Keyed by Id, so a later service with the same Id replaces the earlier one.
            _services[service.Id] = service;
        }

        public void SendMessage(Message message, IPEndPoint client)
        {
            // Messages without a target endpoint are dropped.
            if (client == null)
            {
                return;
            }

            _sendMessageQueue.Enqueue(async () =>
            {
                if (_server != null)
                {
                    await _server.Send(message, client);
                }
            });
        }

        private void ReceivedMessage(IPEndPoint sender, Message message)
        {
            var service = message.Service;
            // Messages with no service name or an unknown one are ignored and get no reply.
            if (!string.IsNullOrEmpty(service))
            {
                if (_services.TryGetValue(service, out var serviceInstance))
                {
                    // The handler runs from the receive queue, not inside the protocol's receive
                    // event.
                    _receivedMessageQueue.Enqueue(() =>
                    {
                        serviceInstance.ReceivedMessage(this, sender, message);
                    });
                }
            }
        }

        private Dictionary<string, IService> _services = new Dictionary<string, IService>();

        private ProtoServer<Message> _server;

        private SerialQueue _receivedMessageQueue = new SerialQueue();
        private SerialQueue _sendMessageQueue = new SerialQueue();
    }
}
