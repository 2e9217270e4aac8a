/// <summary>
/// Shows the coin tab of the shared shop as a popup. ShowMenu sets the store location to
/// Results_Store so purchase flows show the matching popups, and HideMenu resets it to Unknown. One
/// frame after showing, it opens the CurrencyCoins tab, or shows an error message instead when no
/// store-front data is loaded.
/// </summary>
public class MiniShopPopup : ShopBaseSingleton<MiniShopPopup>
{
    protected override string m_ScreenName
    {
        get { return "MiniShop"; }
    }

    public override void ShowMenu()
    {
        base.ShowMenu();

        // Assign this instance so that the right purchase/popups are shown.
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Results_Store;
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        if (StoreManager.Instance.StoreFrontList == null)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_NoStoreData.ToString()), null, null);
        }
        else
        {
            // Force showing the latest items from the store menu
            SelectTab(ShopBase.ETabs.CurrencyCoins, true);
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }
}
