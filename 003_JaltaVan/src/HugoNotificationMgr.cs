using UnityEngine;
using SoldaTo;
using System;

public class HugoNotificationMgr : NotificationMgr<HugoNotificationMgr> {

    [Tooltip("When enabled, the app will create an extra local push notification on minimise that will fire in one minute for testing")]
    public bool debugNotification = false;

    /// <summary>
    /// In 24 hour format
    /// </summary>
    [Tooltip("In 24 hour format")]
    [HeaderAttribute("~ Idle Notification ~")]
    public int idleHour = 8;

    /// <summary>
    /// In 24 hour format
    /// </summary>
    public int idleMinute = 55;

    [SerializeField]
    [HeaderAttribute("~ Idle Notification ~")]
    private IdleNotificationData[] idleNotificationData;

    public delegate void AddNotifications(HugoNotificationCollection collection, int localTimeHour, int localTimeMinutes);

    /// <summary>
    /// Called after the idle notifications get created, allows for adding more localized messages that are context oriented
    /// </summary>
    public event AddNotifications OnIdleNotificationCreate;
    
    [Serializable]
    private class IdleNotificationData {
        [Tooltip("Days after idle to repeat the idle notification")]
        public int[] days;
        [UILocalisationAttribute]
        public string[] textIds;
    }

    /// <summary>
    /// In 24 hour format
    /// </summary>
    [Tooltip("In 24 hour format")]
    public int challengeHour = 20;

    /// <summary>
    /// Days after day 1 of being idel to repeat the daily challenge notification. NOTE it will always do it for day 0 and day 1
    /// </summary>
    [Tooltip("Days after day 1 of being idel to repeat the daily challenge notification. NOTE it will always do it for day 0 and day 1")]
    [HeaderAttribute("~ Daily Challenge Notification ~")]
    public int[] challengeDays = new int[] { 2, 3 };

    public int challengeMinute;

    [UILocalisation]
    public string[] dailyChallengeTextIds;

    protected override void Start() {
        base.Start();

        //Add a toggle to the debug menu
        MoonBug.AddToggle(-1, "Debug Local Notifications", debugNotification, (newState) => { debugNotification = newState; });

        //Add a callback so we know when the app gets paused
        GameController.Instance.PauseCallback += ApplicationPause;
    }

    protected override void CreateLocalNotifications() {
        Debug.Log("[LocalNotifications] Adding notifications");

        if (debugNotification)
        {
            // create a local notification that will fire in one minute
            DateTime time = DateTime.Now;
            int id = CreateUniqueNotificationId();
            CreateNotification("1 MINUTE TEST NOTIFICATION!", 0, DateTime.Now.Hour, DateTime.Now.Minute+1 + (DateTime.Now.Second>45 ? 1 : 0), CreateUniqueNotificationId());
            CreateNotification("2 MINUTE TEST NOTIFICATION!", 0, DateTime.Now.Hour, DateTime.Now.Minute + 2 + (DateTime.Now.Second > 45 ? 1 : 0), CreateUniqueNotificationId());
        }

        RandomTextSelector textSelector = new RandomTextSelector(dailyChallengeTextIds);

        //If their daily challenge isn't complete, score a notification for day 0 (Today)
        if (!LetterPickupManager.Instance.TodayComplete)
        {
            CreateNotification(textSelector.GetNextTextLocalised(), 0, challengeHour, challengeMinute, CreateUniqueNotificationId());
        }

        //Create a notification for day 1 (Tomorrow)
        CreateNotification(textSelector.GetNextTextLocalised(), 1, challengeHour, challengeMinute, CreateUniqueNotificationId());

        //Create a notification for each of the challenge days
        for (int i = 0; i < challengeDays.Length; i++) {
            if(challengeDays[i] <= 1) {
                Debug.LogError("[LocalNotifications] The data in LocalNotificationMgr should not have day 0 or day 1 included for Challenge days, as these are included by default.");
            }
            else {
                CreateNotification(textSelector.GetNextTextLocalised(), challengeDays[i], challengeHour, challengeMinute, CreateUniqueNotificationId());   
            }
        }

        //Create all of our idle messages
        CreateIdleMessages();
    }

    /// <summary>
    /// Create a set of daily messages that randomly increase the urgency and focus towards completing the daily
    /// </summary>
    private void CreateIdleMessages() {
        HugoNotificationCollection collection = new HugoNotificationCollection();

        //Cycle through our idle notification data
        for (int i = 0; i < idleNotificationData.Length; i++) {
            IdleNotificationData data = idleNotificationData[i];//cache it

            //Create a random text selector that will cycle through the options in our data
            RandomTextSelector textSelector = new RandomTextSelector(data.textIds);

            //Cycle through all of our days and create the notifications
            for (int j = 0; j < data.days.Length; j++) {
                //At the end we run through the collection and make the actual notifications
                collection.TryAdd(new HugoNotificationData()
                {
                    message = textSelector.GetNextTextLocalised(),
                    dayOffset = data.days[j],
                    priority = -1
                });
            }
        }

        //Call the callback, so that other scripts can add notifications if they want to
        if(OnIdleNotificationCreate != null)
            OnIdleNotificationCreate(collection, idleHour, idleMinute);

        //Actually create our notifications
        for (int i = 0; i < collection.Count; i++)
        {
            CreateNotification(collection[i].message, collection[i].dayOffset, idleHour, idleMinute, CreateUniqueNotificationId());
        }
    }
    
    [ContextMenu("Create Local Notifications")]
    public void DebugCreateLocalNotifications() {
        CreateLocalNotifications();
    }

    /// <summary>
    /// Cycles through a set of text ids and returns the next one, randomizes using the "Random_Shuffle" system
    /// </summary>
    public class RandomTextSelector {

        private string[] textIds;
        private int id;

        public RandomTextSelector(string[] pTextIds) {
            textIds = new string[pTextIds.Length];
            Array.Copy(pTextIds, textIds, pTextIds.Length);
            Random_Shuffle.Shuffle(textIds);
            this.id = 0;
        }

        public string GetNextTextId() {
            if(textIds.Length == 0) {
                return null;
            }

            if(id >= textIds.Length) {
                id = 0;
                Random_Shuffle.Shuffle(textIds);
            }

            return textIds[id++];
        }

        public string GetNextTextLocalised() {
            string textId = GetNextTextId();
            if(textId == null) {
                return null;
            }
            return LocalisationManager.Instance.GetLocalisation(textId);
        }
    }
}
