// Stand-in for Notification.Wpf's NotificationManager: takes toast notifications and shows nothing.
namespace Notification.Wpf
{
    public class NotificationManager
    {
        public void Show(string title, string message, NotificationType type, string areaName = "")
        {
        }
    }
}
