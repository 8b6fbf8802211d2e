using System.Text;
using Newtonsoft.Json;

namespace Talmevio.Network.Messaging
{
    /// <summary>
    /// A method action's answer: a status code and a payload sent back as JSON.
    /// </summary>
    public class MethodActionResult
    {
        public MethodActionResult(int code, object payload)
        {
            Code = code;
            Payload = payload;
        }

        public int Code { get; }

        public object Payload { get; }

        public byte[] GetPayloadAsJsonData()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Payload));
        }
    }
}
