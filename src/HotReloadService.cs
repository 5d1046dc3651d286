/*
 * Replaces a named Qt resource bundle with new content pushed by a client, then reloads the
 * application. The payload is decrypted with a Cryptography instance keyed by the bundle name.
 * Then, on the main thread, the old resource is unregistered, the new bytes are registered under
 * "/" plus the name, and the application is reloaded.
 */
using System;
using System.Net;
using System.Threading;
using Ralnomex.Qt.Core;

namespace Ralnomex.AppConnect
{
    public class HotReloadService : Service
    {
        public override string Id => "hotreload";

        public override void ReceivedMessage(IServer server, IPEndPoint sender, Message message)
        {
            var name = message.Text;
            var data = message.Data;
 
            if (!string.IsNullOrEmpty(name) && data != null)
            {
                Reload(name, data);
            }
        }

        private void Reload(string name, byte[] data)
        {
            var application = QCoreApplication.Instance;
            if (application == null)
            {
                return;
            }

            // While a reload holds the semaphore, a new request is dropped, not queued.
            if (_semaphore.CurrentCount == 0)
            {
                return;
            }

            using (var crypto = new Cryptography(name + ".crcc"))
            {
                data = crypto.Decrypt(data);
            }

            // Taken before dispatch and released in the finally on the main thread, so it is
            // released even when unregistering or registering fails and returns early.
            _semaphore.Wait();
            QCoreApplication.ExecuteInMainThread(() =>
            {
                try
                {
                    // If the old bundle cannot be unregistered, the new one is not registered and
                    // no reload happens.
                    if (!QResource.UnregisterResource(name))
                    {
                        Console.WriteLine("Not unregister " + name + "...");
                        return;
                    }

                    if (!QResource.RegisterResource(name, data, "/" + name))
                    {
                        Console.WriteLine("Not register " + name + "...");
                        return;
                    }

                    application.Reload();
                }
                finally
                {
                    _semaphore.Release();
                }

            }, DispatchPriority.HighPriority);
        }

        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
    }
}
