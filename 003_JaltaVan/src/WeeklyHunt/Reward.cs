/*
 * Converts raw reward data from the server into a Reward, parsing its type name into eRewardType.
 * RewardServerData.CreateFromJson reads the dictionary fields, and the Reward constructor copies
 * them across only when the type parses.
 */
using System.Collections.Generic;

namespace WeeklyHunt
{
    public class Reward
    {
        public Reward(RewardServerData lServerData)
        {
            Identifier = lServerData.Identifier;

            eRewardType rewardType;
            // When the type name does not parse, every field except Identifier is replaced with
            // fixed coin defaults and the mismatch is logged.
            if(EnumExtensions.TryParse<eRewardType>(lServerData.Type, out rewardType))
            {
                Type = rewardType;
                TypeParams = lServerData.TypeParams;
                Amount = lServerData.Amount;
                TargetTokens = lServerData.TargetTokens;
            }
            else
            {
                //Default to Safe Rewards!
                Type = eRewardType.Coins;
                TypeParams = string.Empty;
                Amount = 2500;
                TargetTokens = 35;

                UnityEngine.Debug.LogError(string.Format("[WeeklyHunt] Unknown Weekly Hunt Reward Type in data for Identifier:{0} RewardType:{1}. Defaulting to:{2} x {3} {4} Target Tokens:{5}",
                                                            lServerData.Identifier, lServerData.Type, Type, Amount, TypeParams, TargetTokens));
            }
        }

        public string Identifier { get; private set; }
        public int TargetTokens { get; private set; }
        public eRewardType Type { get; private set; }
        public string TypeParams { get; private set; }
        public int Amount { get; private set; }
    }

    /// <summary>
    /// Plain field container filled by CreateFromJson; all five keys are required.
    /// </summary>
    public class RewardServerData
    {
        public string Identifier;
        public int TargetTokens;
        public string Type;
        public string TypeParams;
        public int Amount;
        public RewardServerData() { }  //Wierdly can't use default params in serialized Class.

        public static RewardServerData CreateFromJson(object lJson)
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)lJson;

            RewardServerData data = new RewardServerData();
            data.Identifier = (string)dict["Identifier"];
            // Numeric values are unboxed as long and then narrowed to int, so they must be stored
            // as long.
            data.TargetTokens = (int)(long)dict["TargetTokens"];
            data.Type = (string)dict["Type"];
            data.TypeParams = (string)dict["TypeParams"];
            data.Amount = (int)(long)dict["Amount"];

            return data;
        }
    }
}
