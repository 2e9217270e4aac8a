/*
 * Fills one reward row from a DataPack. It sets the name, summary and amount labels, shows exactly
 * one of four reward icons, and builds the text to share. The reward type arrives as a string and
 * is parsed into the reward enum to pick the branch. When the player is logged in to Facebook, the
 * share button is wired to post a feed story, and a successful post hides the button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using EvneDor.MiderelTrollRace2.Challenge;
using Facebook.Unity;

public class ChallengeRewardTile : MonoBehaviour {

	[Header("-Labels-")]
	public UILabel m_ChallengeName;
	public UILabel m_ChallengeSummary;
	public UILabel m_ValueLabel;

	[Header("-Icons-")]
	public GameObject m_CoinsIcon;
	public GameObject m_GemsIcon;
	public GameObject m_BoostsIcon;
	public GameObject m_BoardsIcon;

	[Header("-Other-")]
	public UIButton m_ShareButton;

	/// <summary>
	/// This message is built in Init and read by the share handler, so Init must run before the
	/// button can be pressed.
	/// </summary>
	private string m_ShareMessage;

	private DataPack m_DataPack;

	public void Init(DataPack lData) {

		m_DataPack = lData;

		m_ChallengeName.text = m_DataPack.m_ChallengeName;
		m_ChallengeSummary.text = m_DataPack.m_ChallengeSummary;
		m_ValueLabel.text = m_DataPack.m_Reward.m_RewardValue.ToString();

		// The reward type string must exactly match a member name of ChallengeRewardType. Enum
		// values without a case below leave the icons unchanged and the message null.
		ChallengeManager.ChallengeRewardType RewardType = (ChallengeManager.ChallengeRewardType)Enum.Parse(typeof(ChallengeManager.ChallengeRewardType), m_DataPack.m_Reward.m_RewardType);
		switch(RewardType) {
			case ChallengeManager.ChallengeRewardType.Boosts:
				m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue + " Boosts from a Hugo Troll Race Challenge!";
				m_CoinsIcon.SetActive(false);
				m_GemsIcon.SetActive(false);
				m_BoostsIcon.SetActive(true);
				m_BoardsIcon.SetActive(false);
				break;

			case ChallengeManager.ChallengeRewardType.Coins:
				m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue + " Coins from a Hugo Troll Race Challenge!";
				m_CoinsIcon.SetActive(true);
				m_GemsIcon.SetActive(false);
				m_BoostsIcon.SetActive(false);
				m_BoardsIcon.SetActive(false);
				break;

			case ChallengeManager.ChallengeRewardType.Gems:
				m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue + " Gems from a Hugo Troll Race Challenge!";
				m_CoinsIcon.SetActive(false);
				m_GemsIcon.SetActive(true);
				m_BoostsIcon.SetActive(false);
				m_BoardsIcon.SetActive(false);
				break;

			case ChallengeManager.ChallengeRewardType.Skateboards:
				m_ShareMessage = "I just earned " + m_DataPack.m_Reward.m_RewardValue + " Skateboards from a Hugo Troll Race Challenge!";
				m_CoinsIcon.SetActive(false);
				m_GemsIcon.SetActive(false);
				m_BoostsIcon.SetActive(false);
				m_BoardsIcon.SetActive(true);
				break;
		}

		bool LoggedIn = FB.IsLoggedIn;
		if (!LoggedIn) {
			m_ShareButton.gameObject.SetActive(false);
		} else {
			m_ShareButton.gameObject.SetActive(true);
			// Assigning a new list replaces earlier handlers instead of adding to them, so calling
			// Init again on a reused tile still wires a single click action.
			m_ShareButton.onClick = new List<EventDelegate>() { new EventDelegate(_ShareButtonPressed) };
		}
	}

	private void _ShareButtonPressed() {

		if (!m_DataPack.m_WasFriendChallengeReward) {
			// Login is checked again because the session can end after Init showed the button.
			if (FB.IsLoggedIn ) {
					Uri contentURL = new Uri("http://www.game-studio.example");
					FacebookDelegate<IShareResult> callback = _FacebookCallback;
					FB.FeedShare(string.Empty, contentURL, "Hugo Troll Race 2", string.Empty, m_ShareMessage, null, string.Empty, callback);
			}
		} else {
			if (FB.IsLoggedIn ) {
				string ShareMessage = string.Empty;
				ShareMessage = ShareMessage.Replace("#", ChallengeManager.Instance.ActiveFriendChallenge.Challenger.DisplayName);
				Uri contentURL = new Uri("http://www.game-studio.example");
				FacebookDelegate<IShareResult> callback = _FacebookCallback;
				FB.FeedShare(string.Empty, contentURL, "Hugo Troll Race 2", string.Empty, ShareMessage, null, string.Empty, callback);
			}
		}
	}

	/// <summary>
	/// A non-empty Error reports failure. On success the button is hidden, so the same reward can't
	/// be posted twice from this tile.
	/// </summary>
	private void _FacebookCallback(IShareResult lResult) {
		if (!string.IsNullOrEmpty(lResult.Error)) {
			Message.Instance.DisplaySimpleMessage("Facebook", "Unable to post", null, null);
		} else if (!lResult.Cancelled) {
			m_ShareButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The data one tile needs. m_WasFriendChallengeReward selects which share branch runs.
	/// </summary>
	public class DataPack {
		public string m_ChallengeName;
		public string m_ChallengeSummary;
		public SelnorelChallengeReward m_Reward;
		public bool m_WasFriendChallengeReward;
	}
}
