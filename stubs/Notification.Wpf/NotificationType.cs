// Stand-in for Notification.Wpf's NotificationType: the kinds of notification shown.
namespace Notification.Wpf
{
    public enum NotificationType
    {
        Success,
        Error
    }
}
