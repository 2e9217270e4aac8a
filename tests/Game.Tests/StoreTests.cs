using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

// The store's tests: the client pointed at a stand-in server that serves the shipped catalogue.
public abstract class StoreSceneTest : SceneTest
{
    /// <summary>
    /// The shared fixture, reached by tests that edit the server's data folder.
    /// </summary>
    protected readonly ServerProcess m_Server;

    protected StoreSceneTest(ServerProcess lServer)
    {
        m_Server = lServer;
        lServer.PointClientHere();
        // The overwrite runs before every test, so an edit one test makes to the catalogue is gone
        // for the next test on the same server.
        File.Copy(Path.Combine(ProjectFolder, "stubs/Server/Data/StoreFronts.json"), Path.Combine(lServer.DataFolder, "StoreFronts.json"), true);
        // The store lives as long as the player's process: a new start makes a new one.
        typeof(StoreManager).GetProperty("Instance").SetValue(null, new StoreManager());
    }

    protected static User Player
    {
        get { return User.Instance; }
    }

    /// <summary>
    /// Reads an integer setting from the current player; tests use it to check currencies and
    /// upgrade levels after a click.
    /// </summary>
    protected static int Setting(string lKey)
    {
        int lValue;
        Player.GetSetting(lKey, out lValue);
        return lValue;
    }

    protected static void Click(Component lRoot, string lPath)
    {
        UICamera.Click(lRoot.transform.Find(lPath).gameObject);
    }

    /// <summary>Boots a player with the given coins and gems to the main menu, and waits for the
    /// store's catalogue from the server and the first save to the cloud.</summary>
    protected static void Boot(int lCoins, int lGems)
    {
        LoadScene();
        // The currencies are set once the scene is loaded and before the main menu wait, as cloud
        // settings, so the following wait can see the coins key in the cloud document.
        Player.SetSettingCloud("Currency_Coins", lCoins);
        Player.SetSettingCloud("Currency_Gems", lGems);
        Assert.True(Wait(() => Game.state == GameController.State.MainMenu));
        // The shop's prices depend on the catalogue, so tests wait for at least one store front
        // before opening the shop.
        Assert.True(Wait(() => StoreManager.Instance.StoreFrontList.Length > 0 && Player.IsKeyInCloudDocument("Currency_Coins")));
    }

    protected static void OpenShop()
    {
        MainMenuScreen.Instance.OpenShopMain();
        Assert.True(Wait(() => ShopMain.Instance.transform.Find("Shop/ScrollView/Grid/Magnet") != null));
    }
}

public class StoreTests : StoreSceneTest, IClassFixture<ServerProcess>
{
    public StoreTests(ServerProcess lServer) : base(lServer)
    {
    }

    [Fact]
    public void StoreFrontsFromTheServerPriceTheShopsItems()
    {
        string lCatalogue = Path.Combine(m_Server.DataFolder, "StoreFronts.json");
        // The edit lands in the server's copy before Boot, so the client fetches the changed price
        // on its first request.
        File.WriteAllText(lCatalogue, File.ReadAllText(lCatalogue).Replace("\"Coins\": 500", "\"Coins\": 750"));

        Boot(0, 0);
        OpenShop();

        Assert.Contains("750", Texts(ShopMain.Instance));
        NoException();
    }

    [Fact]
    public void BuyingTheUpgradeTakesItsCoinsAndRaisesItsLevelAndTooFewCoinsOpenNeedMore()
    {
        // With 600 coins the first magnet level costs 500, leaving 100, and the next level's 1000
        // is more than that.
        Boot(600, 0);
        OpenShop();
        // A new player's first purchase goes through the tutorial's copy of the tile.
        Assert.True(Wait(() => PurchaseTutorial.Instance.clone != null));
        Click(PurchaseTutorial.Instance.clone.transform, "BuyButton");

        Assert.Equal(100, Setting("Currency_Coins"));
        Assert.Equal(1, Setting("Upgrade_Magnet"));
        Assert.Contains("1000", Texts(ShopMain.Instance));
        Assert.Equal(1, Setting("UITutorialValue"));

        // This second buy fails on price, so the coins and the level stay as they were and the
        // need-more popup opens.
        Click(ShopMain.Instance, "Shop/ScrollView/Grid/Magnet/BuyButton");

        Assert.True(NeedMorePopup.Instance.IsScreenActive);
        Assert.Equal(100, Setting("Currency_Coins"));
        Assert.Equal(1, Setting("Upgrade_Magnet"));
        ShopMain.Instance.OnMoreInfo();
        Assert.True(DisclaimerPopup.Instance.IsScreenActive);
        NoException();
    }

    [Fact]
    public void ARealMoneyGemPackEndsUnpaidAndCreditsNothing()
    {
        Boot(0, 0);
        MainMenuScreen.Instance.GetComponentInChildren<GemsContainer>().AddCoinsCallback();
        Assert.True(Wait(() => ShopMain.Instance.transform.Find("Shop/ScrollView/Grid/Currency_22") != null));

        Click(ShopMain.Instance, "Shop/ScrollView/Grid/Currency_22/BuyButton");

        // A message shows, the wait panel is closed and no gems are credited.
        Assert.True(Message.Instance.IsScreenActive);
        Assert.False(UI.Instance.GetPanel("Wait").gameObject.activeSelf);
        Assert.Equal(0, Setting("Currency_Gems"));
        NoException();
    }

    [Fact]
    public void TheGemTutorialGivesFiveGemsOnce()
    {
        Boot();
        GemTutorial.Instance.ShowMenu();
        GemTutorial.Instance.HideMenu();
        GemTutorial.Instance.ShowMenu();

        // Showing the menu again after hiding it leaves it closed, and the gems stay at five
        // rather than ten.
        Assert.False(GemTutorial.Instance.IsScreenActive);
        Assert.Equal(5, Setting("Currency_Gems"));
        NoException();
    }
}

// The character screens, against a server of their own: on the store tests' server, a later
// player's first cloud sync may bring the sync screen up over the wheel.
public class CharacterScreenTests : StoreSceneTest, IClassFixture<CharacterServer>
{
    public CharacterScreenTests(CharacterServer lServer) : base(lServer)
    {
    }

    [Fact]
    public void AnOutfitBoughtOnTheWheelIsEquippedAndSavedAndTokensUnlockTheTokenOutfit()
    {
        // The outfit costs all 1000 coins, which the zero balance checked below confirms.
        Boot(1000, 0);
        MainMenuScreen.Instance.ChangeOutfitCallback();
        Assert.True(Wait(() => Character.Instance.transform.Find("CharacterUpdate/CustomisationPanel/ScrollView/ItemGrid/Gear_32") != null));
        Assert.True(Wait(() => Texts(Character.Instance).Contains("Hugo")));

        Click(Character.Instance, "CharacterUpdate/CustomisationPanel/ScrollView/ItemGrid/Gear_32");
        Assert.True(Wait(() => Texts(Character.Instance).Contains("Buy")));
        Click(Character.Instance, "CharacterUpdate/Purchase/ManagedButton GearBuyUpgrade");
        Character.Instance.Item_EquipCallback();

        Assert.Equal(0, Setting("Currency_Coins"));
        Assert.True(Player.CheckPurchase(32));
        string lOutfit;
        Player.GetSetting("Outfit_Outfit", out lOutfit);
        Assert.Equal("hugolinacharacter_hugolina_outfit", lOutfit);

        Click(Character.Instance, "CharacterUpdate/CustomisationPanel/ScrollView/ItemGrid/Gear_33");
        Assert.True(Wait(() => TokenTutorial.Instance.IsScreenActive));
        Assert.Contains("0/3", Texts(Character.Instance));
        // Setting three tokens and asking for an unlock check grants the token outfit without a
        // further purchase.
        Player.SetSettingCloud("Tokens_Hugo", 3);
        CharacterManager.Instance.CheckForTokenUnlocks();
        Assert.True(Player.CheckPurchase(33));
        NoException();
    }
}

/// <summary>
/// A subclass with no members of its own, so this test class gets its own fixture type and
/// therefore its own server process.
/// </summary>
public class CharacterServer : ServerProcess
{
}
