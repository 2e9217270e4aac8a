/// <summary>
/// Gem currency display keyed by "Currency_Gems"; its add action opens the shop as a pop-up
/// directly on the gems tab.
/// </summary>
public class GemsContainer : CurrencyContainerBase
{
    protected override string m_CurrencyName
    {
        get { return "Currency_Gems"; }
    }
	
	//The Shop has Gems and Crystals, all other menus call AddGems. This ensures seamless UI by forcing gem selection
    public override void AddCoinsCallback()
    {
        ShopBaseSingleton<ShopMain>.Instance.ShowMenuWithOptions(new ShopMain.OpenOptions() { openTab = ShopBase.ETabs.CurrencyGems, isPopup = true });
    }
}
