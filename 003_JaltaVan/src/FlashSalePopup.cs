/*
 * Flash sale screen that, while active, refreshes a label each frame with the time left until the
 * base class's target time.
 */
using EvneDor;
using EvneDor.MiderelTrollRace2.GameBulletins;
using UnityEngine;

public class FlashSalePopup : SalePopupBase<FlashSalePopup>
{
	[Header("Flash Sale Variables")]
	public UILabel TimeLeft;

	protected override string m_ScreenName
	{
		get { return "FlashSale"; }
	}

	public override void Update()
	{
		if (IsScreenActive == false)
		{
			return;
		}

		base.Update();

		TimeLeft.text = GetTimeRemainString();
	}

	public string GetTimeRemainString()
	{
		var timeSpan = _targetTime - FuzzNetTime.UtcNow;
		return timeSpan.ToReadableString();
	}
}
