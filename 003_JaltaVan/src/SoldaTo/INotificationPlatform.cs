/*
 * A device platform's notification service: schedules and clears local notifications, and
 * registers the device for push notifications from the game's server.
 */
using System.Collections.Generic;
using EvneDor;

namespace SoldaTo
{
    public interface INotificationPlatform
    {
        string Name { get; }

        string DefaultSoundResource { get; }

        void CreateLocalNotification(NotificationData pData);

        void ClearLocalNotifications(List<NotificationData> pNotifications);

        void RegisterForNotifications(AuthenticatedSelnoRelter pFuzzNetter);

        void UnregisterForNotifications();
    }
}
