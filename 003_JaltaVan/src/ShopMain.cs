/*
 * The main shop. ShowMenuWithOptions opens it on a chosen tab, over the current screen when
 * isPopup is set, and remembers an action to run once the shop closes; plain ShowMenu opens it
 * with the default options. One frame after showing it builds the tab, or shows an error message
 * when no store data has loaded. While it is open the store location is Menu_Store, so purchases
 * show the matching popups.
 */
using System;

public class ShopMain : ShopBaseSingleton<ShopMain>
{
    public class OpenOptions
    {
        public ShopBase.ETabs openTab = ShopBase.ETabs.Boosts;
        public bool isPopup;
    }

    private OpenOptions m_Options;
    private Action m_OnClosed;

    protected override string m_ScreenName
    {
        get { return "Shop"; }
    }

    public void ShowMenuWithOptions(OpenOptions lOptions, Action lOnClosed = null)
    {
        m_Options = lOptions;
        m_OnClosed = lOnClosed;
        ShowMenu();
    }

    public override void ShowMenu()
    {
        // Shown again when a screen opened over it closes, it keeps its options.
        if (m_Options == null)
        {
            m_Options = new OpenOptions();
        }
        m_Popup = m_Options.isPopup;

        base.ShowMenu();

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Menu_Store;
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
            // Hiding emptied the grid, so the tab is always rebuilt.
            SelectTab(m_Options.openTab, true);
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();

        // Hidden under another full screen the shop stays open; it closes when it leaves the stack.
        if (!UIScreen.IsScreenInStack(this))
        {
            StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
            m_Options = null;

            Action lOnClosed = m_OnClosed;
            m_OnClosed = null;
            if (lOnClosed != null)
            {
                lOnClosed();
            }
        }
    }
}
