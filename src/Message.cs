/*
 * Defines the AppConnect message envelope in two wire forms. One is a ZeroFormatter struct whose
 * Index attributes fix the binary field order. The other is a JSON form in which Data travels as
 * Base64 text. The factory methods give each new message a new GUID Id. Responses and errors keep
 * the request's Service and put the request's Id in RequestId, so the sender can pair them. The
 * Get and Set helpers carry JSON payloads, in Text directly or in Data as UTF-8 bytes.
 */
using System;
using Newtonsoft.Json;
using System.Text;
using ZeroFormatter;

namespace Ralnomex.AppConnect
{
    /// <summary>
    /// Stored as a byte in Message.Type, so these numeric values are what travels on the wire.
    /// </summary>
    public enum MessageType: byte
    {
        Request = 0,
        Response = 1,
        ExtensionRequest = 2,
        ExtensionResponse = 3,
        Error = 4
    }

    /// <summary>
    /// JSON shape used by FromJson and ToJson; Data holds the Base64 form of the byte payload.
    /// </summary>
    public class MessageJSON
    {
        public string Service { get; set; } = "";
        public byte Type { get; set; }
        public string Id { get; set; } = "";
        public string RequestId { get; set; }
        public string Text { get; set; }
        public string Data { get; set; }
    }

    [ZeroFormattable]
    public struct Message
    {
        public Message(string service, byte type, string id, string requestId = null, string text = null, byte[] data = null)
        {
            Service = service;
            Type = type;
            Id = id;
            RequestId = requestId;
            Text = text;
            Data = data;
        }

        /// <summary>
        /// These index values define the binary layout, so renumbering changes what peers decode.
        /// </summary>
        [Index(0)]
        public string Service { get; set; }
        [Index(1)]
        public byte Type { get; set; }
        [Index(2)]
        public string Id { get; set; }
        [Index(3)]
        public string RequestId { get; set; }
        [Index(4)]
        public string Text { get; set; }
        [Index(5)]
        public byte[] Data { get; set; }

        /// <summary>
        /// Returns null, after logging, for malformed JSON or invalid Base64. It also returns null
        /// for input that deserializes to null.
        /// </summary>
        public static Message? FromJson(string json)
        {
            try
            {
                var messageData = JsonConvert.DeserializeObject<MessageJSON>(json);

                if (messageData == null)
                {
                    return null;
                }

                // A missing or empty Data string becomes a null array, so an empty byte array does
                // not survive a JSON round trip.
                var data = !string.IsNullOrEmpty(messageData.Data) ? Convert.FromBase64String(messageData.Data) : null;

                return new Message(messageData.Service, messageData.Type, messageData.Id, messageData.RequestId, messageData.Text, data);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error parsing JSON: " + e.Message);
            }
            return null;
        }
        public string ToJson()
        {
            var messageData = new MessageJSON()
            {
                Service = Service,
                Type = Type,
                Id = Id,
                RequestId = RequestId,
                Text = Text,
                Data = Data != null && Data.Length > 0 ? Convert.ToBase64String(Data) : null
            };
            return JsonConvert.SerializeObject(messageData);
        }

        public static Message CreateRequest(string service, string text = null, byte[] data = null)
        {
            return new Message(service, (byte)MessageType.Request, Guid.NewGuid().ToString(), null, text, data);
        }

        public static Message CreateExtensionRequest(string service, string text = null, byte[] data = null)
        {
            return new Message(service, (byte)MessageType.ExtensionRequest, Guid.NewGuid().ToString(), null, text, data);
        }

        public Message CreateResponse(string text = null, byte[] data = null)
        {
            // An extension request gets an extension response; every other type, including a
            // response or an error, gets a plain Response. Example: replying to an
            // ExtensionRequest with Id "a" yields Type 3 with RequestId "a".
            return new Message(Service, Type == (byte)MessageType.ExtensionRequest ? (byte)MessageType.ExtensionResponse : (byte)MessageType.Response, Guid.NewGuid().ToString(), Id, text, data);
        }

        public Message CreateError(string text = null, byte[] data = null)
        {
            return new Message(Service, (byte)MessageType.Error, Guid.NewGuid().ToString(), Id, text, data);
        }

        public Message CreateError(Exception exception)
        {
            return CreateError(exception.Message, null);
        }

        /// <summary>
        /// Returns default(T) when Text is null, empty or unparsable; parse errors are only logged.
        /// </summary>
        public T GetJson<T>()
        {
            if (!string.IsNullOrEmpty(Text))
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(Text);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error parsing JSON: " + e.Message);
                }
            }
            return default;
        }

        /// <summary>
        /// A null argument leaves Text unchanged. Because Message is a struct, this method and
        /// SetData change only the variable they are called on.
        /// </summary>
        public void SetJson<T>(T data)
        {
            if (data != null)
            {
                Text = JsonConvert.SerializeObject(data);
            }
        }

        /// <summary>
        /// Data must hold UTF-8 JSON: for float, the bytes of "1.5" give 1.5. Null Data or bad JSON
        /// give default(T).
        /// </summary>
        public T GetData<T>()
        {
            if (Data != null)
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Data));
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error parsing data: " + e.Message);
                }
            }
            return default;
        }

        /// <summary>
        /// Unlike SetJson, a null argument clears Data.
        /// </summary>
        public void SetData<T>(T data)
        {
            if (data != null)
            {
                var text = JsonConvert.SerializeObject(data);
                Data = string.IsNullOrEmpty(text) ? null : Encoding.UTF8.GetBytes(text);
            }
            else
            {
                Data = null;
            }
        }
    }
}
