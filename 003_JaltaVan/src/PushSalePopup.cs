	/*
	 * Push-sale screen that marks the active sale as seen whenever it closes with a sale active,
	 * and asks the player to confirm before closing.
	 */
	using UnityEngine;

	public class PushSalePopup : SalePopupBase<PushSalePopup>
	{
		protected override string m_ScreenName
		{
			get { return "PushSale"; }
		}

		public override void HideMenu()
		{
			base.HideMenu();

			// Mark the current Push Sale as seen
			if (PushSaleMgr.Instance.activeSale != null)
				PushSaleMgr.Instance.MarkAsSeen();
		}

		public void TryHideMenu()
		{
			// HideMenu runs only on the yes answer; the no answer leaves the screen open.
			Message.Instance.DisplayYesNoMessage(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.PushSale_Confirm_Title.ToString()), LocalisationManager.Instance.GetLocalisation(LocalisationEnum.PushSale_Confirm_Message.ToString()), () => {HideMenu();}, () => {}, null);
		}
	}
