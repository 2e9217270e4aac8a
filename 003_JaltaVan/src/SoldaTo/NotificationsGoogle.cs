/*
 * The notification platform on Android devices. It keeps the local notifications scheduled
 * through it until they are cleared, and notes whether the device is registered for push
 * notifications with the given messaging project ids; with no device service to hand them to,
 * nothing is shown.
 */
using System.Collections.Generic;
using EvneDor;

namespace SoldaTo
{
    public class NotificationsGoogle : INotificationPlatform
    {
        private readonly string[] m_ProjectIds;
        private readonly List<NotificationData> m_Scheduled = new List<NotificationData>();
        private bool Registered { get; set; }

        public NotificationsGoogle(string[] pGcmProjectIds)
        {
            m_ProjectIds = pGcmProjectIds ?? new string[0];
        }

        public string Name
        {
            get { return "Google"; }
        }

        // No sound resource of its own: the device's default notification sound.
        public string DefaultSoundResource
        {
            get { return null; }
        }

        public void CreateLocalNotification(NotificationData pData)
        {
            m_Scheduled.RemoveAll(lData => lData.id == pData.id);
            m_Scheduled.Add(pData);
        }

        public void ClearLocalNotifications(List<NotificationData> pNotifications)
        {
            foreach (NotificationData lData in pNotifications)
            {
                m_Scheduled.RemoveAll(lScheduled => lScheduled.id == lData.id);
            }
        }

        public void RegisterForNotifications(AuthenticatedSelnoRelter pFuzzNetter)
        {
            Registered = m_ProjectIds.Length > 0 && pFuzzNetter != null;
        }

        public void UnregisterForNotifications()
        {
            Registered = false;
        }
    }
}
