// Stand-in for Notification.Wpf's NotificationConstants: nothing of it is called; it gives the Notification.Wpf.Constants namespace that files import.
namespace Notification.Wpf.Constants
{
    public static class NotificationConstants
    {
    }
}
