// Stand-in for Notification.Wpf's NotificationArea: a plain control where toasts would appear; it shows nothing.
using System.Windows.Controls;

namespace Notification.Wpf.Controls
{
    public class NotificationArea : Control
    {
    }
}
