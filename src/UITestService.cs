/*
 * Loads a UI test bundle pushed by a client and runs its test entry point. As in hot reload, the
 * payload is decrypted with a Cryptography instance keyed by the name and registered as a Qt
 * resource on the main thread. A new QML engine, with import paths for the test support files and
 * the bundle, then loads test_main.qml and creates its root object.
 */
using System;
using System.Net;
using System.Threading;
using Ralnomex.Qt.Core;
using Ralnomex.Qt.Qml;

namespace Ralnomex.AppConnect
{
    public class UITestService : Service
    {
        public override string Id => "uitest";

        public override void ReceivedMessage(IServer server, IPEndPoint sender, Message message)
        {
            var name = message.Text;
            var data = message.Data;
 
            if (!string.IsNullOrEmpty(name) && data != null)
            {
                Test(name, data);
            }
        }
        
        private void Test(string name, byte[] data)
        {
            if (data == null)
            {
                return;
            }

            // Drops the request while another test load holds the semaphore.
            if (_semaphore.CurrentCount == 0)
            {
                return;
            }

            using (var crypto = new Cryptography(name + ".crcc"))
            {
                data = crypto.Decrypt(data);
            }

            _semaphore.Wait();
            QCoreApplication.ExecuteInMainThread(() =>
            {
                try
                {
                    // The result is ignored, so the first load of a name, with nothing to
                    // unregister, still goes on.
                    QResource.UnregisterResource(name);

                    if (!QResource.RegisterResource(name, data, "/" + name))
                    {
                        Console.WriteLine("Not register " + name + "...");
                        return;
                    }

                    // Each test gets a fresh engine, separate from any engine the application
                    // already uses.
                    var engine = new QQmlEngine();

                    engine.AddImportPath("qrc:/ralnomex.uitest");
                    engine.AddImportPath($"qrc:/{name}");

                    using (var component = new QQmlComponent(engine, new QUrl("qrc:///uitest_bundle/test_main.qml", QUrl.ParsingMode.TolerantMode)))
                    {
                        // On load errors, each error is printed and nothing is created; the
                        // finally still releases the semaphore.
                        if (component.IsError)
                        {
                            foreach (var error in component.Errors())
                            {
                                Console.WriteLine($"{error}");
                            }
                            return;
                        }

                        var createdObject = component.Create();
                        Console.WriteLine("Object " + createdObject?.ObjectName);
                    }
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
