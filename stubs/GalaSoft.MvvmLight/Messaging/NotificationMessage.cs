// Stand-in for MvvmLight's NotificationMessage: a message carrying a notification string.
namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Unlike MvvmLight's, this does not derive from MessageBase.
    /// </summary>
    public class NotificationMessage
    {
        public NotificationMessage(string notification)
        {
            Notification = notification;
        }

        public string Notification { get; }
    }
}
