/*
 * Checks Message on its own, with no network involved. It covers the JSON round trip and rejection
 * of broken JSON. It also covers how responses and errors point back to their request, and how
 * typed values are stored in Text and Data.
 */
using System.Collections.Generic;
using Xunit;

namespace Ralnomex.AppConnect.Tests
{
    public class MessageTests
    {
        [Fact]
        public void TravelsAsJsonAndRefusesBrokenJson()
        {
            var request = Message.CreateRequest("command", "device-info", new byte[] { 1, 2, 3 });

            var copy = Message.FromJson(request.ToJson()).Value;

            Assert.Equal(("command", (byte)MessageType.Request, request.Id, "device-info"), (copy.Service, copy.Type, copy.Id, copy.Text));
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.Data);
            // Broken JSON is expected to give null rather than throw.
            Assert.Null(Message.FromJson("{ not json"));
        }

        [Fact]
        public void AnswersAreTiedToTheirRequest()
        {
            var request = Message.CreateExtensionRequest("connect");

            // Both answers carry the request's Id as their RequestId. A reply to an
            // ExtensionRequest is typed ExtensionResponse, and an error carries the exception's
            // message as its Text.
            var response = request.CreateResponse("ok");
            var error = request.CreateError(new System.InvalidOperationException("broken"));

            Assert.Equal(((byte)MessageType.ExtensionResponse, request.Id), (response.Type, response.RequestId));
            Assert.Equal(((byte)MessageType.Error, request.Id, "broken"), (error.Type, error.RequestId, error.Text));
        }

        [Fact]
        public void CarriesJsonInTextAndData()
        {
            var message = Message.CreateRequest("device-profiles");

            message.SetJson(new List<int> { 1, 2 });
            message.SetData(new DeviceProfileInfo { Name = "phone", Dpi = 420 });

            Assert.Equal(new List<int> { 1, 2 }, message.GetJson<List<int>>());
            Assert.Equal(("phone", 420f), (message.GetData<DeviceProfileInfo>().Name, message.GetData<DeviceProfileInfo>().Dpi));
            // Setting null data is expected to leave Data null rather than holding serialized
            // null.
            message.SetData<string>(null);
            Assert.Null(message.Data);
            // A lone "{" is not valid JSON, and GetData<float> is expected to give the default 0
            // instead of throwing.
            message.Data = new byte[] { (byte)'{' };
            Assert.Equal(0f, message.GetData<float>());
        }
    }
}
