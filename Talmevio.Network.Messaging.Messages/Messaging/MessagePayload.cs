using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talmevio.Network.Messaging
{
    /// <summary>
    /// A message as it travels in JSON: the action's type name, an id and the named values. The
    /// receiver rebuilds the action by TypeName and reads each value back with GetValue.
    /// </summary>
    public class MessagePayload
    {
        public MessagePayload()
        {
        }

        public MessagePayload(Type actionType)
        {
            TypeName = $"{actionType.FullName}, {actionType.Assembly.GetName().Name}";
            MessageId = Guid.NewGuid().ToString();
        }

        public string TypeName { get; set; }

        public string MessageId { get; set; }

        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        public void AddProperty(string name, object value)
        {
            Properties[name] = value;
        }

        /// <summary>
        /// A missing key gives the type's default; a value that came through JSON is converted to T.
        /// </summary>
        public T GetValue<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
            {
                return default(T);
            }

            if (value is T typed)
            {
                return typed;
            }

            return (value as JToken ?? JToken.FromObject(value)).ToObject<T>();
        }
    }

    public class NotificationPayload : MessagePayload
    {
        public NotificationPayload()
        {
        }

        public NotificationPayload(Type actionType) : base(actionType)
        {
        }

        /// <summary>
        /// How long the notification may wait for delivery; zero means it does not expire.
        /// </summary>
        public TimeSpan TimeToLive { get; set; }
    }

    public class MethodPayload : MessagePayload
    {
        public MethodPayload()
        {
        }

        public MethodPayload(Type actionType) : base(actionType)
        {
            MethodName = actionType.Name;
        }

        public string MethodName { get; set; }
    }
}
