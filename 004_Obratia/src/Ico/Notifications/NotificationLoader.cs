/*
 * Registers a MessageBoxNotification with the shared NotificationManager as the
 * IDialogNotification, so dialog requests appear as WPF message boxes.
 */
using Obratia.Outrun.Utilities.Notifications;
using Obratia.Soa.Application.Notifications;

namespace Obratia.Ico.Notifications
{
    public static class NotificationLoader
    {
        public static void LoadNotifications()
        {
            NotificationManager.Instance.AddNotification<IDialogNotification>(new MessageBoxNotification());
        }
    }
}
