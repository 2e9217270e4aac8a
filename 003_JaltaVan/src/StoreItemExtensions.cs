/*
 * Extension helpers for store items. They test reward tags against a character or the device
 * performance level, and collect playable characters, following item-reference rewards into other
 * items. They also build sprite names, thumbnail paths, locale ids and meta tags from the item's
 * Name.
 */
using System.Collections.Generic;
using System.Linq;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2;
using EvneDor.MiderelTrollRace2.StoreItems;

public static class StoreItemExtensions
{
    /// <summary>
    /// True when there are no rewards or no character is given; otherwise true only if some
    /// ObjectTagRewardPackage tag equals the name exactly.
    /// </summary>
    public static bool CheckCharacter(this StoreItem pStoreItem, string pCharacter)
    {
        if (pStoreItem.Rewards == null || pStoreItem.Rewards.Length == 0 || string.IsNullOrEmpty(pCharacter))
        {
            return true;
        }

        for (int i = 0; i < pStoreItem.Rewards.Length; i++)
        {
            if (pStoreItem.Rewards[i] is ObjectTagRewardPackage && ((ObjectTagRewardPackage)pStoreItem.Rewards[i]).Tag == pCharacter)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the characters collected by the list overload as an array.
    /// </summary>
    public static eAvatar[] GetCharacters(this StoreItem pStoreItem)
    {
        List<eAvatar> avatars = new List<eAvatar>();
        pStoreItem.GetCharacters(ref avatars);
        return avatars.ToArray();
    }

    /// <summary>
    /// Adds characters from tag rewards whose tag appears in CharacterNames and converts to an
    /// avatar, skipping ones already in the list. ItemReferenceReward entries recurse into the
    /// referenced item with the same list, so duplicates are skipped across levels. Rewards is read
    /// without a null check, so it must be non-null here.
    /// </summary>
    public static void GetCharacters(this StoreItem pStoreItem, ref List<eAvatar> avatars)
    {
        for (int i = 0; i < pStoreItem.Rewards.Length; i++)
        {
            var objectTagRewardPackage = pStoreItem.Rewards[i] as ObjectTagRewardPackage;
            if (objectTagRewardPackage != null)
            {
                int charIndex = System.Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, objectTagRewardPackage.Tag);
                eAvatar avatarFromIndex;
                if (SingletonMonoBehaviour<CharacterManager>.Instance.TryConvertToAvatar(charIndex, out avatarFromIndex) && !avatars.Contains(avatarFromIndex))
                {
                    avatars.Add(avatarFromIndex);
                }
            }
            var itemReferenceReward = pStoreItem.Rewards[i] as ItemReferenceReward;
            if (itemReferenceReward != null)
            {
                var referencedItem = StoreManager.Instance.FindItemFromReference(itemReferenceReward);
                if (referencedItem != null)
                {
                    referencedItem.GetCharacters(ref avatars);
                }
            }
        }
    }

    /// <summary>
    /// After the list is shuffled, its first entry is returned, or null when no character is found.
    /// </summary>
    public static eAvatar? GetRandomCharacter(this StoreItem pStoreItem)
    {
        List<eAvatar> avatars = new List<eAvatar>();
        pStoreItem.GetCharacters(ref avatars);
        avatars.Shuffle();

        for (int i = 0; i < avatars.Count; i++)
        {
            return avatars[i];
        }
        return null;
    }

    /// <summary>
    /// The first tag reward named Low, Medium or High decides the result, and other tags are
    /// skipped. Low needs level &gt;= LOW, Medium accepts UNKNOWN or &gt;= MEDIUM, and High needs
    /// exactly HIGH. Items with no such tag return true.
    /// </summary>
    public static bool CheckPerformance(this StoreItem pStoreItem)
    {
        if (pStoreItem.Rewards == null || pStoreItem.Rewards.Length == 0)
        {
            return true;
        }

        for (int i = 0; i < pStoreItem.Rewards.Length; i++)
        {
            if (pStoreItem.Rewards[i] is ObjectTagRewardPackage)
            {
                switch (((ObjectTagRewardPackage)pStoreItem.Rewards[i]).Tag)
                {
                    case "Low":
                        if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel >= PerformanceDetector.PerformanceLevel.LOW)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    case "Medium":
                        if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.UNKNOWN ||
                            SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel >= PerformanceDetector.PerformanceLevel.MEDIUM)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    case "High":
                        if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// True as soon as a tag reward names an entry in CharacterNames; it does not check conversion
    /// to an avatar.
    /// </summary>
    public static bool HasKnownCharacters(this StoreItem pStoreItem)
    {
        for (int i = 0; i < pStoreItem.Rewards.Length; i++)
        {
            var objectTagRewardPackage = pStoreItem.Rewards[i] as ObjectTagRewardPackage;
            if (objectTagRewardPackage != null)
            {
                int charIndex = System.Array.IndexOf(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames, objectTagRewardPackage.Tag);
                if(charIndex != -1)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// For example, the name Hat gives Icon_Hat.
    /// </summary>
    public static string GetGenericItemSpriteName(this EvneDor.Store.Core.StoreItem pStoreItem)
    {
        return "Icon_" + pStoreItem.Name;
    }

    /// <summary>
    /// Names starting with Skateboard use the shared Thumbnails folder; all others use a
    /// per-character folder chosen by pCharacterIndex.
    /// </summary>
    [System.Obsolete("Use GetThumbnailPath instead")]
    public static string GetClothingItemTexturePath(this EvneDor.Store.Core.StoreItem pStoreItem, int pCharacterIndex)
    {
        if (pStoreItem.Name.StartsWith("Skateboard"))
        {
            return "Thumbnails/" + pStoreItem.Name;
        }
        else
        {
            return string.Format("Characters/{0}/Thumbnails/{1}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterNames[pCharacterIndex], pStoreItem.Name);
        }
    }

    /// <summary>
    /// Every item maps to Thumbnails/&lt;Name&gt;, with no per-character folder.
    /// </summary>
    public static string GetThumbnailPath(this EvneDor.Store.Core.StoreItem pStoreItem)
    {
        return string.Format("Thumbnails/{0}", pStoreItem.Name);
    }

    public static string GetLocaleId(this EvneDor.Store.Core.StoreItem pStoreItem)
    {
        return GetLocalisedId(pStoreItem.Name);
    }

    /// <summary>
    /// Drops the last underscore and what follows, so Hat_Red_02 gives Hat_Red; names starting with
    /// Skateboard, or with no underscore, are returned unchanged.
    /// </summary>
    public static string GetLocalisedId(string lStoreItemName)
    {
        if (lStoreItemName.StartsWith("Skateboard") || !lStoreItemName.Contains("_"))
        {
            return lStoreItemName;
        }
        else
        {
            return lStoreItemName.Substring(0, lStoreItemName.LastIndexOf("_"));
        }
    }

    public static string[] GetMetaTags(this EvneDor.Store.Core.StoreItem pStoreItem)
    {
        // Splits on commas and trims each part, so "a, b" gives ["a","b"].
        string[] allTags = pStoreItem.MetaTag.Split(',');
        for (int i = 0; i < allTags.Length; i++)
        {
            allTags[i] = allTags[i].Trim();
        }
        return allTags;
    }

    /// <summary>
    /// This should only be used for items that require an custom icon, 
    /// Icons should ALWAYS start with 'Icon_' if there gets called based of the LocalisationID 
    /// Example Icon_XX_01, else use expected mapping
    /// Mapping should only be use for backward compatibility for exisiting resource names
    /// </summary>
    static Dictionary<string, string> m_IconMapping = new Dictionary<string, string>()
    {
        { "Icon_DoubleCoins", "Icon_Graphic_DoubleCoins"},
        { "Icon_StarterPack", "Icon_Graphic_StarterPack"},
        { "Icon_CelebrityPack", "Icon_Graphic_CelebrityPack"},
        { "Icon_StarPack", "Icon_Graphic_StarPack"},
        { "Icon_SuperstarPack", "Icon_Graphic_SuperstarPack"},
        { "Icon_SuperstarSkaterPack", "Icon_Graphic_SuperstarSkaterPack"},

        { "Icon_BoostScore", "Icon_Graphic_BoostScore"},
        { "Icon_BoostStart", "Icon_Graphic_BoostStart"},
        { "Icon_MysteryBox", "Icon_Graphic_MysteryBox"},
        { "Icon_Rocket", "Icon_Graphic_Rocket"},
        { "Icon_Magnet", "Icon_Graphic_Magnet"},
        { "Icon_ScoreMultiplier", "Icon_Graphic_ScoreMultiplier"},
        { "Icon_CoinMultiplier", "Icon_Graphic_CoinMultiplier"},
        { "Icon_CoinBag", "Icon_Graphic_CoinBag"},
        { "Icon_DoubleJump", "Icon_Graphic_DoubleJump"},
        { "Icon_Trollcopter", "Icon_Graphic_Trollcopter"},
        { "Icon_Invincibility", "Icon_Graphic_Invincibility"},

        { "Icon_MysteryBox0", "Icon_MysteryChest_Tier0"},
        { "Icon_MysteryBox1", "Icon_MysteryChest_Tier1"},
        { "Icon_MysteryBox2", "Icon_MysteryChest_Tier2"},
        { "Icon_MysteryBox3", "Icon_MysteryChest_Tier3"},
    };
    /// <summary>
    /// One fixed name gets a set icon. Items whose first cost is an InAppPurchaseCost keep their
    /// full name, and others keep only the text before the first underscore, so Hat_02 gives
    /// Icon_Hat. The result is then replaced through m_IconMapping if listed, e.g. Icon_Rocket
    /// becomes Icon_Graphic_Rocket.
    /// </summary>
    public static string GetSpriteName(this EvneDor.Store.Core.StoreItem lStoreItem)
    {
        string spriteName = string.Empty;
        if (lStoreItem.Name.Equals("IAP_FreeChinaCoins"))
        {
            spriteName = "Icon_coinspack1";
        }
        else
        {
            bool isIapCost = lStoreItem.Costs != null && lStoreItem.Costs.Length > 0 && lStoreItem.Costs[0] is InAppPurchaseCost;

            // we only want to strip the suffix if it's not an IAP offer as we dont appen anything in there case
            if (!isIapCost && lStoreItem.Name.Contains("_")) 
            {
                // Unlike GetLocalisedId, this cuts at the first underscore, not the last.
                spriteName = string.Format("Icon_{0}", lStoreItem.Name.Split(new char[] { '_' })[0]);
            }
            else
            {
                spriteName = string.Format("Icon_{0}", lStoreItem.Name);
            }
        }

        if (m_IconMapping.ContainsKey(spriteName))
            spriteName = m_IconMapping[spriteName];

        return spriteName;
    }
}
