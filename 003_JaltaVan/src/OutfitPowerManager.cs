using UnityEngine;
using AdvancedInspector;

[AdvancedInspector(true, true)]
// It makes a lot of sense to use a MonoBehavior rather than a static class. Even though there is only one instance used at any given time.
// Mostly, this is because we want to be able to drop it into a scene and only drag a prefab reference to it.
// So that we don't have to recompile for a simple data edit, and so that each scene has a different set of perks, etc..
// If this were a static class, we'd need to manually call a function to initialise each scene.
// Not insurmountable, but this way we get it all for free. ;)
public class OutfitPowerManager : SingletonMonoBehaviour<OutfitPowerManager>
{
    public ItemOutfitPower[] m_OutfitPowers = null;

    [Collection(EnumType = typeof(eOutfitPower), Sortable = false)]
    public string[] m_Icons;
    private HUDEndlessPage m_HUDEndlessPage;

    public void SetupPowers()
    {
        UISingletonScreen<HUDEndlessPage>.Instance.AddToScoreMultiplier(ScoreMultiplierPower());
    }

    public float PickupPowerSeconds(ePickups lPickup)
    {
        eOutfitPower lPower = eOutfitPower.None;
        switch(lPickup)
        {
            case ePickups.Magnet:
                lPower = eOutfitPower.MagnetTimer;
                break; 
            case ePickups.DoubleJump:
                lPower = eOutfitPower.DoubleJumpTimer;
                break;
            case ePickups.Trollcopter:
                lPower = eOutfitPower.TrollcopterTimer;
                break;
            case ePickups.Invincibility:
				lPower = eOutfitPower.InvincibilityTimer;
                break;
        }

        return FindPower(SingletonMonoBehaviour<CharacterManager>.Instance.CurrentOutfit,lPower);
    }

    private int ScoreMultiplierPower()
    {
        return FindPower(SingletonMonoBehaviour<CharacterManager>.Instance.CurrentOutfit, eOutfitPower.ScoreMultiplier);
    }

    private int FindPower(string lItem, eOutfitPower lPower)
    {
        if (lPower != eOutfitPower.None)
        {
            ItemOutfitPower lOutfitPower = FindItem(lItem);

            if (lOutfitPower != null)
            {
                OutfitPower lFoundPower = lOutfitPower.GetPower(lPower);

                if (lFoundPower != null)
                {
                    return lFoundPower.m_Value;
                }
            }
        }

        return 0;
    }

    public ItemOutfitPower FindItem(string lName)
    {
        for (int n = 0; n < m_OutfitPowers.Length; ++n)
        {
            if (m_OutfitPowers[n].m_ItemName == lName)
            {
                return m_OutfitPowers[n];
            }
        }

        return null;
    }

    public string FindIcon(eOutfitPower lItem)
    {
        return m_Icons[(int)lItem];
    }
}
