/*
 * Turns the server-supplied key/value dictionary inherited from FuzzNetGlobalConfig into typed
 * values for reward, promo, video and mystery box code. Each accessor reads ConfigKeyValues again
 * on every call and builds new objects each time, so callers always see the latest assigned
 * dictionary. Most accessors return a fixed fallback (null, an empty array, 0, 1 or -1, depending
 * on the method) when the key is absent. Malformed entries are handled unevenly:
 * GetScoreProgressLevels recovers from a bad box type, while the other parsers cast directly and
 * let a wrongly shaped value throw.
 */
using System;using UnityEngine;
using System.Collections.Generic;
using MysteryBox;

public class HTR2GlobalConfig : FuzzNetGlobalConfig<HTR2GlobalConfig>
{
	/// <summary>
	/// [NonSerialized] stops Unity from saving or loading this field, so the list always comes from
	/// this initializer and not from scene or prefab data.
	/// </summary>
	[System.NonSerialized]
	public string[] DailyWordFallbacks = new string[]
		{
		"Hugo",	"Troll","Star",	"Witch", "Race", "Lava", "Rock", "Kart", "Kart", "Kart", "Croco", "Chest", "Coin", "Gems", "Boost", "Spring", "Wings", "Secret", "Crash", "Train", "Speed", "Maze", "Mile", "Stone", "Game","Happy","Monkey","Safari","Acorn","Mirror",
		"Crush", "Flower", "Flush", "Rit", "Rat", "Rut", "Toucan", "Music", "Candy"   
		};

	protected override Dictionary<string, object> ConfigKeyValues
	{
		get
		{
			return base.ConfigKeyValues;
		}
		// Replacing the dictionary goes through this setter, so ClearCache runs on every
		// reassignment and not only on the first load.
		set
		{
			base.ConfigKeyValues = value;
			// Ensures that no values are carried over
			ClearCache( );
		}
	}

	protected override void OnConfigKeyValuesUpdated( )
	{
		base.OnConfigKeyValuesUpdated( );
	}

	[Serializable]
	public class ScoreProgressLevel
	{
		public int targetPoints;
		public EMysteryBoxType mysteryBoxType;
	}

	public ScoreProgressLevel[] GetScoreProgressLevels()
    {
		// The server value is expected to be a list of dictionaries, one per level; any entry that
		// is not a Dictionary<string, object> makes the cast below throw.
		object[] lList = SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(ConfigKeyValues, "ScoreProgressLevels"));

		if (lList != null)
        {
			List<ScoreProgressLevel> lLevelsList = new List<ScoreProgressLevel>();

			for (int i = 0; i < lList.Length; i++)
			{
				ScoreProgressLevel lLevel = new ScoreProgressLevel();

				Dictionary<string, object> lPlainDict = (Dictionary<string, object>)lList[i];
				// The number is read as Int64 and then narrowed, so a value outside the int range
				// makes Convert.ToInt32 throw an OverflowException instead of wrapping.
				lLevel.targetPoints = Convert.ToInt32(SafeDeserialisation.GetValueOrDefault<Int64>(lPlainDict, "targetPoints"));
				
				string lMysteryBoxTypeString = SafeDeserialisation.GetValueOrDefault<string>(lPlainDict, "mysteryBoxType");
				try
                {
					// The parse is case-sensitive, unlike the one in FacebookRewards. A missing
					// (null) or unknown name throws, and the catch below maps that level to Tier0
					// instead of dropping it.
					lLevel.mysteryBoxType = (EMysteryBoxType)Enum.Parse(typeof(EMysteryBoxType), lMysteryBoxTypeString);
				} catch(Exception e)
                {
					lLevel.mysteryBoxType = EMysteryBoxType.Tier0;
					Debug.LogError( string.Format( "Could not parse mysteryBoxType: {0} with exception: {1} defaulting to: {2}", lMysteryBoxTypeString, e.Message, lLevel.mysteryBoxType.ToString( ) ) );
				}
				lLevelsList.Add(lLevel);
			}
			return lLevelsList.ToArray();
		}

		// Null here, unlike FacebookRewards, which returns an empty array, so callers must check
		// for null before using the result.
		return null;
	}


	public void ClearCache()
	{
		
	}

	public Dictionary<string, object> MessageManagementData
	{
        get
        {
			if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("MessageManagement"))
			{
				// The "as" cast yields null when the stored value is not a dictionary, so callers
				// cannot tell a wrongly shaped value from a missing key.
				return ConfigKeyValues["MessageManagement"] as Dictionary<string, object>;
			}
			return null;
		}
	}

	/// <summary>
	/// Each list entry needs an integer "quantity" and a "rewardType" string. A missing key, a
	/// wrong type or an unknown enum name throws, which discards the whole list, not just that
	/// entry.
	/// </summary>
	public FacebookReward.FacebookSigninRewards[] FacebookRewards()
	{
		List<FacebookReward.FacebookSigninRewards> lRewards = null;
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("FacebookRewards"))
		{
			List<object> lInput = (List<object>)ConfigKeyValues["FacebookRewards"];
			lRewards = new List<FacebookReward.FacebookSigninRewards>();
			FacebookReward.FacebookSigninRewards lReward = null;
			for (int i = 0; i < lInput.Count; i++)
			{
				lReward = new FacebookReward.FacebookSigninRewards();
				lReward.quantity = System.Convert.ToInt32(((Dictionary<string, object>)lInput[i])["quantity"]);
				// The parse ignores case, so "coins" and "Coins" resolve to the same reward type.
				lReward.rewardType = (FacebookReward.ERewardType)Enum.Parse(typeof(FacebookReward.ERewardType), (String)((Dictionary<string, object>)lInput[i])["rewardType"], true);
				lRewards.Add(lReward);
			}
			return lRewards.ToArray();
		}
		Debug.LogError("Expected to get FacebookRewards from ConfigKeyValues");
		// A missing key yields an empty array rather than null, so callers can loop over the
		// result without a null check.
		return new FacebookReward.FacebookSigninRewards[0];

	}

	/// <summary>
	/// Looks up one "MysteryBox_&lt;TierName&gt;" key per EMysteryBoxType name, for example
	/// "MysteryBox_Tier1". Tiers with no key, or whose value is not a list, are skipped, so the
	/// result can hold fewer boxes than the enum has tiers.
	/// </summary>
	public List<MysteryBox.BoxData> GetMysteryBoxRewards()
	{
		List<MysteryBox.BoxData> lTiers = new List<MysteryBox.BoxData>();
		if (ConfigKeyValues != null)
		{
			string[] lBoxNameList = Enum.GetNames(typeof(EMysteryBoxType));
			for(int i = 0; i < lBoxNameList.Length; i++)
            {
				object lDataObject;
				if(ConfigKeyValues.TryGetValue("MysteryBox_" + lBoxNameList[i], out lDataObject))
                {
					List<object> lDataList;
					if ((lDataList = lDataObject as List<object>) != null)
					{
						MysteryBox.BoxData lData = new MysteryBox.BoxData();
						// The tier comes from the name's position i in Enum.GetNames, which lists
						// names in value order. The cast only matches the key when the enum values
						// run 0, 1, 2 and so on without gaps.
						lData.type = (EMysteryBoxType)i;
						lData.prizes = new List<MysteryBox.PrizeData>();
						for (int j = 0; j < lDataList.Count; j++)
						{
							Dictionary<string, object> lInternalDict = (Dictionary<string, object>)lDataList[j];
							MysteryBox.PrizeData lPrize = new MysteryBox.PrizeData();
							lPrize.localisedName = (string)lInternalDict["id"];
							lPrize.quantityMax = Convert.ToInt32(lInternalDict["quantityMax"]);
							lPrize.quantityMin = Convert.ToInt32(lInternalDict["quantityMin"]);
							lPrize.probabilityWeight = (float)Convert.ToDouble(lInternalDict["probability"]);
							lData.prizes.Add(lPrize);
						}
						// Runs once, after every prize of the tier has been added, so it works on
						// the complete set of weights.
						lData.NormaliseProbabilityWeightings();
						lTiers.Add(lData);
					}
				}
			}
		}
		return lTiers;
	}

	public int MaxFreeVideos()
	{
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("MaxFreeVideos"))
		{
			// Defaults to 0 when absent, whereas MaxSaveMeVideos below defaults to 1.
			return Convert.ToInt32(ConfigKeyValues["MaxFreeVideos"]);
		}
		return 0;
	}

	public int MaxSaveMeVideos()
	{
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("MaxSaveMeVideos"))
		{
			return Convert.ToInt32(ConfigKeyValues["MaxSaveMeVideos"]);
		}
		return 1;
	}

	public long SeasonalPromoStartTime()
	{
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("SeasonalPromoStartTime"))
		{
			// This is a direct unbox, so the stored object must be a boxed long. A boxed int or
			// double throws InvalidCastException; -1 marks the key as absent.
			return (long)ConfigKeyValues["SeasonalPromoStartTime"];
		}
		return -1;
	}

	public long SeasonalPromoEndTime()
	{
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("SeasonalPromoEndTime"))
		{
			return (long)ConfigKeyValues["SeasonalPromoEndTime"];
		}
		return -1;
	}

	public string[] DailyRewardList()
	{
		List<string> lRewards = new List<string>();
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("DailyRewards"))
		{
			// Every element must be a string; the cast throws on any other element type. A missing
			// key gives an empty array.
			List<object> lInput = (List<object>)ConfigKeyValues["DailyRewards"];
			for (int i = 0; i < lInput.Count; i++)
			{
				lRewards.Add((String)lInput[i]);
			}
		}
		return lRewards.ToArray();
	}


	public List<int> ItempPromoList()
	{
		// Returns null when "ItemPromo" is absent but an empty list when the key holds an empty
		// list, so callers can tell the two apart.
		List<int> lRewards = null;
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("ItemPromo"))
		{
			lRewards = new List<int>();
			List<object> lInput = (List<object>)ConfigKeyValues["ItemPromo"];
			for (int i = 0; i < lInput.Count; i++)
			{
				// Convert.ToInt32 accepts any numeric boxed type. A double is rounded to the
				// nearest integer, with halves going to the even number, rather than truncated.
				lRewards.Add(System.Convert.ToInt32(lInput[i]));
			}
		}
		return lRewards;
	}

	public int NewContentVersion()
	{
		if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("NewContentVersion"))
		{
			return Convert.ToInt32(ConfigKeyValues["NewContentVersion"]);
		}
		return 0;
	}
}
