// Stand-in for MvvmLight's Messenger: hands each sent message to the actions registered for its type (keeps recipients alive until unregistered).
namespace GalaSoft.MvvmLight.Messaging
{
    public class Messenger
    {
        private readonly List<(object Recipient, Type MessageType, Delegate Action)> _registrations = new();

        public static Messenger Default { get; } = new Messenger();

        public void Register<TMessage>(object recipient, Action<TMessage> action, bool keepTargetAlive = false)
        {
            lock (_registrations)
                _registrations.Add((recipient, typeof(TMessage), action));
        }

        // Returns the message, so that a caller can read what the recipients put into it.
        public TMessage Send<TMessage>(TMessage message)
        {
            List<Action<TMessage>> actions;
            lock (_registrations)
                actions = _registrations.Where(r => r.MessageType == typeof(TMessage))
                    .Select(r => (Action<TMessage>)r.Action).ToList();

            foreach (var action in actions)
                action(message);
            return message;
        }

        public void Unregister(object recipient)
        {
            lock (_registrations)
                _registrations.RemoveAll(r => r.Recipient == recipient);
        }

        public void Unregister<TMessage>(object recipient)
        {
            lock (_registrations)
                _registrations.RemoveAll(r => r.Recipient == recipient && r.MessageType == typeof(TMessage));
        }
    }
}
