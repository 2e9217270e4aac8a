/*
 * Screen that previews and grants the one-time reward for signing in with Facebook. ShowMenu fills
 * the grid from the configured reward list. A second PopulateGrid overload takes a StoreItem and
 * converts its reward packages into the same FacebookSigninRewards form. Either way, one tile per
 * reward is cloned from a template and given localised text plus a sprite or thumbnail.
 * ApplyRewards hides the screen, credits each reward through cloud settings, and sets the
 * "Facebook.RewardReceived" flag that RewardReceived reads back. HideMenu destroys the tiles.
 */
using UnityEngine;

using EvneDor;
using EvneDor.MiderelTrollRace2;
using EvneDor.MiderelTrollRace2.StoreItems;
using EvneDor.Store.Extra;
using EvneDor.Store.Core;

public class FacebookReward : UISingletonScreen<FacebookReward> {

    /// <summary>
    /// The numeric values index m_SpriteNames and the member names form localisation keys in
    /// FacebookRewardName, so renumbering or renaming a member changes both lookups.
    /// </summary>
    public enum ERewardType
    {
        kRewardCoins = 0,
        kRewardGems = 1,
        kRewardBoostStart = 2,
        kRewardScoreBoost = 3,
        kRewardBoards = 4,
        kGoldLuckyDice = 5,
        kRewardStoreItem = 6,
    };

    [System.Serializable]
    public class FacebookSigninRewards
    {
       public ERewardType rewardType;
       public int quantity;
    }

    public GameObject m_FaceBookRewardLeft;

    public GameObject m_Grid;

    /// <summary>
    /// Indexed by (int)rewardType for sprite tiles, e.g. kGoldLuckyDice reads entry 5, so the array
    /// must reach every type shown this way.
    /// </summary>
    public string[] m_SpriteNames;

    protected override string m_ScreenName
    {
        get
        {
            return "FacebookReward";
        }
    }

    public bool RewardReceived
    {
        get
        {
            bool lReceived;
            User.Instance.GetSetting("Facebook.RewardReceived", out lReceived);
            return lReceived;
        }
    }

    public override void ShowMenu()
    {
        // A null tile template falls back to m_FaceBookRewardLeft, and the empty promo string
        // selects the plain localisation keys.
        PopulateGrid(m_Grid, SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.FacebookRewards(), null, "");
        base.ShowMenu();
    }

    public override void HideMenu()
    {
        base.HideMenu();
        //clean up downloaded textures
        if (m_Grid != null)
        {
            Generic.DestroyChildren(m_Grid);
        }
    }

    public void ApplyRewards()
    {
        // Hiding first destroys the preview tiles before anything is granted.
        HideMenu();

        FacebookSigninRewards[] rewards = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.FacebookRewards();

        for (int i = 0; i < rewards.Length; i++)
        {
            // kRewardBoards and kRewardStoreItem grant nothing here; kGoldLuckyDice ignores
            // quantity and adds one random mystery-box prize per entry.
            switch (rewards[i].rewardType)
            {
                case ERewardType.kRewardCoins:
                    User.Instance.IncrementSettingCloud("Currency_Coins", rewards[i].quantity);
                    break;
                case ERewardType.kRewardGems:
                    User.Instance.IncrementSettingCloud("Currency_Gems", rewards[i].quantity);
                    break;
                case ERewardType.kRewardBoostStart:
                    User.Instance.IncrementSettingCloud("Boost_BoostStart", rewards[i].quantity);
                    break;
                case ERewardType.kRewardScoreBoost:
                    User.Instance.IncrementSettingCloud("Boost_BoostScore", rewards[i].quantity);
                    break;
                case ERewardType.kGoldLuckyDice:
                    MysteryBoxRewardsPage.Instance.AddPendingMysteryBoxPrize(MysteryBoxRewardsPage.Instance.m_MysteryBoxRequest_Facebook.AddRandomPrize());
                    MysteryBoxRewardsPage.Instance.ShowMenu();
                    break;
                case ERewardType.kRewardStoreItem:
                    break;
            }
        }

        // The HUD values are refreshed after the increments, and only then is the flag set that
        // makes RewardReceived true.
        SingletonMonoBehaviour<UI>.Instance.UpdateValues();
        User.Instance.SetSettingCloud("Facebook.RewardReceived", true);
        //shouldn't need a save here since setting stored in cloud
        SingletonMonoBehaviour<BadgeManager>.Instance.RefreshBadgesForScreen(SingletonMonoBehaviour<UI>.Instance.GetPanel("MainMenu"));
    }

    public void PopulateGrid(GameObject lGrid, StoreItem lStoreItem, GameObject lRewardTile, string lPromo)
    {
        // One slot per reward package; an unrecognised package or an unresolved item reference
        // leaves its slot null, and the other overload skips null slots.
        FacebookSigninRewards[] rewards = new FacebookSigninRewards[lStoreItem.Rewards.Length];

        FacebookSigninRewards reward;
        for (int i = 0; i < lStoreItem.Rewards.Length; i++)
        {
            reward = new FacebookSigninRewards();

            if (lStoreItem.Rewards[i] is GemRewardPackage)
            {
                reward.rewardType = ERewardType.kRewardGems;
                reward.quantity = (lStoreItem.Rewards[i] as GemRewardPackage).Gems;
            }
            else if (lStoreItem.Rewards[i] is CoinRewardPackage)
            {
                reward.rewardType = ERewardType.kRewardCoins;
                reward.quantity = (lStoreItem.Rewards[i] as CoinRewardPackage).Coins;
            }
            else if (lStoreItem.Rewards[i] is BoostStartRewardPackage)
            {
                reward.rewardType = ERewardType.kRewardBoostStart;
                reward.quantity = (lStoreItem.Rewards[i] as BoostStartRewardPackage).Count;
            }
            else if (lStoreItem.Rewards[i] is ItemReferenceReward)
            {
                StoreItem item = StoreManager.Instance.FindItemFromReference(lStoreItem.Rewards[i] as ItemReferenceReward);
                if (item != null)
                {
                    reward.rewardType = ERewardType.kRewardStoreItem;
                    // For store items the quantity field carries the item ID, which the other
                    // overload passes back to GetStoreItem.
                    reward.quantity = item.ItemId;
                }
                else reward = null;

            }
            else
            {
                reward = null;
            }

            if (reward != null)
            {
                rewards[i] = reward;
            }
        }

        PopulateGrid(lGrid, rewards, lRewardTile, lPromo);
    }

    public void PopulateGrid(GameObject lGrid, FacebookSigninRewards[] lFacebookLoginRewards, GameObject lRewardTile, string lPromo)
    {
        if (lGrid != null)
        {
            //cleanup existing tiles/textures first
            Generic.DestroyChildren(lGrid);

            if (lRewardTile == null)
            {
                lRewardTile = m_FaceBookRewardLeft;
            }

            GameObject tile;
            FacebookSigninRewards reward = null;
            Transform trans = null;
            UITexture texture = null;
            string value = string.Empty;

            for (int i = 0; i < lFacebookLoginRewards.Length; i++)
            {
                reward = lFacebookLoginRewards[i];
                if (reward != null)
                {
                    // The template is cloned under the grid and forced onto the grid's layer so it
                    // draws with the rest of the panel.
                    tile = NGUITools.AddChild(lGrid, lRewardTile);
                    Generic.ForceLayer(tile, lGrid.layer);

                    if (reward.rewardType == ERewardType.kRewardStoreItem)
                    {
                        StoreItem item = StoreManager.Instance.GetStoreItem(reward.quantity);

                        // The promo-suffixed key is tried first and falls back to the bare item
                        // name when it has no localisation.
                        value = item.Name + lPromo;
                        if (!SingletonMonoBehaviour<LocalisationManager>.Instance.HasLocalisation(value))
                        {
                            value = item.Name;
                        }

                        // The tile template must contain this child path, or the lookup fails with
                        // an exception.
                        UILabel description = tile.transform.Find("DescriptionAnchor/Description").GetComponent<UILabel>();
                        description.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(value);

                        trans = tile.transform.Find("Item/Sprite");
                        if (trans != null)
                        {
                            trans.gameObject.SetActive(false);
                        }

                        trans = tile.transform.Find("Item/Texture");
                        if (trans != null)
                        {
                            texture = trans.GetComponent<UITexture>();
                            if (texture != null)
                            {
                                // Store-item tiles hide the sprite and show a thumbnail loaded
                                // from Resources at the item's path instead.
                                texture.mainTexture = (Texture2D)Resources.Load(item.GetThumbnailPath(), typeof(Texture2D));
                                trans.gameObject.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        // For example, kRewardCoins with an empty promo gives the key
                        // "FacebookReward_kRewardCoins", and its localised text is formatted with
                        // the quantity as {0}.
                        value = FacebookRewardName(reward) + lPromo;
                        if (!SingletonMonoBehaviour<LocalisationManager>.Instance.HasLocalisation(value))
                        {
                            value = FacebookRewardName(reward);
                        }

                        string output = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(value);
                        UILabel description = tile.transform.Find("DescriptionAnchor/Description").GetComponent<UILabel>();
                        description.text = string.Format(output, reward.quantity);

                        trans = tile.transform.Find("Item/Sprite");
                        if (trans != null)
                        {
                            SingletonMonoBehaviour<UI>.Instance.SetSprite(trans.GetComponent<UISprite>(), m_SpriteNames[(int)reward.rewardType]);
                        }
                    }
                }
            }

            // The grid component is enabled only after all tiles have been added.
            lGrid.GetComponent<UIGrid>().enabled = true;
        }
    }

    private string FacebookRewardName(FacebookSigninRewards lReward)
    {
        return "FacebookReward_" + lReward.rewardType.ToString();
    }
}
