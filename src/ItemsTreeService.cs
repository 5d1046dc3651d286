/*
 * Starts and stops the items tree for one client, always on the Qt main thread. "start" replaces
 * any previous root wrapper, keeps a weak reference to the server and the sender's endpoint, and
 * at once sends an "ItemsTreeData" request to that sender. "stop" disposes the wrapper and forgets
 * the client. Other texts are ignored.
 */
using Ralnomex.Qt.Core;
using System;
using System.Net;

namespace Ralnomex.AppConnect
{
    public class ItemsTreeService : Service
    {
        public override string Id => "itemsTree";

        public override void ReceivedMessage(IServer server, IPEndPoint sender, Message message)
        {
            switch (message.Text)
            {
                case "start":
                    Start(server, sender);
                    break;
                case "stop":
                    Stop();
                    break;
            }
        }

        private void Start(IServer server, IPEndPoint sender)
        {
            QCoreApplication.ExecuteInMainThread(() =>
            {
                // Disposing first removes the old event filter, so repeated starts do not stack
                // filters on the root.
                _root?.Dispose();
                _root = ItemsTreeItem.GetRoot();
                // Without a root object, nothing new is stored or sent; a later "start" can try
                // again.
                if (_root == null)
                {
                    Console.WriteLine("Items tree not started!!!");
                    return;
                }
                Console.WriteLine("Items tree started...");

                _server = new WeakReference<IServer>(server);
                _sender = sender;
                Update();

            }, DispatchPriority.HighPriority);
        }

        private void Stop()
        {
            QCoreApplication.ExecuteInMainThread(() =>
            {
                _root?.Dispose();
                _server = null;
                _sender = null;
                _root = null;

                Console.WriteLine("Items tree stopped...");

            }, DispatchPriority.HighPriority);
        }

        /// <summary>
        /// Sends only while the server is still alive. A null _sender makes Server drop the
        /// message.
        /// </summary>
        private void Update()
        {
            if (_server != null && _server.TryGetTarget(out var server))
            {
                var message = Message.CreateRequest(Id, "ItemsTreeData");

                server.SendMessage(message, _sender);
            }
        }

        private WeakReference<IServer> _server;
        private IPEndPoint _sender;
        private ItemsTreeItem _root;
    }
}
