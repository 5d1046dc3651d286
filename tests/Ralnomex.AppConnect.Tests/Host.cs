/*
 * Runs the host's start-up once for the whole test assembly, as the example program does, and
 * gives tests a way to read what the host writes to the console. All console output goes into one
 * growing buffer. A test takes a Mark, sends requests, and then waits for text that appears after
 * that mark. Client speaks the length-prefixed JSON framing to AppConnect's port. Test
 * parallelization is off because every test shares this static state and this one output buffer.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Ralnomex.Hosting;
using Ralnomex.Qt.Core;
using Ralnomex.Qt.Gui;
using Ralnomex.Qt.Qml;
using Ralnomex.Qt.Quick;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralnomex.AppConnect.Tests
{
    // The host's part, as the example does it, started once; AppConnect runs on a free loopback port.
    internal static class Host
    {
        public static readonly QQuickWindow Window = new QQuickWindow { Width = 300, Height = 200 };
        public static readonly QObject Root = new QObject(null) { ObjectName = "root" };
        public static readonly QQmlApplicationEngine Engine;
        public static readonly int Port;
        private static readonly StringWriter Output = new StringWriter();

        static Host()
        {
            // The console is redirected before AppConnect starts, so the buffer catches its
            // start-up line too.
            Console.SetOut(TextWriter.Synchronized(Output));
            new QGuiApplication();
            QGuiApplication.MainWindow = Window;
            Engine = new QQmlApplicationEngine();
            Engine.RootObjects().Add(Root);
            QResource.RegisterResource("app", Encoding.UTF8.GetBytes("Item {}"), "/app");

            // Binding to port 0 lets the system choose a free port. The listener is stopped
            // straight away so AppConnect can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start(Port);
        }

        /// <summary>
        /// Builds a fresh service provider and runs every initialize service. ServerTests calls
        /// this a second time on a port that is already taken.
        /// </summary>
        public static void Start(int port)
        {
            var provider = new RalnomexAppBuilder().EnableAppConnect(port).Services.BuildServiceProvider();
            foreach (var service in provider.GetServices<IRalnomexInitializeService>())
            {
                service.Initialize(provider);
            }
        }

        /// <summary>
        /// Output only grows, so a mark is always a valid start for Since.
        /// </summary>
        public static int Mark()
        {
            return Since(0).Length;
        }

        public static string Since(int mark)
        {
            lock (Console.Out)
            {
                return Output.ToString().Substring(mark);
            }
        }

        // Waits until the console shows text after mark; returns the mark just past it.
        public static int WaitFor(string text, int mark = 0)
        {
            // Polls every 20 ms for up to 5 seconds, 250 tries in all. For example, with mark 10
            // and "ab" found at index 3 of Since(10), the result is 15.
            for (var waited = 0; waited < 5000; waited += 20)
            {
                var at = Since(mark).IndexOf(text, StringComparison.Ordinal);
                if (at >= 0)
                {
                    return mark + at + text.Length;
                }
                Thread.Sleep(20);
            }
            // The failure message includes everything after the mark, so a failing test shows what
            // the host printed instead.
            throw new Xunit.Sdk.XunitException($"No \"{text}\" in the output:\n{Since(mark)}");
        }
    }

    // A developer tool's side of the wire: 4-byte little-endian length, then UTF-8 JSON of a Message.
    internal sealed class Client : IDisposable
    {
        private readonly TcpClient _tcp = new TcpClient();

        public Client()
        {
            _tcp.Connect(IPAddress.Loopback, Host.Port);
            // With a 5-second timeout on reads, a reply that never comes makes Receive throw
            // instead of hanging the test run.
            _tcp.ReceiveTimeout = 5000;
        }

        public Message Send(string service, string text = null, string data = null, MessageType type = MessageType.Request)
        {
            // Each message gets a new Guid as its Id and no RequestId. The message is returned so
            // a test can match a reply's RequestId to it.
            var message = new Message(service, (byte)type, Guid.NewGuid().ToString(), null, text, data == null ? null : Encoding.UTF8.GetBytes(data));
            var body = Encoding.UTF8.GetBytes(message.ToJson());
            var length = new byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(length, body.Length);
            _tcp.GetStream().Write(length);
            _tcp.GetStream().Write(body);
            return message;
        }

        public Message Receive()
        {
            var length = new byte[4];
            _tcp.GetStream().ReadExactly(length);
            var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
            _tcp.GetStream().ReadExactly(body);
            // FromJson gives null for broken JSON, as MessageTests shows, and .Value then throws.
            return Message.FromJson(Encoding.UTF8.GetString(body)).Value;
        }

        public void Dispose()
        {
            _tcp.Dispose();
        }
    }
}
