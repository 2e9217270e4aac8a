/*
 * Runs the weekly token hunt: it builds rewards and a start-sorted hunt list from the "WeeklyHunt"
 * config entry and picks the hunt with the latest start that has already passed as m_ActiveHunt. A
 * saved hunt stored in user settings under kSettingsKey takes its place while no hunt is active.
 * Tokens collected on the track raise the active week's Progress, and completed weeks are paid out
 * through the mystery box rewards page before being marked collected. m_ActiveHunt, m_SortedHunts,
 * m_RewardDict and m_ServerDataUpdatePending are shared by every path. Config updates only set a
 * flag, which Update acts on while the main menu is the top screen. Saving happens only in menu,
 * intro and result states, and idle notifications are built on request from the notification
 * manager.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WeeklyHunt
{
    public class WeeklyHuntMgr : SingletonMonoBehaviour<WeeklyHuntMgr>, IPickupSelectionDelegate
    {
        [Header("Toast UI Data")]
        [SerializeField] private string m_ToastTokenSpriteName;

        [SerializeField] private AudioPoolClip m_ToastWeekCompleteSfx;

        [Header("Reward UI Data")]
        [SerializeField] private RewardUIData m_RewardDataCoin;
        [SerializeField] private RewardUIData m_RewardDataGem;
        [SerializeField] private RewardUIData m_RewardDataStartBoost;
        [SerializeField] private RewardUIData m_RewardDataScoreBoost;

        // Notifications
        [SerializeField, Header("Notifications")]
        private int m_MaxHuntNotifications = 3;

        /// <summary>
        /// Raised once per token that is added to the active week's progress, before any completion
        /// toast is queued.
        /// </summary>
        public event System.Action OnTokenPickup;

        /// <summary>
        /// Set by the config update callback and consumed by Update while the main menu is showing.
        /// LoadServerHuntData clears it on entry, even when it then fails.
        /// </summary>
        private bool m_ServerDataUpdatePending = false;
        /// <summary>
        /// Rewards keyed by identifier. The first reward with a given identifier wins and later
        /// duplicates are logged and dropped; hunts built from server data resolve their rewards
        /// through this dictionary.
        /// </summary>
        private Dictionary<string, Reward> m_RewardDict;
        /// <summary>
        /// Ascending by start time, because LoadServerHuntData drops any hunt whose start is
        /// earlier than the one before it; CheckForNewHunt and the notification code rely on this
        /// order.
        /// </summary>
        private List<Hunt> m_SortedHunts = new List<Hunt>();
        private Hunt m_ActiveHunt;
        public Hunt ActiveHunt { get { return m_ActiveHunt; } }

        public HuntWeek FindActiveHuntWeek()
        {
            if (m_ActiveHunt != null)
            {
                return m_ActiveHunt.GetActiveWeek();
            }
            return null;
        }

        /// <summary>
        /// If the config is already loaded, hunts are built immediately. Otherwise the first load
        /// happens only after OnValuesUpdated sets the pending flag and Update later sees the main
        /// menu on top.
        /// </summary>
        public void Start()
        {
            if (SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.IsLoaded)
            {
                OnServerDataAvailable();
            }

            SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.OnValuesUpdated += () =>
            {
                m_ServerDataUpdatePending = true;
            };

            if (SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance == null)
            {
                Debug.LogError("Expected PlaceholderPickupMgr to be created at this point. Change Script execution order of the normal PickupManager so it's Start() is before this one.", gameObject);
            }
            // Registering as the pickup delegate lets BlockPickupPlacement veto HuntToken
            // placement. The PickupManager callback is what turns collected tokens into progress.
            SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance.AddPickupDelegate(this);
            SingletonMonoBehaviour<PickupManager>.Instance.AddPickupEventDelegate(ePickups.HuntToken, OnPickupInTrack);

            ValidateRewardUIData();

            // load server values for starting run
            SingletonMonoBehaviour<User>.Instance.OnCloudDataDownloaded += OnCloudDataDownloaded;
            SingletonMonoBehaviour<HugoNotificationMgr>.Instance.OnIdleNotificationCreate += CreateIdleNotifications;
        }

        /// <summary>
        /// Starts from the whole-day difference between the target's local calendar date and
        /// today's local date, then moves it by one day so the notification lands after a start or
        /// before an end. Example: an end target of 20:00 local two days ahead with a 21:00
        /// notification gives 2, then 1, because 21:00 on that day would already be too late.
        /// </summary>
        private int CalculateNotificationDayOffset(bool lIsStartTime, System.DateTime lTargetUTC, int lNotifHourLocal, int lNotifMinutesLocal)
        {
            System.DateTime lTargetLocal = lTargetUTC.ToLocalTime();
            System.DateTime lEventTimeLocal = new System.DateTime(lTargetLocal.Year, lTargetLocal.Month, lTargetLocal.Day, lNotifHourLocal, lNotifMinutesLocal, 0);

            int lOffset = (int)(new System.DateTime(lTargetLocal.Year, lTargetLocal.Month, lTargetLocal.Day) - new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day)).TotalDays;
            if (lIsStartTime)// e.g. hunt starts at 01:00, Adding notification at 02:00. Happens today! 
            {
                if ((lEventTimeLocal < lTargetLocal))// e.g. hunt starts at 19:00, Adding notification at 02:00. Happens tomorrow
                {
                    lOffset++;
                }
            }
            else
            {
                if ((lEventTimeLocal > lTargetLocal))// e.g. hunt ends at 22:00, Adding notification at 22:00. Is already too late
                {
                    lOffset--;//previous day
                }
            }
            return lOffset;
        }

        private void CreateIdleNotifications(HugoNotificationCollection lNotifications, int lNotifHourLocal, int lNotifMinutesLocal)
        {
            // Three groups of requests go to TryAdd: the ending active week at priority 1, pending
            // weeks of the active hunt at priority 0, and hunts starting after the active hunt
            // ends at priority 0.
            HuntWeek lActiveWeek = FindActiveHuntWeek();
            System.DateTime lTodayUTC = new System.DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
            System.DateTime lTomorrowUTC = lTodayUTC.AddDays(1);

            int lNotifTimeOfDay = (lNotifHourLocal * 60) + lNotifMinutesLocal;

            // PRIORITY 1/AMBER - ENDING WEEK
            if (lActiveWeek != null && !lActiveWeek.IsComplete && lActiveWeek.Progress >= 1)
            {
                int lDayOffset = CalculateNotificationDayOffset(false, lActiveWeek.EndDateUTC.AddHours(-2.0), lNotifHourLocal, lNotifMinutesLocal);
                if (lDayOffset >= 0)
                {
                    lNotifications.TryAdd(new HugoNotificationData()
                    {
                        message = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_Notification_Ending),
                        dayOffset = lDayOffset,
                        priority = 1
                    });
                }
            }

            // PRIORITY 0/GREEN - NEW WEEK
            if (ActiveHunt != null)
            {
                for (int i = 0; i < m_ActiveHunt.NumWeeks; i++)
                {
                    HuntWeek lActiveHuntWeek = m_ActiveHunt.GetWeek(i);
                    if (lActiveHuntWeek.Activity == HuntWeek.eActivity.Pending)
                    {
                        // create notification for this week start

                        // INT datediff offset
                        int lDayOffset = CalculateNotificationDayOffset(true, lActiveHuntWeek.StartDateUTC, lNotifHourLocal, lNotifMinutesLocal);
                        LocalisationEnum lMessage = LocalisationEnum.Hunt_NewWeek;
                        // The last week of the hunt uses the final-week message instead of the
                        // generic new-week one.
                        if (i == m_ActiveHunt.NumWeeks - 1)
                        {
                            lMessage = LocalisationEnum.Hunt_FinalWeek;
                        }
                        lNotifications.TryAdd(new HugoNotificationData()
                        {
                            message = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lMessage),
                            dayOffset = lDayOffset,
                            priority = 0
                        });
                    }
                }
            }

            // PRIORITY 0/GREEN - UPCOMING HUNTS
            int lHuntsAdded = 0;
            for (int i = 0; i < m_SortedHunts.Count; i++)
            {
                // With no active hunt every loaded hunt qualifies; otherwise only hunts that start
                // after the active hunt's end do.
                if (ActiveHunt == null || m_SortedHunts[i].StartDateUTC > ActiveHunt.EndDateUTC)
                {
                    Hunt lHunt = m_SortedHunts[i];

                    int lHuntStartDateOffset = CalculateNotificationDayOffset(true, lHunt.StartDateUTC, lNotifHourLocal, lNotifMinutesLocal);


                    lNotifications.TryAdd(new HugoNotificationData()
                    {
                        message = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_NewWeek),
                        dayOffset = lHuntStartDateOffset,
                        priority = 0
                    });

                    if (lHuntsAdded >= m_MaxHuntNotifications)
                    {
                        break;
                    }
                    lHuntsAdded++;
                }
            }
        }

        private void OnCloudDataDownloaded()
        {
            MoonBug.Log("[WeeklyHunt] OnCloudDataDownloaded Abandoning existing hunt");
            // Dropping the in-memory hunt makes LoadServerHuntData reload the saved hunt, which
            // the cloud download may have replaced, instead of keeping stale local progress.
            m_ActiveHunt = null;
            LoadServerHuntData();
        }

        private void ValidateRewardUIData()
        {
        }

        private void OnServerDataAvailable()
        {
            LoadServerHuntData();
        }

        /// <summary>
        /// Only logs problems and never removes hunts. It checks that each start is not earlier
        /// than Hunt.kMinimumStartTimeUTC and not earlier than the previous hunt's EndDateUTC. On
        /// the first pass the previous end is DateTime(0), so the overlap check cannot fire before
        /// lPreviousHunt is set.
        /// </summary>
        private void ValidateHuntData()
        {
            System.DateTime lPreviousHuntEndDateLocal = new System.DateTime(0);
            Hunt lPreviousHunt = null;
            for (int i = 0; i < m_SortedHunts.Count; i++)
            {
                if (m_SortedHunts[i].StartDateUTC < Hunt.kMinimumStartTimeUTC)
                {
                    Debug.LogError("[WeeklyHunt] Did not expect a start date before " + Hunt.kMinimumStartTimeUTC + " when this feature did not exist. Is the timestamp on the server data in seconds instead of milliseconds? Hunt:" + m_SortedHunts[i].Name);
                }

                if (m_SortedHunts[i].StartDateUTC < lPreviousHuntEndDateLocal)
                {
                    Debug.LogError("[WeeklyHunt] Did not expect hunts to overlap. Fix in server data. Hunt:" + m_SortedHunts[i].Name + " and Hunt:" + lPreviousHunt.Name);
                }
                lPreviousHuntEndDateLocal = m_SortedHunts[i].EndDateUTC;
                lPreviousHunt = m_SortedHunts[i];
            }
        }

        /// <summary>
        /// Selects the hunt with the latest StartDateUTC not after now; the &gt;= makes ties go to
        /// the later index. End dates are ignored, so an ended hunt stays selected until a later
        /// one starts. Example: starts at days 0, 28 and 56 with now at day 40 select index 1.
        /// </summary>
        private void CheckForNewHunt()
        {
            int lSelectedIndex = -1;
            System.DateTime lLastStart = new System.DateTime(0);
            for (int i = 0; i < m_SortedHunts.Count; i++)//assumed to be sorted already
            {
                if (m_SortedHunts[i].StartDateUTC <= System.DateTime.UtcNow && m_SortedHunts[i].StartDateUTC >= lLastStart)
                {
                    lSelectedIndex = i;
                    lLastStart = m_SortedHunts[i].StartDateUTC;
                }
            }

            if (lSelectedIndex != -1)
            {
                bool lBrandNewHunt = false;
                Hunt lSelectedHunt = m_SortedHunts[lSelectedIndex];
                // Hunts are compared by Name, so a freshly loaded server copy of the current hunt
                // does not replace the active instance, which holds the saved progress.
                if (m_ActiveHunt == null || (m_ActiveHunt.Name != lSelectedHunt.Name))//ended or new hunt
                {
                    lBrandNewHunt = true;
                }

                if (lBrandNewHunt)
                {
                    HuntWeek lCachedOldWeek = null;
                    if (m_ActiveHunt != null)
                    {
                        if (!m_ActiveHunt.CollectedAllCompletedWeeks())
                        {
                            MoonBug.Log("[WeeklyHunt] Ending hunt with uncollected prizes");
                        }
                        lCachedOldWeek = m_ActiveHunt.GetActiveWeek();
                    }

                    MoonBug.Log("[WeeklyHunt] New hunt started!");
                    m_ActiveHunt = lSelectedHunt;
                    m_ActiveHunt.UpdateActiveWeek();
                
                    HuntWeek lCachedNewWeek = m_ActiveHunt.GetActiveWeek();
                    // When a different hunt takes over, the old active week's state moves into the
                    // new active week. A completed old week fills the new target; otherwise
                    // progress is clamped to it, so 7 tokens against a new target of 5 become 5.
                    if(lCachedNewWeek != null && lCachedOldWeek != null)//overriding a nearly completed Hunt progress
                    {
                        MoonBug.Log("[WeeklyHunt] New hunt week overrides currently active hunt week, maintaining progress of: " + lCachedOldWeek.Progress);
                        if (lCachedOldWeek.IsComplete)
                        {
                            lCachedNewWeek.Progress = lCachedNewWeek.Reward.TargetTokens;
                        }
                        else
                        {
                            lCachedNewWeek.Progress = Mathf.Clamp(lCachedOldWeek.Progress, 0, lCachedNewWeek.Reward.TargetTokens);
                        }
                        lCachedNewWeek.NotifiedOfStart = lCachedOldWeek.NotifiedOfStart;
                        lCachedNewWeek.RewardCollected = lCachedOldWeek.RewardCollected;
                    }
                }
            }
        }

        /// <summary>
        /// Rewards must be built before hunts, because each Hunt is constructed against
        /// m_RewardDict. The config value must be a dictionary with "Rewards" and "Hunts" lists,
        /// and any other shape makes the casts below throw.
        /// </summary>
        [ContextMenu("Load Server Hunt Data")]
        public void LoadServerHuntData()
        {
            m_ServerDataUpdatePending = false;
            if (!SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.IsLoaded)
            {
                Debug.LogError("[WeeklyHuntMgr] Expected HTR2GlobalConfig to be loaded to load server data.");
                return;
            }

            object lData;
            if (!SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.TryGetConfigValue("WeeklyHunt", out lData))
            {
                Debug.LogError("[WeeklyHuntMgr] Expected WeeklyHunt in server data.");
                return;
            }

            m_RewardDict = new Dictionary<string, Reward>();
            var lPlainDictionary = (Dictionary<string, object>)lData;
            List<object> lRewards = (List<object>)lPlainDictionary["Rewards"];
            for (int i = 0; i < lRewards.Count; i++)
            {
                var lRewardServerData = RewardServerData.CreateFromJson(lRewards[i]);
                if (!m_RewardDict.ContainsKey(lRewardServerData.Identifier))
                {
                    m_RewardDict[lRewardServerData.Identifier] = new Reward(lRewardServerData);
                }
                else
                {
                    Debug.LogError("[WeeklyHunt] Data error, non-unique Reward identifier ignored: " + lRewardServerData.Identifier);
                }
            }

            m_SortedHunts = new List<Hunt>();
            List<object> lHunts = (List<object>)lPlainDictionary["Hunts"];
            long lPrevious = 0;
            for (int i = 0; i < lHunts.Count; i++)
            {
                var lHuntServerData = HuntServerData.CreateFromJson(lHunts[i]);
                // A hunt whose start is earlier than the previous accepted one is skipped, while
                // equal starts are allowed. This is what keeps m_SortedHunts in ascending order.
                if (lHuntServerData.StartDateUTC < lPrevious)
                {
                    Debug.LogError("[WeeklyHunt] Expected Hunts already sorted by start date! But found:" + lHuntServerData.Name + " out of order. Ignoring it!");
                    continue;
                }
                lPrevious = lHuntServerData.StartDateUTC;

                Hunt lHunt = new Hunt(lHuntServerData, m_RewardDict, i == 0);
                System.Text.StringBuilder lSB = new System.Text.StringBuilder(string.Format("[WeeklyHunt] Found hunt at index:{0} that starts (localTime):{1} and ends:{2}", i, lHunt.StartDateUTC.ToLocalTime(), lHunt.EndDateUTC.ToLocalTime()));
                for (int j = 0; j < lHunt.NumWeeks; j++)
                {
                    var lWeek = lHunt.GetWeek(j);
                    lSB.Append(string.Format("\n Week:{0} (LocalTime) Starts:{1} Ends:{2}", j, lWeek.StartDateUTC.ToLocalTime(), lWeek.EndDateUTC.ToLocalTime()));
                }
                m_SortedHunts.Add(lHunt);
            }

            ValidateHuntData();

            // The saved hunt is restored only when nothing is active; CheckForNewHunt then decides
            // whether a newer server hunt replaces it.
            if (m_ActiveHunt == null)
            {
                LoadLocalActiveHunt();
            }

            CheckForNewHunt();
        }

        /// <summary>
        /// Reads the JSON saved under kSettingsKey and rebuilds the hunt against m_RewardDict, so
        /// it must run after rewards are loaded. A missing or empty setting clears the active hunt.
        /// A saved hunt whose start is still in the future is ignored and leaves m_ActiveHunt
        /// unchanged.
        /// </summary>
        [ContextMenu("Load Local")]
        private void LoadLocalActiveHunt()
        {
            string hi;
            if (SingletonMonoBehaviour<User>.Instance.GetSetting(kSettingsKey, out hi) && !string.IsNullOrEmpty(hi))
            {
                var lData = MiniJSON.Json.Deserialize(hi);
                var lLoadedHunt = Hunt.CreateFromJSONObject(lData, m_RewardDict); 
                if (lLoadedHunt.StartDateUTC < System.DateTime.UtcNow)
                {
                    m_ActiveHunt = lLoadedHunt;
                    m_ActiveHunt.UpdateActiveWeek();
                }
                else
                {
                    Debug.LogError("[WeeklyHunt] Saved hunt has been ignored because it's start date is in the future. Hunt:" + lLoadedHunt.Name + " StartDate(Local):" + lLoadedHunt.StartDateUTC.ToLocalTime());
                }
            }
            else
            {
                m_ActiveHunt = null;
            }
        }

        /// <summary>
        /// Serialises the active hunt with MiniJSON and writes it through SetSettingCloud under the
        /// same key LoadLocalActiveHunt reads. With no active hunt nothing is written, so the
        /// previous save stays.
        /// </summary>
        [ContextMenu("Save to Local")]
        private void SaveLocalActiveHunt()
        {
            if (m_ActiveHunt != null)
            {
                var lJSON = MiniJSON.Json.Serialize(m_ActiveHunt.ToJSONObject(true));
                SingletonMonoBehaviour<User>.Instance.SetSettingCloud(kSettingsKey, lJSON);
            }
        }

        /// <summary>
        /// Adds a token only while the active week exists and is incomplete, so extra tokens after
        /// completion are ignored. The toast is queued on the token after which the week reports
        /// complete.
        /// </summary>
        [ContextMenu("Pickup Token")]
        private void OnTokenPickedUpInternal()
        {
            if (m_ActiveHunt != null)
            {
                var lWeek = m_ActiveHunt.GetActiveWeek();
                if (lWeek != null && !lWeek.IsComplete)
                {
                    lWeek.Progress++;
                    if (OnTokenPickup != null)
                    {
                        OnTokenPickup();
                    }

                    if (lWeek.IsComplete)
                    {
                        SingletonMonoBehaviour<ToastManager>.Instance.QueueToast(ToastMessageData.CreateMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Hunt_FinishedHuntBrief), m_ToastTokenSpriteName, null, m_ToastWeekCompleteSfx, null, lWeek.Reward.TargetTokens, lWeek.Progress));
                    }
                }
            }
        }

        private void UpdateActiveWeek()
        {
            if (m_ActiveHunt != null)
            {
                if (m_ActiveHunt.UpdateActiveWeek()) // changed
                {
                }
            }
        }

        private void OnPickupInTrack(ePickups pPickup, bool pNewState)
        {
            // Only a change to the picked-up state counts; a false new state adds no progress.
            if (pNewState)
            {
                OnTokenPickedUpInternal();
            }
        }

        [ContextMenu("Clear Active Hunt")]
        private void DebugClearActiveHunt()
        {
            m_ActiveHunt = null;
            // Writing an empty string, rather than removing the key, is enough because
            // LoadLocalActiveHunt treats an empty setting as no saved hunt.
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud(kSettingsKey, string.Empty);
        }

        [ContextMenu("Complete Week")]
        public void DebugCompleteCurrentWeek()
        {
            if (m_ActiveHunt != null)
            {
                var lWeek = m_ActiveHunt.GetActiveWeek();
                if (lWeek != null)
                {
                    while (lWeek.Progress < lWeek.Reward.TargetTokens)
                    {
                        OnTokenPickedUpInternal();
                    }
                }
            }
        }

        [ContextMenu("Mark Hunt Weeks as Uncollected")]
        public void DebugMarkWeeksAsUncollected()
        {
            if (m_ActiveHunt != null)
            {
                for (int i = 0; i < m_ActiveHunt.NumWeeks; i++)
                {
                    m_ActiveHunt.GetWeek(i).RewardCollected = false;
                }
            }
        }

        /// <summary>
        /// Fixed reward types become a specific Tier1, default-style prize of the reward's Amount.
        /// A mystery box reward draws a random prize from the tier named in TypeParams. The week is
        /// not marked collected here: that happens in the callback the rewards page is given, and
        /// an unknown type yields no prize and leaves the week uncollected.
        /// </summary>
        public void CollectReward(HuntWeek lWeek)
        {
            MysteryBox.PrizeInstance lPrize = null;
            switch (lWeek.Reward.Type)
            {
                case eRewardType.Coins:
                    lPrize = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.SpecificPrize(MysteryBox.ePrizeType.Coin, lWeek.Reward.Amount, MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Default);
                    break;
                case eRewardType.Gems:
                    lPrize = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.SpecificPrize(MysteryBox.ePrizeType.Gem, lWeek.Reward.Amount, MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Default);
                    break;
                case eRewardType.StartBoost:
                    lPrize = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.SpecificPrize(MysteryBox.ePrizeType.StartBoost, lWeek.Reward.Amount, MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Default);
                    break;
                case eRewardType.ScoreBoost:
                    lPrize = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.SpecificPrize(MysteryBox.ePrizeType.ScoreBoost, lWeek.Reward.Amount, MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Default);
                    break;
                case eRewardType.MysteryBox:
                    {
                        MysteryBox.EMysteryBoxType lBoxType;
                        MysteryBox.EMysteryBoxStyle lBoxStyle;
                        TryGetMysteryBoxType(lWeek.Reward.TypeParams, out lBoxType, out lBoxStyle);
                        lPrize = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.RandomPrize(lBoxType, lBoxStyle);
                    }
                    break;
                default:
                    Debug.LogError("[WeeklyHunt] Unimplemented reward type. No reward given: " + lWeek.Reward.Type);
                    break;
            }

            if (lPrize != null)
            {
                // Play an all-encompasing sound for all the rewards
                Pickup lHuntPickup = SingletonMonoBehaviour<PickupManager>.Instance.GetPickup(ePickups.HuntToken);
                // The callback runs MarkWeekAsRewarded, and the HuntToken pickup sound is handed
                // over as the sound played for the reward.
                UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(lPrize,delegate()
                {
                    MarkWeekAsRewarded( lWeek );
                }, lWeek.Reward.Type != eRewardType.MysteryBox, lHuntPickup.m_AudioOnPickedUp.GetClip());  
               

                // Show the MysteryBox UI
                UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
            }
        }

        /// <summary>
        /// Saves right after setting RewardCollected so the collected state reaches cloud settings.
        /// It then counts collected weeks across the whole hunt for analytics. Example: in a
        /// four-week hunt where weeks 1, 2 and 4 are already collected, collecting index 2 logs
        /// "Hunt Week Completed 3" with Completed = 4, and then the all-weeks event.
        /// </summary>
        private void MarkWeekAsRewarded( HuntWeek lWeek )
        {
            // Mark the reward as being collected
            lWeek.RewardCollected = true;
            SaveLocalActiveHunt();

            // analytics
            int lWeekIndex          = lWeek.ParentHunt.GetWeekIndex( lWeek );
            int lTotalWeeksComplete = 0;
            for( int i = 0; i < lWeek.ParentHunt.NumWeeks; i++ )
            {
                if(lWeek.ParentHunt.GetWeek( i ).RewardCollected )
                {
                    lTotalWeeksComplete++;
                }
            }

            // Analytics logging
            MetricsManager.LogEventWithParameters( $"Hunt Week Completed {lWeekIndex + 1}",
            new Dictionary<string, string>( )
            {
                { "Hunt", lWeek.ParentHunt.Name}
            });

            MetricsManager.LogEventWithParameters( "Hunt Week Completed",
            new Dictionary<string, string>( )
            {
                { "Hunt", lWeek.ParentHunt.Name},
                { "Week", (lWeekIndex + 1).ToString( ) },
                { "Completed", lTotalWeeksComplete.ToString()},
                { "Total Completed Ever", SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("WeeklyHunt.WeeksCompleteEver",1).ToString()}
            });

            if(lTotalWeeksComplete == lWeek.ParentHunt.NumWeeks )
            {
                MetricsManager.LogEvent( "All Hunt Weeks Completed" );
            }
        }


        /// <summary>
        /// The style is always Default. A TypeParams string that does not parse falls back to Tier1
        /// with an error log, and the false result is not checked by either caller, so both carry
        /// on with Tier1.
        /// </summary>
        bool TryGetMysteryBoxType(string lRewardTypeParams, out MysteryBox.EMysteryBoxType lMysteryBoxType,out MysteryBox.EMysteryBoxStyle lMysteryBoxStyle)
        {
            lMysteryBoxStyle = MysteryBox.EMysteryBoxStyle.Default;//Hunt Style currently enforced as default
            if (EnumExtensions.TryParse(lRewardTypeParams, out lMysteryBoxType))
            {
                return true;
            }

            lMysteryBoxType = MysteryBox.EMysteryBoxType.Tier1;
            Debug.LogError("[WeeklyHunt] Unknown MysteryBox Type in prize data:" + lRewardTypeParams + " Defaulting to:"+ lMysteryBoxType);
            return false;
        }

        /// <summary>
        /// Shared by the load, save and debug clear paths; changing it makes any previously saved
        /// hunt unreachable.
        /// </summary>
        public const string kSettingsKey = "WeeklyHunt.ActiveHunt.v2";

        public bool BlockPickupPlacement(ePickups lPickup)
        {
            // Only HuntToken placement is ever vetoed. With no active week it is always blocked,
            // so tokens do not spawn between hunts or weeks.
            if (lPickup == ePickups.HuntToken)
            {
                HuntWeek lActiveWeek = FindActiveHuntWeek();
                if (lActiveWeek != null)
                {
                    return lActiveWeek.IsComplete; //tokens past the current week goal cannot be placed
                }
                return true;
            }

            return false;
        }

        public void Update()
        {
            // Saving waits for MainMenu, Intro or Result states, and only when the hunt reports
            // pending changes, so progress picked up mid-run is written after the run.
            switch (GameController.Instance.state)
            {
                case GameController.State.MainMenu:
                case GameController.State.Intro:
                case GameController.State.Result:
                    if (m_ActiveHunt != null && m_ActiveHunt.IsSavePending())
                    {
                        SaveLocalActiveHunt();
                    }
                    break;
            }

            // Reloading server data and switching weeks or hunts happens only while the main menu
            // is the top screen, so the active hunt never changes during a run.
            if (UIScreen.TopScreen != null && UIScreen.TopScreen == UISingletonScreen<MainMenuScreen>.Instance)
            {
                if (m_ServerDataUpdatePending)
                {
                    LoadServerHuntData();
                }
                UpdateActiveWeek();
                if (m_ActiveHunt != null)
                {
                    // A null active week means the current hunt has no running week, so
                    // CheckForNewHunt looks for a newer hunt that has already started.
                    if (m_ActiveHunt.GetActiveWeek() == null)
                    {
                        CheckForNewHunt();
                    }
                }
            }
        }

        public RewardUIData GetRewardUIData(Reward lReward)
        {
            // Coin, gem and boost rewards return the instances configured in the inspector. A
            // mystery box builds a new RewardUIData from the box's UI data each call, leaving
            // SpriteNameMultiple unset. Any other type returns null.
            switch (lReward.Type)
            {
                case eRewardType.Coins:
                    return m_RewardDataCoin;
                case eRewardType.Gems:
                    return m_RewardDataGem;
                case eRewardType.StartBoost:
                    return m_RewardDataStartBoost;
                case eRewardType.ScoreBoost:
                    return m_RewardDataScoreBoost;
                case eRewardType.MysteryBox:
                    {
                        MysteryBox.EMysteryBoxType lBoxType;
                        MysteryBox.EMysteryBoxStyle lBoxStyle;
                        TryGetMysteryBoxType(lReward.TypeParams, out lBoxType, out lBoxStyle);
                        var lBoxUIData = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.GetBoxUIData(lBoxType, lBoxStyle);
                        return new RewardUIData()
                        {
                            LocalisedNameSingular = lBoxUIData.localisedNameSingular,
                            LocalisedNamePlural = lBoxUIData.localisedNamePlural,
                            SpriteNameSingle = lBoxUIData.spriteName
                        };
                    }
                default:
                    return null;
            }
        }
    }

    [System.Serializable]
    public class RewardUIData
    {
        [UILocalisation]
        public string LocalisedNameSingular;

        [UILocalisation]
        public string LocalisedNamePlural;

        public string SpriteNameSingle;
        public string SpriteNameMultiple;

        /// <summary>
        /// Both sprite names must resolve to an atlas through UI.Instance.FindSpriteAtlas; the
        /// first one that does not makes the check return false.
        /// </summary>
        public bool ValidateSpritesExist()
        {
            if (UI.Instance.FindSpriteAtlas(SpriteNameSingle) == null)
            {
                return false;
            }
            if (UI.Instance.FindSpriteAtlas(SpriteNameMultiple) == null)
            {
                return false;
            }
            return true;
        }
    }
}
