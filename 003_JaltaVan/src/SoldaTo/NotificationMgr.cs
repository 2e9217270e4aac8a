/*
 * Keeps a saved record of scheduled local notifications and handles registration with a
 * notification platform. Start builds the platform, loads the record from PlayerPrefs and then
 * clears everything, so a restart removes notifications left from a session that ended without a
 * pause. On pause, and only when registered, the subclass schedules messages through
 * CreateNotification. Each message goes to the platform and into the record, and the record is
 * then saved. Resuming clears everything again, and ids restart at zero with each clear.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using EvneDor.Localisation.Core;

namespace SoldaTo
{
    /// <summary>
    /// Generic singleton base; subclasses supply the message schedule by overriding
    /// CreateLocalNotifications.
    /// </summary>
    public abstract class NotificationMgr<T> : SingletonMonoBehaviour<T> where T : SingletonMonoBehaviour<T>
    {
        /// <summary>
        /// PlayerPrefs key under which LoadNotifications and SaveNotifications store the JSON list
        /// of pending notifications.
        /// </summary>
        readonly string kPlayerPrefsKey_Notifications = "com.brivaro.localnotifications.notifications";

        [Header("~ Push Notifications ~")]
        [SerializeField]
        private string[] m_GoogleCloudMessagingProjectIds;

        [Header("Internal")]
#pragma warning disable CS0649 // Field 'NotificationMgr<T>.pendingNotifications' is never assigned to, and will always have its default value null
        [SerializeField]
        private Notifications pendingNotifications;
#pragma warning restore CS0649 // Field 'NotificationMgr<T>.pendingNotifications' is never assigned to, and will always have its default value null
        /// <summary>
        /// Counter behind CreateUniqueNotificationId, reset to zero by ClearLocalNotifications.
        /// </summary>
        private int nextNotificationId = 0;

        private INotificationPlatform m_NotificationPlatform;

        /// <summary>
        /// Set true by RegisterForNotifications and false by Start and UnregisterForNotifications;
        /// while false, nothing is scheduled.
        /// </summary>
        public bool IsRegistered
        {
            get { return m_IsRegistered; }
            private set { m_IsRegistered = value; }
        }

#pragma warning disable CS0649 // Field 'NotificationMgr<T>.m_IsRegistered' is never assigned to, and will always have its default value false
        [SerializeField]
        private bool m_IsRegistered;
#pragma warning restore CS0649 // Field 'NotificationMgr<T>.m_IsRegistered' is never assigned to, and will always have its default value false

        protected virtual void Start()
        {
            IsRegistered = false;

            m_NotificationPlatform = new NotificationsGoogle(m_GoogleCloudMessagingProjectIds);

            if (m_NotificationPlatform != null)
            {
                MoonBug.Log("[NotificationMgr] Started with platform: " + m_NotificationPlatform.Name, logToConsole);
            }
            else
            {
                MoonBug.LogWarning("[NotificationMgr] Platform doesn't support notifications");
            }

            // load the existing notifications
            LoadNotifications();

            // need to clear everything here - mainly for the case when the app crashed and didn't get an OnApplicationPause event
            ClearLocalNotifications();
        }

        /// <summary>
        /// The platform is asked to register only while unregistered. The language code and time
        /// zone offset are sent on every call, so calling again after a language change updates
        /// them.
        /// </summary>
        public void RegisterForNotifications(AuthenticatedSelnoRelter pFuzzNetter, string pLocalisation2CharCode) {
            // Request query notification
            // If first time - this will actually do the registering part
            if(!IsRegistered && m_NotificationPlatform != null) {
                m_NotificationPlatform.RegisterForNotifications(pFuzzNetter);
            }

            // Send on the locale (this locale may be for language code changes in the settings)
            RegisterUserLocale registerUserLocale = new RegisterUserLocale();
            registerUserLocale.LanguageCode = pLocalisation2CharCode;
            // Local time minus UTC in milliseconds, for example 7,200,000 at UTC+2; it is negative
            // west of UTC.
            registerUserLocale.TimeZoneOffset = (long)(DateTime.Now - DateTime.UtcNow).TotalMilliseconds;
            pFuzzNetter.Send(registerUserLocale);

            IsRegistered = true;
            MoonBug.Log("[NotificationMgr] Registered for Notifications", logToConsole);
        }

        /// <summary>
        /// Platform unregistration is requested only while registered, but the flag is cleared in
        /// every case.
        /// </summary>
        public void UnregisterForNotifications()
        {
            if (IsRegistered && m_NotificationPlatform != null)
            {
                m_NotificationPlatform.UnregisterForNotifications();
            }

            IsRegistered = false;
            MoonBug.Log("[NotificationMgr] Unregistered for Notifications", logToConsole);
        }

        /// <summary>
        /// Scheduling happens only when the record is empty, so a quit after a pause that already
        /// scheduled doesn't add a second set.
        /// </summary>
        protected void OnApplicationQuit()
        {
            // NOTE - This can also be called when the iOS sign-in prompt opens (the app quits, then comes back)
            //        so it should NOT assume that we are actually closing
            if (!HasCreatedNotitifications())
            {
                CreateLocalNotificationsInternal();
            }
        }

        /// <summary>
        /// Pausing schedules the notifications and resuming cancels them all, so they exist only
        /// while the app is in the background.
        /// </summary>
        protected void ApplicationPause(bool isPaused)
        {
            if (isPaused)
                CreateLocalNotificationsInternal();
            else
                ClearLocalNotifications();
        }

        private bool HasCreatedNotitifications()
        {
            return pendingNotifications != null && pendingNotifications.notifications.Count > 0;
        }


        protected int CreateUniqueNotificationId()
        {
            return nextNotificationId++;
        }

        /// <summary>
        /// Cancels each recorded notification on the platform, empties the record, restarts ids at
        /// zero and saves the empty list so the next load starts clean.
        /// </summary>
        private void ClearLocalNotifications()
        {
            MoonBug.Log("[NotificationMgr] Clearing all notifications", logToConsole);

            if (pendingNotifications != null)
            {
                if (m_NotificationPlatform != null)
                {
                    m_NotificationPlatform.ClearLocalNotifications(pendingNotifications.notifications);
                }

                pendingNotifications.notifications.Clear();
            }

            nextNotificationId = 0;

            // remember to save (just to clear it out)
            SaveNotifications();
        }

        [ContextMenu("Create notifications")]
        private void Test()
        {
            ClearLocalNotifications();
            CreateLocalNotificationsInternal();
        }

        /// <summary>
        /// Saving after the subclass runs keeps the ids, so a later ClearLocalNotifications, even
        /// after a restart, can cancel them.
        /// </summary>
        private void CreateLocalNotificationsInternal()
        {
            // Go no further if we aren't registered for notifications
            if (!IsRegistered)
            {
                MoonBug.Log("[NotificationMgr] Skipping creation of Local Notifications as we aren't registered for notifications");
                return;
            }

            CreateLocalNotifications();

            // save it for later
            SaveNotifications();
        }

        protected abstract void CreateLocalNotifications();

        /// <summary>
        /// Measures the delay from the current local time of day to dayOffset days plus
        /// timeHours:timeMinutes. A target already past returns -1. Otherwise the notification is
        /// scheduled, added to the record even with no platform, and its id is returned; an id of
        /// -1 draws a fresh one.
        /// </summary>
        protected int CreateNotification(string message, int dayOffset, int timeHours, int timeMinutes, int notificationId = -1)
        {
            TimeSpan timeNow = new TimeSpan(0, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
            // TimeSpan accepts out-of-range parts, so minute 60 rolls into the next hour.
            TimeSpan time = new TimeSpan(dayOffset, timeHours, timeMinutes, 0);

            // Example: at 19:30:20, day 1 at 20:00 gives 1 day 0:29:40, while day 0 at 8:55 is
            // negative and skipped.
            TimeSpan timeDelta = time.Subtract(timeNow);

            if (timeDelta.TotalMilliseconds < 0.0)
            {
                MoonBug.Log("[NotificationMgr] Ignored message as it is in the past:" + dayOffset + "d " + timeHours + "h " + timeMinutes + "m Message:" + message, logToConsole);
                return -1;
            }

            // use our own id SYSTEM as it simplifies the testing on iOS
            // and means it doesn't matter which local notification gets removed first
            if (notificationId == -1)
            {
                notificationId = CreateUniqueNotificationId();
            }

            DateTime showTime = DateTime.Now + timeDelta;

            MoonBug.Log(string.Format("[NotificationMgr] Creating local notification ID:{0} for day:{1} hour:{2} minute:{3} will be shown at: {4:H:mm:ss zzz dd/MM/yy } with message: {5} ", notificationId, dayOffset, timeHours, timeMinutes, showTime, message), logToConsole);

            string defaultSoundResource = (m_NotificationPlatform != null) ? (m_NotificationPlatform.DefaultSoundResource) : (null);
            // The delay is truncated to whole minutes and raised to at least 1, so a 40-second
            // delta fires after one minute.
            NotificationData data = new NotificationData(notificationId, Mathf.Max(1, (int)(timeDelta.TotalMinutes)), message, Application.productName, defaultSoundResource);

            // this should only be null when our app is backgrounding whilst the plugin is opening
            // OR the platform isn't supported (UNITY EDITOR)
            if (m_NotificationPlatform != null)
            {
                m_NotificationPlatform.CreateLocalNotification(data);
            }

            // but should remember it on our side
            pendingNotifications.notifications.Add(data);
            return notificationId;
        }

        private bool logToConsole
        {
            get { return false; }
        }

        [ContextMenu("Load Notifications from PlayerPrefs")]
        private void LoadNotifications()
        {
            // A missing key returns the null default, which FromJSON turns into an empty list.
            string playerPrefsJSON = PlayerPrefs.GetString(kPlayerPrefsKey_Notifications, null);

            pendingNotifications = new Notifications();
            pendingNotifications.FromJSON(playerPrefsJSON);

            MoonBug.Log("[NotificationMgr] Loaded " + pendingNotifications.notifications.Count + " notifications", logToConsole);
        }

        /// <summary>
        /// Does nothing while the record is null; otherwise overwrites the stored string with the
        /// current list.
        /// </summary>
        private void SaveNotifications()
        {
            if (pendingNotifications != null)
            {
                string playerPrefsJSON = pendingNotifications.ToJSON();
                PlayerPrefs.SetString(kPlayerPrefsKey_Notifications, playerPrefsJSON);

                MoonBug.Log("[NotificationMgr] Saved " + pendingNotifications.notifications.Count + " notifications", logToConsole);
            }
        }

        [System.Serializable]
        class Notifications
        {
            public List<NotificationData> notifications = new List<NotificationData>();

            /// <summary>
            /// Each notification is serialised to its own JSON string first, so the stored value is
            /// a JSON array of strings.
            /// </summary>
            public string ToJSON()
            {
                List<string> allNotifications = new List<string>();
                for (int i = 0; i < notifications.Count; ++i)
                {
                    allNotifications.Add(notifications[i].ToJSON());
                }
                return Json.Serialize(allNotifications);
            }

            /// <summary>
            /// Expects the array-of-strings shape that ToJSON writes and parses each element back
            /// with NotificationData.FromJSON; null or empty input leaves an empty list.
            /// </summary>
            public void FromJSON(string json)
            {
                notifications = new List<NotificationData>();
                if (!string.IsNullOrEmpty(json))
                {
                    IList<object> allNotificationsByID = Json.Deserialize(json) as IList<object>;
                    for (int i = 0; i < allNotificationsByID.Count; ++i)
                    {
                        NotificationData data = new NotificationData();
                        data.FromJSON(allNotificationsByID[i].ToString());
                        notifications.Add(data);
                    }
                }
            }
        }
    }
}
