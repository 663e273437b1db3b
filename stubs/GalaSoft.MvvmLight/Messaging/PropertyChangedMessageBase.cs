// Stand-in for MvvmLight's PropertyChangedMessageBase: base of the messages telling that a property changed.
namespace GalaSoft.MvvmLight.Messaging
{
    public abstract class PropertyChangedMessageBase
    {
        /// <summary>
        /// Only this constructor exists here; MvvmLight's also takes no target, or only a
        /// propertyName.
        /// </summary>
        protected PropertyChangedMessageBase(object sender, object target, string propertyName)
        {
            Sender = sender;
            Target = target;
            PropertyName = propertyName;
        }

        public object Sender { get; }

        public object Target { get; }

        public string PropertyName { get; }
    }
}
