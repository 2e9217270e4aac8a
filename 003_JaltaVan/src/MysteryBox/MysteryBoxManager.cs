/*
 * Builds mystery-box prizes from reward tables pulled from the global config, attaches their UI
 * data, and pays them out to the user's cloud settings. It also tracks a daily count of rewarded
 * video views. m_boxData is replaced on every refresh. m_RemovedRewards outlives those refreshes,
 * so any prize zeroed once is zeroed again in each new table. RandomPrize and SpecificPrize
 * refresh the data before reading it. RewardPrize then credits the prize, and a token outfit whose
 * cost is met is zeroed in all boxes.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using EvneDor.MiderelTrollRace2.TrollGrandPrix.Races;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.MiderelTrollRace2.TrollGrandPrix;

namespace MysteryBox
{
	public class MysteryBoxManager : SingletonMonoBehaviour<MysteryBoxManager>
	{
		#region Inspector UI data
		[Header("-= UI Prize Data =-")]
		[SerializeField] PrizeUIData[] m_UIPrizeData = null;
		[SerializeField, Header("-= UI Box Data =-")]
		BoxUIData m_UIBoxDataBoss = null;
		[SerializeField, FormerlySerializedAs("m_UIBoxDataTiers")]
		BoxUIData[] m_UIBoxDataDefaultTiers = null;
		[Header("-= Token Outfit Names =-")]
		[SerializeField] string[] m_TokenOutfits = null;

		[SerializeField, Header("-= Debug - Downloaded from server =-")] List<BoxData> m_boxData = null;
		#endregion

		/// <summary>
		/// Prize names whose weight has been zeroed, reapplied after each refresh so the zeroing
		/// also holds in the newly returned table.
		/// </summary>
		readonly List<string> m_RemovedRewards = new List<string>();
		/// <summary>
		/// Set at Start and on every config update, and cleared by UpdateFromGlobalConfig; the
		/// refresh itself waits for the main menu.
		/// </summary>
		bool m_DataUpdatePending = false;
		bool RewardBoxEnabled
		{
			// The reward box is off whenever the configured maximum is zero or negative.
			get { return this.RewardBoxMax > 0;}
		}
		public int RewardBoxMax
		{
			get
			{
				MoonBug.Log("RewardBoxMax = " + HTR2GlobalConfig.Instance.MaxFreeVideos().ToString(), false);
				return HTR2GlobalConfig.Instance.MaxFreeVideos();
			}
		}

		void Start()
		{
			m_DataUpdatePending = true;
			HTR2GlobalConfig.Instance.OnValuesUpdated += () => { m_DataUpdatePending = true; };
			if (System.Enum.GetNames(typeof(EMysteryBoxType)).Length != m_UIBoxDataDefaultTiers.Length)
			{
				Debug.LogError("[MysteryBoxMgr] Mismatch between number of tiers and UI data.", gameObject);
			}
		}
		
		void Update()
		{
			// Config changes during a race are not applied until the game returns to the main
			// menu.
			if (GameController.Instance.state == GameController.State.MainMenu && m_DataUpdatePending)
			{
				UpdateFromGlobalConfig();
			}
		}

		[ContextMenu("Update From Global Config")]
		public void UpdateFromGlobalConfig()
		{
			m_boxData = HTR2GlobalConfig.Instance.GetMysteryBoxRewards();
			m_DataUpdatePending = false;

			// RemovePrize's Contains check keeps m_RemovedRewards from growing while it is being
			// iterated here.
			for (int a = 0; a < m_RemovedRewards.Count; a++)
			{
				RemovePrize(m_RemovedRewards[a]);
			}

			// May add more names to m_RemovedRewards for outfits whose token cost is already met.
			CheckAllToken();
		}
		
		public BoxUIData GetBoxUIData(EMysteryBoxType lType, EMysteryBoxStyle lStyle)
		{
			switch(lStyle)
			{
			case EMysteryBoxStyle.Boss:
				return m_UIBoxDataBoss;
			case EMysteryBoxStyle.Default:
				// Types past the array end fall back to the last tier, e.g. with 3 tiers, type 5
				// uses index 2; styles other than Boss and Default return null.
				if((int)lType < m_UIBoxDataDefaultTiers.Length)
				{
					return m_UIBoxDataDefaultTiers[(int)lType];
				}
				return m_UIBoxDataDefaultTiers[m_UIBoxDataDefaultTiers.Length-1];
			default:
				return null;
			}
		}
		
		private PrizeUIData GetPrizeUIData(string localisedPrizeName)
		{
			for (int a = 0; a < m_UIPrizeData.Length; a++)
			{
				if(m_UIPrizeData[a].localisedName == localisedPrizeName)
				{
					return m_UIPrizeData[a];
				}
			}
			return null;
		}
		
		void RemovePrize(string lPrize)
		{
			//don't remove if disable so it gets back in next update.
			//i.e. we won't keep removing the token once its obtained
			for (int i = 0; i < m_boxData.Count; i++)
			{
				// Entries are kept with zero weight rather than deleted, so every tier holding
				// that prize is affected.
				for (int j = 0; j < m_boxData[i].prizes.Count; j++)
				{
					if(m_boxData[i].prizes[j].localisedName == lPrize)
					{
                        m_boxData[i].prizes[j].probabilityWeight = 0.0f;
					}
				}
			}
			//but if has token we DO need to remove it from the cached list of prizes as inbetween
			//updates it may come back
			//do this after so the disable applies to all mystery boxes (tiers)
			if(!m_RemovedRewards.Contains(lPrize))
			{
				m_RemovedRewards.Add(lPrize);
			}
		}
		
		BoxData GetBoxData(EMysteryBoxType lType)
		{
			for (int i = 0; i < m_boxData.Count; i++)
			{
				if (m_boxData[i].type == lType)
				{
					return m_boxData[i];
				}
			}
			// Falls back to the first box after logging; an empty list makes this index throw.
			Debug.LogError("Expected data for MysteryBoxType:" + lType, gameObject);
			return m_boxData[0];
		}
		/// <summary>
		/// Builds a prize of a fixed amount by setting min and max quantity to lQuantity with
		/// weight 1; unhandled prize types log an error and become coins.
		/// </summary>
		public PrizeInstance SpecificPrize(ePrizeType lPrize, int lQuantity, EMysteryBoxType lType, EMysteryBoxStyle lStyle)
		{
			PrizeInstance prize = new PrizeInstance();
			string prizeName = null;
			switch (lPrize)
			{
			case ePrizeType.Coin:
				prizeName = LocalisationEnum.MysteryBox_Coin.ToString();
				break;
			case ePrizeType.Gem:
				prizeName = LocalisationEnum.MysteryBox_Gem.ToString();
				break;
			case ePrizeType.StartBoost:
				prizeName = LocalisationEnum.MysteryBox_StartBoost.ToString();
				break;
			case ePrizeType.ScoreBoost:
				prizeName = LocalisationEnum.MysteryBox_BoostScore.ToString();
				break;
			default:
				Debug.LogError("[MysteryBoxManager] Unimplemented Prize type:" + lPrize);
				prizeName = LocalisationEnum.MysteryBox_Coin.ToString();
				break;
			}
			
			// Refreshes so the attached box data and removals match the current config.
			UpdateFromGlobalConfig();
			prize.style = lStyle;
			prize.boxData = GetBoxData(lType);
			prize.prizeData = new PrizeData();
			prize.prizeData.localisedName = prizeName;
			prize.prizeData.probabilityWeight = 1;
			prize.prizeData.quantityMin = lQuantity;
			prize.prizeData.quantityMax = lQuantity;
			prize.quantity = lQuantity;
			
			prize.prizeUIData = GetPrizeUIData(prize.prizeData.localisedName);
			prize.boxUIData = GetBoxUIData(lType, lStyle);
			
			// A missing UI entry is logged, but the prize is still returned with prizeUIData null.
			if(prize.prizeUIData == null)
			{
				Debug.LogError("[MysteryBoxMgr] Unknown Prize name:" + prizeName);
			}
			return prize;
		}
		
		public PrizeInstance RandomPrize(EMysteryBoxType lType, EMysteryBoxStyle lStyle)
		{
			UpdateFromGlobalConfig ();
			PrizeInstance prize = new PrizeInstance();
			prize.style = lStyle;
			prize.boxData = GetBoxData(lType);
			// The quantity is drawn from the chosen prize's own min/max range.
			prize.prizeData = prize.boxData.RandomPrize();
			prize.quantity = prize.prizeData.RandomQuantity();
			prize.prizeUIData = GetPrizeUIData(prize.prizeData.localisedName);
			prize.boxUIData = GetBoxUIData(lType, lStyle);
			return prize;
		}
		
		/// <summary>
		/// Returns true only when a token outfit prize brings its tokens up to the store cost.
		/// Coins, gems and boosts add quantity to the matching cloud setting, and unknown names
		/// credit nothing.
		/// </summary>
		public bool RewardPrize(PrizeInstance lPrize)
		{
			switch (lPrize.prizeData.localisedName)
			{
			case "MysteryBox_Coin":
				SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Coins", lPrize.quantity);
				break;
			case "MysteryBox_Gem":
				SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Currency_Gems", lPrize.quantity);
				break;
			case "MysteryBox_BoostScore":
				SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Boost_BoostScore", lPrize.quantity);
				break;
			case "MysteryBox_StartBoost":
				SingletonMonoBehaviour<User>.Instance.IncrementSettingCloud("Boost_BoostStart", lPrize.quantity);
				break;
			case "MysteryBox_hugocharacter_knight_outfit":
			case "MysteryBox_hugolinacharacter_zapper_outfit":
			case "MysteryBox_hugocharacter_dynamo_outfit":
			{
				// Returning here skips UI.UpdateValues for a completed outfit.
				if(IncrementToken(lPrize))
				{
					return true;
				}
				break;
			}
			}
			SingletonMonoBehaviour<UI>.Instance.UpdateValues();
			return false;
		}
		
		bool IncrementToken(PrizeInstance lPrize)
		{
			// For example "MysteryBox_hugocharacter_knight_outfit" adds to
			// "Token_hugocharacter_knight_outfit" and then checks "hugocharacter_knight_outfit".
			User.Instance.IncrementSettingCloud(lPrize.prizeData.localisedName.Replace("MysteryBox_", "Token_"), lPrize.quantity);
			return CheckToken(lPrize.prizeData.localisedName.Replace("MysteryBox_", ""));
		}
		
		bool CheckToken(string lItemName)
		{
			int tokensHave = 0;
			User.Instance.GetSetting("Token_" + lItemName, out tokensHave);
			EvneDor.Store.Core.StoreItem itemAddInternal = StoreManager.Instance.GetStoreItem(lItemName);
			// Only a store item whose first cost is a TokenPackage can be completed; anything else
			// reports false.
			if (itemAddInternal != null && itemAddInternal.Costs != null && itemAddInternal.Costs.Length > 0)
			{
				TokenPackage tokenCost = itemAddInternal.Costs[0] as TokenPackage;
				if(tokenCost != null)
				{
					// Reaching the cost zeroes the prize in every box so the outfit no longer
					// drops.
					if(tokensHave >= tokenCost.Tokens)
					{
						RemovePrize("MysteryBox_" + lItemName);
						return true;
					}
				}
			}
			return false;
		}
		
		public void CheckAllToken()
		{
			for (int i = 0; i < m_TokenOutfits.Length; i++) 
			{
				CheckToken(m_TokenOutfits[i]);
			}
		}

		public void RewardDailyVideoAd()
		{
			int lMysteryAmount = GameController.Instance.dailyVideoGemRewards;
			// The view that reaches the limit pays gems directly; earlier views give a free random
			// box. Either way the view count goes up by one.
			if(FreeRewardType())
			{
				User.Instance.IncrementSettingCloud("Currency_Gems", lMysteryAmount);
				UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
					LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Congratulations), 
					string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.ItemAwardedGeneric), lMysteryAmount, LocalisationManager.Instance.GetLocalisation(lMysteryAmount == 1 ? LocalisationEnum.Gem : LocalisationEnum.Gems)),
					null, 
					null
					);
			}
			else
			{
				//free mystery box with rewards
				UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(UISingletonScreen<MysteryBoxRewardsPage>.Instance.m_MysteryBoxRequest_VideoAd.AddRandomPrize());
				UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
			}
			User.Instance.IncrementSetting("RewardBoxViews", 1);
		}

		public bool FreeRewardType()
		{
			int TotalMysteryBoxViews = 0;
			User.Instance.GetSetting("RewardBoxViews", out TotalMysteryBoxViews);
			// With RewardBoxMax 5, views 0 to 3 give boxes and the fifth view, at count 4, gives
			// gems.
			if (RewardBoxEnabled && TotalMysteryBoxViews >= RewardBoxMax - 1)
			{
				return true;
			}
			return false;
		}

		public bool WatchedGemVideoToday()
		{
			int LastGemVideoWatch = 0;
			User.Instance.GetSetting("LastGemVideo", out LastGemVideoWatch);

			// Packs the UTC date as day×1000000 + month×10000 + year; the largest value is about
			// 31 million, well inside int.
			int TodayAsInt = System.DateTime.UtcNow.Year + System.DateTime.UtcNow.Month * 10000 + System.DateTime.UtcNow.Day * 1000000;
			return LastGemVideoWatch == TodayAsInt;
		}

		public bool CanDisplayMysteryBoxReward()
		{
			int TotalMysteryBoxViews = 0;
			int LastGemVideoWatch = 0;
			User.Instance.GetSetting("LastGemVideo", out LastGemVideoWatch);

			int TodayAsInt = System.DateTime.UtcNow.Year + System.DateTime.UtcNow.Month * 10000 + System.DateTime.UtcNow.Day * 1000000;

			// The first check on a new UTC day resets the view count and stamps the date, leaving
			// TotalMysteryBoxViews at 0. On the same day the stored count is read.
			if (TodayAsInt != LastGemVideoWatch)
			{
				User.Instance.SetSetting("RewardBoxViews", 0);
				User.Instance.SetSetting("LastGemVideo", TodayAsInt);
			}
			else
			{
				User.Instance.GetSetting("RewardBoxViews", out TotalMysteryBoxViews);
			}

			// Offers the reward while today's views are below the configured maximum.
			if (RewardBoxEnabled && TotalMysteryBoxViews < RewardBoxMax)
			{
				return true;
			}

			return false;
		}
	}
}
