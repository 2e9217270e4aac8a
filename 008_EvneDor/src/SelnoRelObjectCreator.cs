/*
 * Maps a wire classname to a new, empty instance of the client type that handles it;
 * EvneDorTools.ConvertObject calls CreateObject with a dictionary's "$classname" and then fills
 * the instance through its Deserialise. Matching is an exact, case-sensitive string comparison, so
 * each key has to equal what the server sends and what the type's own SerialiseMembers writes.
 * Names with no case give null, which ConvertObject treats as not convertible and
 * ConvertDictionary follows with the FullSerializer bridge or recursion.
 */
using UnityEngine;

using EvneDor.AdPriority.AdPriority;
using EvneDor.Analytics.Events;
using EvneDor.Bulletin.Core;
using EvneDor.CallToAction.CallToAction;
using EvneDor.CloudDocument.Core;
using EvneDor.Facebook.Friends;
using EvneDor.Facebook.SignIn;
using EvneDor.GenericConfiguration.Core;
using EvneDor.GeoIP.GeoLocation;
using EvneDor.MiderelTrollRace2.Challenge;
using EvneDor.MiderelTrollRace2.DailyChallenge;
using EvneDor.MiderelTrollRace2.DailyEventBulletins;
using EvneDor.MiderelTrollRace2.EventChallengeLeaderboards;
using EvneDor.MiderelTrollRace2.FriendChallenge;
using EvneDor.MiderelTrollRace2.FriendChase;
using EvneDor.MiderelTrollRace2.GameBulletins;
using EvneDor.MiderelTrollRace2.GhostHack;
using EvneDor.MiderelTrollRace2.Gifting;
using EvneDor.MiderelTrollRace2.LeaderboardOverride;
using EvneDor.MiderelTrollRace2.MysteryBox;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Leaderboards.Ranked;
using EvneDor.Leaderboards.Standard;
using EvneDor.Localisation.Core;
using EvneDor.NonSocialNetwork.SignIn;
using EvneDor.PushNotifications.Scheduled;
using EvneDor.Ribbit.LoadBalancing;
using EvneDor.Session.Simple;
using EvneDor.SimpleIAP.SimpleVerification;
using EvneDor.StaticDataAPI.Core;
using EvneDor.Store.Cache;
using EvneDor.Store.Client;
using EvneDor.Store.Core;
using EvneDor.Store.FlashSales;
using EvneDor.Store.RewardCode;
using EvneDor.UserAccount.Common;

namespace EvneDor 
{
	/// <summary>
	/// A type that ConvertObject should build from server JSON needs a case here; without one it
	/// stays a plain dictionary, or goes through FullSerializer in ConvertDictionary. ConvertObject
	/// casts every returned instance to SelnoRelObject, so each case has to construct one.
	/// </summary>
	public class SelnoRelObjectCreator 
	{
		/// <summary>
		/// Every call constructs a fresh object, so callers own it and nothing is shared between
		/// conversions. A null classname matches no case label and falls to default, returning
		/// null, as does an empty or differently cased name such as "evnedor.voidresponse".
		/// </summary>
		public static object CreateObject(string classname)
		{
			switch(classname)
			{
				// Core types that live directly in the EvneDor namespace; their keys carry only
				// the EvneDor prefix.
				case "EvneDor.SelnoRelSession":
					return new SelnoRelSession();
				// This key is not the class's name: FuzzNetError.SerialiseMembers writes
				// "EvneDor.SelnoRelError" and this case maps it back, so the two strings must
				// change together. SelnorelNetworkAccessError, which keeps that SerialiseMembers,
				// writes the same key and therefore comes back as a plain FuzzNetError.
				case "EvneDor.SelnoRelError":
					return new FuzzNetError();
				case "EvneDor.SessionAuthenticationError":
					return new SessionAuthenticationError();
				case "EvneDor.VoidResponse":
					return new VoidResponse();
				// From here most keys are the type's namespace plus its class name, grouped by the
				// namespaces imported at the top.
				case "EvneDor.AdPriority.AdPriority.AdSectorMetaData":
					return new AdSectorMetaData();
				case "EvneDor.AdPriority.AdPriority.AdSector":
					return new AdSector();
				case "EvneDor.AdPriority.AdPriority.ProviderTier":
					return new ProviderTier();
				case "EvneDor.AdPriority.AdPriority.GetAdPriorityResponse":
					return new GetAdPriorityResponse();
				case "EvneDor.Analytics.Events.SessionIdResponse":
					return new SessionIdResponse();
				// Written in full because, inside namespace EvneDor, the simple name Bulletin
				// binds to the namespace EvneDor.Bulletin before any using directive is consulted,
				// so a bare new Bulletin() would not compile.
				case "EvneDor.Bulletin.Core.Bulletin":
					return new EvneDor.Bulletin.Core.Bulletin();
				case "EvneDor.Bulletin.Core.UserBulletin":
					return new UserBulletin();
				case "EvneDor.Bulletin.Core.ReceiptBulletin":
					return new ReceiptBulletin();
				case "EvneDor.Bulletin.Core.GlobalBulletin":
					return new GlobalBulletin();
				case "EvneDor.Bulletin.Core.GetActiveBulletinsResponse":
					return new GetActiveBulletinsResponse();
				case "EvneDor.CallToAction.CallToAction.SalesDataResponse":
					return new SalesDataResponse();
				case "EvneDor.CallToAction.CallToAction.SalesData":
					return new SalesData();
				// Qualified in full for the same reason: CloudDocument is also a namespace
				// directly under EvneDor.
				case "EvneDor.CloudDocument.Core.CloudDocument":
					return new EvneDor.CloudDocument.Core.CloudDocument();
				case "EvneDor.CloudDocument.Core.GetDocumentResponse":
					return new GetDocumentResponse();
				case "EvneDor.CloudDocument.Core.TimestampResponse":
					return new TimestampResponse();
				// Error responses are keyed the same way as ordinary ones; a server error whose
				// name has no case here stays a raw dictionary.
				case "EvneDor.CloudDocument.Core.IncompatibleClientError":
					return new IncompatibleClientError();
				case "EvneDor.CloudDocument.Core.DocumentConflictError":
					return new DocumentConflictError();
				case "EvneDor.CloudDocument.Core.TimestampMismatchConflictError":
					return new TimestampMismatchConflictError();
				case "EvneDor.CloudDocument.Core.CASMismatchConflictError":
					return new CASMismatchConflictError();
				case "EvneDor.CloudDocument.Core.NoSuchDocumentError":
					return new NoSuchDocumentError();
				case "EvneDor.Facebook.Friends.GetFacebookFriendsResponse":
					return new GetFacebookFriendsResponse();
				case "EvneDor.Facebook.SignIn.ConnectFacebookResponse":
					return new ConnectFacebookResponse();
				// Matches the string FacebookRequiresLogin.SerialiseMembers writes, which replaces
				// the SelnoRelError name its FuzzNetError base puts in first.
				case "EvneDor.Facebook.SignIn.FacebookRequiresLogin":
					return new FacebookRequiresLogin();
				case "EvneDor.GenericConfiguration.Core.GetGenericConfigurationResponse":
					return new GetGenericConfigurationResponse();
				case "EvneDor.GeoIP.GeoLocation.GetRegionInformationResponse":
					return new GetRegionInformationResponse();
				case "EvneDor.MiderelTrollRace2.Challenge.ChallengeResponse":
					return new ChallengeResponse();
				case "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeReward":
					return new SelnorelChallengeReward();
				case "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeBasic":
					return new SelnorelChallengeBasic();
				case "EvneDor.MiderelTrollRace2.Challenge.SelnorelChallengeDaily":
					return new SelnorelChallengeDaily();
				// The key's class segment differs from the class built: the wire name
				// SelnorelEventChallenge creates FuzznetEventChallenge. Searching the code for the
				// wire name alone will not find the client class, and renaming either side needs
				// this case updated.
				case "EvneDor.MiderelTrollRace2.Challenge.SelnorelEventChallenge":
					return new FuzznetEventChallenge();
				case "EvneDor.MiderelTrollRace2.DailyChallenge.DailyChallengeResponse":
					return new DailyChallengeResponse();
				// Daily event bulletin variants; ItemSet shares their namespace and is listed with
				// them.
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventBulletin":
					return new DailyEventBulletin();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventCharacterBonus":
					return new DailyEventCharacterBonus();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventTemporaryItem":
					return new DailyEventTemporaryItem();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventMysteryBoxBonus":
					return new DailyEventMysteryBoxBonus();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemTrial":
					return new DailyEventItemTrial();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventOutfitDiscount":
					return new DailyEventOutfitDiscount();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventItemDiscount":
					return new DailyEventItemDiscount();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.ItemSet":
					return new ItemSet();
				case "EvneDor.MiderelTrollRace2.DailyEventBulletins.DailyEventFootballBonus":
					return new DailyEventFootballBonus();
				case "EvneDor.MiderelTrollRace2.EventChallengeLeaderboards.GetChallengeLeaderboardResponse":
					return new GetChallengeLeaderboardResponse();
				// A bare name works here, unlike Bulletin, because FriendChallenge is not a
				// namespace directly under EvneDor, so lookup reaches the using directives and
				// finds the class.
				case "EvneDor.MiderelTrollRace2.FriendChallenge.FriendChallenge":
					return new FriendChallenge();
				case "EvneDor.MiderelTrollRace2.FriendChallenge.GetFriendChallengesResponse":
					return new GetFriendChallengesResponse();
				case "EvneDor.MiderelTrollRace2.FriendChase.FriendChaseScore":
					return new FriendChaseScore();
				case "EvneDor.MiderelTrollRace2.FriendChase.GetFriendChaseStreamResponse":
					return new GetFriendChaseStreamResponse();
				case "EvneDor.MiderelTrollRace2.GameBulletins.SalesBulletin":
					return new SalesBulletin();
				case "EvneDor.MiderelTrollRace2.GameBulletins.PushSalesBulletin":
					return new PushSalesBulletin();
				case "EvneDor.MiderelTrollRace2.GameBulletins.OutfitSaleBulletin":
					return new OutfitSaleBulletin();
				case "EvneDor.MiderelTrollRace2.GhostHack.RetrieveGhostHackResponse":
					return new RetrieveGhostHackResponse();
				case "EvneDor.MiderelTrollRace2.Gifting.GiftBulletin":
					return new GiftBulletin();
				case "EvneDor.MiderelTrollRace2.LeaderboardOverride.DecoratedLeaderboardEntry":
					return new DecoratedLeaderboardEntry();
				case "EvneDor.MiderelTrollRace2.LeaderboardOverride.FriendRunCounter":
					return new FriendRunCounter();
				case "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetFriendRaceCountsResponse":
					return new GetFriendRaceCountsResponse();
				case "EvneDor.MiderelTrollRace2.LeaderboardOverride.GetLastWeeksLeaderboardRankResponse":
					return new GetLastWeeksLeaderboardRankResponse();
				case "EvneDor.MiderelTrollRace2.LeaderboardOverride.WeeklyRankedLeaderboardResponse":
					return new WeeklyRankedLeaderboardResponse();
				case "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxPrize":
					return new MysteryBoxPrize();
				case "EvneDor.MiderelTrollRace2.MysteryBox.MysteryBoxResponse":
					return new MysteryBoxResponse();
				// Store item packages, upgrades and reward packages; every key in this run ends
				// with exactly the name of the class it builds.
				case "EvneDor.MiderelTrollRace2.StoreItems.CoinPackage":
					return new CoinPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.GemPackage":
					return new GemPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.TokenPackage":
					return new TokenPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.FacebookPackage":
					return new FacebookPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.GenericUpgrade":
					return new GenericUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.ItemReferenceReward":
					return new ItemReferenceReward();
				case "EvneDor.MiderelTrollRace2.StoreItems.RocketUpgrade":
					return new RocketUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.DoubleJumpUpgrade":
					return new DoubleJumpUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.CoinBagUpgrade":
					return new CoinBagUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.MagnetUpgrade":
					return new MagnetUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierUpgrade":
					return new ScoreMultiplierUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.ScoreMultiplierBooster":
					return new ScoreMultiplierBooster();
				// The key spells Multipler exactly as the class does; only the string has to match
				// the server, so renaming the class must leave the key alone.
				case "EvneDor.MiderelTrollRace2.StoreItems.CoinMultiplerUpgrade":
					return new CoinMultiplerUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.MiderelUpgrade":
					return new MiderelUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.SkateboardUpgrade":
					return new SkateboardUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.CoinJumpUpgrade":
					return new CoinJumpUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.BoostStartUpgrade":
					return new BoostStartUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.InvincibilityUpgrade":
					return new InvincibilityUpgrade();
				case "EvneDor.MiderelTrollRace2.StoreItems.GenericRewardPackage":
					return new GenericRewardPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.BoostStartRewardPackage":
					return new BoostStartRewardPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.SkateboardRewardPackage":
					return new SkateboardRewardPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.ObjectTagRewardPackage":
					return new ObjectTagRewardPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.CoinRewardPackage":
					return new CoinRewardPackage();
				case "EvneDor.MiderelTrollRace2.StoreItems.GemRewardPackage":
					return new GemRewardPackage();
				// Leaderboard types; RankedLeaderboardNotReady below is built the same way as the
				// successful responses.
				case "EvneDor.Leaderboards.Ranked.LeaderboardRank":
					return new LeaderboardRank();
				case "EvneDor.Leaderboards.Ranked.GetRankedLeaderboardResponse":
					return new GetRankedLeaderboardResponse();
				case "EvneDor.Leaderboards.Ranked.GetRanksListResponse":
					return new GetRanksListResponse();
				case "EvneDor.Leaderboards.Ranked.RankedLeaderboardNotReady":
					return new RankedLeaderboardNotReady();
				case "EvneDor.Leaderboards.Standard.LeaderboardEntry":
					return new LeaderboardEntry();
				case "EvneDor.Leaderboards.Standard.GetLeaderboardResponse":
					return new GetLeaderboardResponse();
				case "EvneDor.Localisation.Core.GetLocalisedStringsResponse":
					return new GetLocalisedStringsResponse();
				case "EvneDor.NonSocialNetwork.SignIn.ConnectNonSocialResponse":
					return new ConnectNonSocialResponse();
				// Sign-in errors need a case like any other type to reach callers as typed
				// objects.
				case "EvneDor.NonSocialNetwork.SignIn.UserNameAlreadyExists":
					return new UserNameAlreadyExists();
				case "EvneDor.PushNotifications.Scheduled.ScheduledNotification":
					return new ScheduledNotification();
				case "EvneDor.Ribbit.LoadBalancing.GetServerListResponse":
					return new GetServerListResponse();
				case "EvneDor.Session.Simple.SimpleSignInResponse":
					return new SimpleSignInResponse();
				case "EvneDor.SimpleIAP.SimpleVerification.VerifyReceiptResponse":
					return new VerifyReceiptResponse();
				case "EvneDor.StaticDataAPI.Core.GetStaticDocumentResponse":
					return new GetStaticDocumentResponse();
				case "EvneDor.StaticDataAPI.Core.GetStaticDataResponse":
					return new GetStaticDataResponse();
				case "EvneDor.StaticDataAPI.Core.GetStaticDataTimeStampResponse":
					return new GetStaticDataTimeStampResponse();
				case "EvneDor.Store.Cache.GetStoreDataVersionResponse":
					return new GetStoreDataVersionResponse();
				// Store types from several namespaces follow; PurchaseFailed and NoSuchRewardCode
				// are the error cases among them.
				case "EvneDor.Store.Client.ClientStoreContainer":
					return new ClientStoreContainer();
				case "EvneDor.Store.Core.StoreCostPackage":
					return new StoreCostPackage();
				case "EvneDor.Store.Core.StoreRewardPackage":
					return new StoreRewardPackage();
				case "EvneDor.Store.Core.InAppPurchaseCost":
					return new InAppPurchaseCost();
				case "EvneDor.Store.Core.ClientStoreItem":
					return new ClientStoreItem();
				case "EvneDor.Store.Core.StoreItem":
					return new StoreItem();
				case "EvneDor.Store.Core.StoreFront":
					return new StoreFront();
				case "EvneDor.Store.Core.GetStoreFrontsResponse":
					return new GetStoreFrontsResponse();
				case "EvneDor.Store.Core.PurchaseFailed":
					return new PurchaseFailed();
				case "EvneDor.Store.FlashSales.GetFlashSalesResponse":
					return new GetFlashSalesResponse();
				case "EvneDor.Store.FlashSales.FlashSaleGroup":
					return new FlashSaleGroup();
				case "EvneDor.Store.FlashSales.FlashSalesRestriction":
					return new FlashSalesRestriction();
				case "EvneDor.Store.FlashSales.FlashSale":
					return new FlashSale();
				// NotificationInformation and BannerInformation belong to FlashSales, and their
				// keys carry that path.
				case "EvneDor.Store.FlashSales.NotificationInformation":
					return new NotificationInformation();
				case "EvneDor.Store.FlashSales.BannerInformation":
					return new BannerInformation();
				case "EvneDor.Store.RewardCode.RedeemRewardCodeResponse":
					return new RedeemRewardCodeResponse();
				case "EvneDor.Store.RewardCode.NoSuchRewardCode":
					return new NoSuchRewardCode();
				case "EvneDor.UserAccount.Common.BasicSocialUserInformation":
					return new BasicSocialUserInformation();
				// Unrecognised names leave the switch here rather than returning inside it, so the
				// single return below covers all of them.
				default:
					break;
			}
			// Null is the only not-found signal: ConvertObject then logs an editor warning when
			// "$classname" was present, and ConvertArray falls back to numeric or direct casting
			// for that element.
			return null;
		}
	}
}
