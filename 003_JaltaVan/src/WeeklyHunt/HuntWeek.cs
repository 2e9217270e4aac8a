/*
 * Holds one week of a hunt: its reward, UTC window, token progress and flags. The Progress,
 * RewardCollected and NotifiedOfStart setters mark the week as needing a save only when the value
 * actually changes. ToJSONObject can clear that mark once the data is written. Activity is not
 * persisted; Hunt.UpdateActiveWeek sets it.
 */
using System;
using System.Collections.Generic;
using EvneDor;

namespace WeeklyHunt
{
    public class HuntWeek
    {
        public enum eActivity
        {
            Previous,
            Current,
            Pending
        }

        private int m_Progress;
        private bool m_RewardCollected;
        private bool m_NotifiedOfStart;

        // CONSTRUCTORS
        public HuntWeek(Hunt lParentHunt, Reward lReward, DateTime lStartDateUTC, DateTime lEndDateUTC)
        {
            ParentHunt = lParentHunt;
            Reward = lReward;
            StartDateUTC = lStartDateUTC;
            EndDateUTC = lEndDateUTC;
            // Zero and false are already the field defaults, so these assignments leave
            // IsSavePending unset for a new week.
            Progress = 0;
            RewardCollected = false;
        }

        private HuntWeek() { } //JSON Constructor.

        //PROPERTIES
        public Reward Reward { get; private set; }  //Server
        public Hunt ParentHunt { get; private set; }   //Construction
        public eActivity Activity { get; set; } //Local
        public int Progress
        {
            get { return m_Progress; }  //Local
            set
            {
                if(m_Progress != value)
                {
                    m_Progress = value;
                    IsSavePending = true;
                }
            }
        }
        public bool RewardCollected
        {
            get { return m_RewardCollected; }  //Local
            set
            {
                if(m_RewardCollected != value)
                {
                    m_RewardCollected = value;
                    IsSavePending = true;
                }
            }
        }
        public bool NotifiedOfStart
        {
            get { return m_NotifiedOfStart; }  //Local
            set
            {
                if(m_NotifiedOfStart != value)
                {
                    m_NotifiedOfStart = value;
                    IsSavePending = true;
                }
            }
        }
        public bool IsSavePending { get; private set; } //Local
        /// <summary>
        /// A collected reward counts as complete even if Progress is below the reward's
        /// TargetTokens.
        /// </summary>
        public bool IsComplete { get { return RewardCollected || (Progress >= Reward.TargetTokens); } }  //Server
        public DateTime StartDateUTC { get; private set; }
        public DateTime EndDateUTC { get; private set; }

        public object ToJSONObject(bool lMarkAsSaved)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict["Reward"] = Reward.Identifier;
            dict["Progress"] = Progress;
            dict["RewardCollected"] = RewardCollected;
            dict["NotifiedOfStart"] = NotifiedOfStart;
            // Dates are stored as epoch values through FuzzNetTime and converted back by
            // CreateFromJSONObject.
            dict["StartDateUTC"] = FuzzNetTime.DateTimeToEpoch(StartDateUTC, true);
            dict["EndDateUTC"] = FuzzNetTime.DateTimeToEpoch(EndDateUTC, true);
            if(lMarkAsSaved)
                IsSavePending = false;
            return dict;
        }

        public static HuntWeek CreateFromJSONObject(Hunt lParentHunt, object lJson, Dictionary<string, Reward> lRewardDict)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)lJson;

            String rewardIdentifier = dict["Reward"] as string;
            // Returns null for a reward no longer in lRewardDict, which makes Hunt drop the week.
            if(!lRewardDict.ContainsKey(rewardIdentifier))
                return null;

            HuntWeek week = new HuntWeek();
            week.ParentHunt = lParentHunt;
            week.Reward = lRewardDict[rewardIdentifier];
            week.StartDateUTC = FuzzNetTime.EpochToDateTime((long)dict["StartDateUTC"], false);
            week.EndDateUTC = FuzzNetTime.EpochToDateTime((long)dict["EndDateUTC"], false);
            week.Progress = (int)(long)dict["Progress"];
            week.RewardCollected = (bool)dict["RewardCollected"];
            week.NotifiedOfStart = (bool)dict["NotifiedOfStart"];
            // The setters above flagged the week as pending while loading, so this clears it; the
            // clamps that follow can set it again.
            week.IsSavePending = false;

            // Clamps progress to the target, so a target of 35 with a saved 40 becomes 35, and a
            // collected reward forces full progress; either correction marks the week for saving
            // again.
            if(week.Progress > week.Reward.TargetTokens)
                week.Progress = week.Reward.TargetTokens;
            if(week.RewardCollected)
                week.Progress = week.Reward.TargetTokens;

            return week;
        }
    }
}
