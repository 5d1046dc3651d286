/*
 * Checks the server itself: where it starts, how it falls back to the next port, the connect
 * service's replies, and the order of handling.
 */
using System;
using Xunit;

namespace Ralnomex.AppConnect.Tests
{
    public class ServerTests
    {
        [Fact]
        public void StartsOnThePortAndTakesTheNextOneWhenItIsTaken()
        {
            // With no mark, the search covers all output since Host started, which includes the
            // first start-up line.
            var mark = Host.WaitFor($"AppConnect started on port {Host.Port}...");

            // The port is already taken by the first start, so this second start is expected to
            // move to the next port.
            Host.Start(Host.Port);

            Host.WaitFor($"AppConnect started on port {Host.Port + 1}...", mark);
        }

        [Fact]
        public void ConnectAnswersARequestAndAnExtensionRequest()
        {
            using var client = new Client();

            var request = client.Send("connect", "hello");
            var response = client.Receive();
            Assert.Equal((byte)MessageType.Response, response.Type);
            Assert.Equal(request.Id, response.RequestId);
            // A Request to connect is answered with a Response that carries the request's Id and a
            // fixed text.
            Assert.Equal("Server received your message", response.Text);

            var extension = client.Send("connect", type: MessageType.ExtensionRequest);
            response = client.Receive();
            Assert.Equal((byte)MessageType.ExtensionResponse, response.Type);
            Assert.Equal(extension.Id, response.RequestId);
        }

        [Fact]
        public void DropsAnUnknownServiceAndHandlesMessagesInOrder()
        {
            using var client = new Client();
            var mark = Host.Mark();

            // The unknown service gets no reply. So the first reply to arrive must be connect's,
            // and no reply is waiting that would have to be skipped.
            client.Send("unknown", "first");
            client.Send("device-profiles", "one");
            client.Send("device-profiles", "two");
            client.Send("device-profiles", "three");
            var request = client.Send("connect");

            Assert.Equal(request.Id, client.Receive().RequestId);
            // Each WaitFor starts at the previous match, so this passes only if the three commands
            // are logged in the order they were sent.
            mark = Host.WaitFor("Not implemented command one", mark);
            mark = Host.WaitFor("Not implemented command two", mark);
            Host.WaitFor("Not implemented command three", mark);
        }
    }
}
