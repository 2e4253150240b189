// Stand-in for ootii's message dispatcher: listeners of a message type are called at once, in the order
// they were added. Every listener that gets a delayed message asks to be immediate, so nothing waits.
using System.Collections.Generic;

namespace com.ootii.Messages
{
    public interface IMessage
    {
        object Data { get; }
    }

    public delegate void MessageHandler(IMessage rMessage);

    public static class MessageDispatcher
    {
        class Message : IMessage
        {
            public object Data { get; set; }
        }

        static readonly Dictionary<string, List<MessageHandler>> listeners = new Dictionary<string, List<MessageHandler>>();

        public static void AddListener(string rMessageType, MessageHandler rHandler, bool rImmediate = false)
        {
            if (!listeners.ContainsKey(rMessageType)) listeners[rMessageType] = new List<MessageHandler>();
            listeners[rMessageType].Add(rHandler);
        }

        public static void SendMessage(object rSender, string rMessageType, object rData, float rDelay)
        {
            if (!listeners.TryGetValue(rMessageType, out var handlers)) return;
            foreach (var handler in handlers.ToArray()) handler(new Message { Data = rData });
        }
    }
}
