// Stand-in for GenericProtocol's ProtoServer<T> (not served by NuGet): a real TCP server.
// A frame is a 4-byte little-endian length, then that many bytes of UTF-8 JSON of T (Newtonsoft.Json).
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace GenericProtocol.Implementation
{
    public class ProtoServer<T>
    {
        public ProtoServer(IPAddress address, int port)
        {
            _listener = new TcpListener(address, port);
        }

        public event Action<IPEndPoint, T> ReceivedMessage;

        // Listens at once (a taken port throws) and accepts clients in the background; wait blocks until accepting ends.
        public void Start(bool wait)
        {
            _listener.Start();
            var accepting = Accept();
            if (wait)
            {
                accepting.Wait();
            }
        }

        public async Task Send(T message, IPEndPoint client)
        {
            if (!_clients.TryGetValue(client, out var stream))
            {
                return;
            }

            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            var frame = new byte[4 + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
            body.CopyTo(frame, 4);
            await stream.WriteAsync(frame);
        }

        private async Task Accept()
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                _ = Read(client);
            }
        }

        private async Task Read(TcpClient client)
        {
            var sender = (IPEndPoint)client.Client.RemoteEndPoint;
            var stream = client.GetStream();
            _clients[sender] = stream;
            try
            {
                var length = new byte[4];
                while (true)
                {
                    await stream.ReadExactlyAsync(length);
                    var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
                    await stream.ReadExactlyAsync(body);
                    ReceivedMessage?.Invoke(sender, JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(body)));
                }
            }
            catch (Exception)
            {
                // the client closed the connection or sent a broken frame: drop it
            }
            finally
            {
                _clients.TryRemove(sender, out _);
                client.Dispose();
            }
        }

        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<IPEndPoint, NetworkStream> _clients = new ConcurrentDictionary<IPEndPoint, NetworkStream>();
    }
}
