/*
 * Models a multi-week hunt as an ordered array of HuntWeek objects, each with its own reward and
 * date window. Server data builds the weeks back to back, seven days apart, while saved JSON
 * restores them with their stored progress. UpdateActiveWeek recomputes each week's activity from
 * the current UTC time. GetActiveWeek, GetActiveWeekIndex and IsActive read only that stored
 * activity, so they reflect the last update call. IsSavePending gathers the week-level save flags,
 * and serialising with lMarkAsSaved clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;

namespace WeeklyHunt
{
    public class Hunt
    {

        private long m_StartDateUTC;
        private HuntWeek[] m_Weeks;
        private Hunt() { } //JSON Constructor.

        public Hunt(HuntServerData lServerData, Dictionary<string, Reward> lRewardDict, bool lInfiniteStart)
        {
            Name = lServerData.Name;

            // Subtracts the gap between the local and UTC clock readings from the converted start;
            // on a device two hours ahead of UTC, two hours come off.
            DateTime HuntDay1Start = FuzzNetTime.EpochToDateTime(lServerData.StartDateUTC, false) - (DateTime.Now - DateTime.UtcNow);

            m_Weeks = new HuntWeek[lServerData.Prizes.Length];
            for(int i = 0; i < lServerData.Prizes.Length; i++)
            {
                Reward hWeeklyReward = null;
                if(!lRewardDict.TryGetValue(lServerData.Prizes[i], out hWeeklyReward))
                {
                    // The do-while advances randomIndex+1 times and lands on the entry at that
                    // position: a random index of 2 moves three times and picks the third entry.
                    int randomIndex = UnityEngine.Random.Range(0, lRewardDict.Count);
                    var iter = lRewardDict.GetEnumerator();
                    do { iter.MoveNext(); }
                    while(--randomIndex >= 0);
                    hWeeklyReward = iter.Current.Value;

                    UnityEngine.Debug.LogError(string.Format("Unexpected Reward identifier for HuntWeek. Hunt Week {0}. PrizeIdentifier:{1}. Picking Random Reward:{2}", i, lServerData.Prizes[i], hWeeklyReward.Identifier));
                }
                // Week i spans days 7*i to 7*(i+1) from the first day, so week 2 runs from day 14
                // up to day 21.
                DateTime weekEndDate = HuntDay1Start.AddDays(7*(i+1));
                // With lInfiniteStart, the first week starts at the fixed minimum time instead, so
                // it counts as current from then until its normal end date.
                if(i == 0 && lInfiniteStart)
                    m_Weeks[i] = new HuntWeek(this, hWeeklyReward, kMinimumStartTimeUTC, weekEndDate);
                else
                    m_Weeks[i] = new HuntWeek(this, hWeeklyReward, HuntDay1Start.AddDays(7*i), weekEndDate);
            }
        }

        // Some properties are passed from Server and some are persisted
        // PROPERTIES
        public String Name { get; private set; }
        public int NumWeeks { get { return m_Weeks.Length; } }
        /// <summary>
        /// Both range properties index the ends of the array and so need at least one week;
        /// CreateFromJSONObject returns null rather than a hunt with none.
        /// </summary>
        public DateTime StartDateUTC { get { return m_Weeks[0].StartDateUTC; } }        //First One.
        public DateTime EndDateUTC { get { return m_Weeks[m_Weeks.Length - 1].EndDateUTC; } }   //Last One

        public HuntWeek GetWeek(int lIndex)
        {
            return m_Weeks[lIndex];
        }

        public bool IsActive { get { return GetActiveWeek() != null; } }

        public HuntWeek GetActiveWeek()
        {
            for(int i = 0; i < m_Weeks.Length; i++)
            {
                if(m_Weeks[i].Activity == HuntWeek.eActivity.Current)
                    return m_Weeks[i];
            }
            return null;
        }

        public int GetActiveWeekIndex()
        {
            for(int i = 0; i < m_Weeks.Length; i++)
            {
                if(m_Weeks[i].Activity == HuntWeek.eActivity.Current)
                    return i;
            }
            return -1;
        }

        public int GetWeekIndex(HuntWeek lWeek)
        {
            for(int i = 0; i < m_Weeks.Length; i++)
                if(m_Weeks[i] == lWeek)
                    return i;
            return -1;
        }

        public bool IsSavePending()
        {
            for(int i = 0; i < m_Weeks.Length; i++)
                if(m_Weeks[i].IsSavePending)
                    return true;
            return false;
        }

        public bool UpdateActiveWeek()
        {
            DateTime utcNow = DateTime.UtcNow;

            bool anyChanged = false;

            for(int i = 0; i < m_Weeks.Length; i++)
            {
                HuntWeek.eActivity newActivity;
                // End dates are exclusive: a week that ended before now is Previous, one whose
                // start has passed and whose end has not is Current, and anything else is Pending.
                if(m_Weeks[i].EndDateUTC < utcNow)
                    newActivity = HuntWeek.eActivity.Previous;
                else if((m_Weeks[i].StartDateUTC <= utcNow) && (utcNow < m_Weeks[i].EndDateUTC))
                    newActivity = HuntWeek.eActivity.Current;
                else
                    newActivity = HuntWeek.eActivity.Pending;

                if(m_Weeks[i].Activity != newActivity)
                {
                    m_Weeks[i].Activity = newActivity;
                    anyChanged = true;
                }
            }

            // True when at least one week's activity differs from what the previous call stored.
            return anyChanged;
        }

        /// <summary>
        /// True when no week is complete with its reward still uncollected; an empty array also
        /// yields true.
        /// </summary>
        public bool CollectedAllCompletedWeeks()
        {
            for(int i = 0; i < m_Weeks.Length; i++)
                if(m_Weeks[i].IsComplete && !m_Weeks[i].RewardCollected)
                    return false;
            return true;
        }

        /// <summary>
        /// Fixed epoch-millisecond constant used as the open start of an infinite first week.
        /// </summary>
        public static DateTime kMinimumStartTimeUTC { get { return FuzzNetTime.EpochToDateTime(1451606400000, false); } }

        // SERIALISATION.
        public object ToJSONObject(bool lMarkAsSaved)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["Name"] = Name;
            List<object> weekList = new List<object>();
            for(int i = 0; i < m_Weeks.Length; i++)
                weekList.Add(m_Weeks[i].ToJSONObject(lMarkAsSaved));
            dict["Weeks"] = weekList;
            return dict;
        }

        public static Hunt CreateFromJSONObject(object lJson, Dictionary<string, Reward> lRewardDict)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)lJson;

            Hunt hunt = new Hunt();
            hunt.Name = (string)dict["Name"];

            List<HuntWeek> weekList = new List<HuntWeek>();
            List<object> jsonWeekList = (List<object>)dict["Weeks"];
            for(int i = 0; i < jsonWeekList.Count; i++)
            {
                HuntWeek week = HuntWeek.CreateFromJSONObject(hunt, jsonWeekList[i], lRewardDict);
                // Weeks whose reward identifier is not in lRewardDict come back null and are
                // dropped, so later weeks shift down in index.
                if(week != null)
                    weekList.Add(week);
            }

            hunt.m_Weeks = weekList.ToArray();
            if(hunt.m_Weeks.Length > 0)
                return hunt;

            UnityEngine.Debug.LogError(string.Format("[WeeklyHunt] Ignored all:{0} weeks from JSON. Probably because prizes aren't known anymore.", jsonWeekList.Count));
            return null;
        }
    }
}
