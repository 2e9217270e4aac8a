/*
 * Queues and shows an interstitial message when the player enters one of the configured submenus
 * from the main menu. Panel events only raise a pending flag; Update then checks the screen stack
 * and reacts only when submenu presence changes. While a submenu is the top screen, it asks the
 * message manager each frame to show a message for the submenu space.
 */
using UnityEngine;

public class SubMenuInterstitialMessage : InterstitalMessage
{
	[SerializeField]
	private UIScreen[] m_SubMenus;

	private bool m_SubMenusActive;
	private bool m_CheckPending;

	const string kSubMenuSpaceName = "SubMenuInterstitials";
	const string kSubMenuInterstialMsgName = "Interstitial";

	public static void CreateMessage()
	{
		SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.CreateMessage(kSubMenuInterstialMsgName);
	}

	protected override MiderelAdverts.AdSector GetAdSector()
	{
		return MiderelAdverts.AdSector.SUBMENU_INTERSTITIAL;
	}

	public override void Start ()
	{
        base.Start ();

		UI.Instance.OnPanelEnabled += OnUIPanelChanged;
		UI.Instance.OnPanelDisabled += OnUIPanelChanged;

		for (int i = 0; i < m_SubMenus.Length; i++) {
			if (m_SubMenus [i] == null) {
				Debug.LogError("[SubMenuInterstitial] Did not expect Null sub menu!", gameObject);
			}
		}
	}

	void OnDestroy()
	{
		UI.Instance.OnPanelEnabled -= OnUIPanelChanged;
		UI.Instance.OnPanelDisabled -= OnUIPanelChanged;
	}

	void OnUIPanelChanged(UIPanel pPanel)
	{
		if (SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.MainMenu)
			return;

		// Deferring the stack check to Update means several panel events in one frame cost a
		// single check.
		m_CheckPending = true;
	}

	void Update()
	{
		if (m_CheckPending)
		{
			bool subMenusInStack = HasSubmenusInStack();

			if (subMenusInStack != m_SubMenusActive)
			{
				m_SubMenusActive = subMenusInStack;
				
				if (m_SubMenusActive)
				{
					MoonBug.Log("[SubMenuInterstitial] Entered SubMenu");

					// Marking the space visited first resets its message count and raises its
					// visit count, which decides whether messages without showOnFirstVisit may
					// appear.
					SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.MarkSpaceAsVisited(kSubMenuSpaceName);
					
					CreateMessage();
				}
				else
				{
					MoonBug.Log("[SubMenuInterstitial] Exited SubMenu");
				}
			}

			m_CheckPending = false;
		}

		// submenu still active waiting for global update

		if (m_SubMenusActive && System.Array.IndexOf(m_SubMenus, UIScreen.TopScreen) != -1)
		{
			// A message that gets shown leaves the queue, so repeated calls do not show it again;
			// with nothing fitting, the call returns false.
			SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.TryShowMessage(kSubMenuSpaceName);
		}
	}

	/// <summary>
	/// Checks each submenu to see if it's in the current stack. I.e still active after transition to other screens
	/// </summary>
	/// <returns><c>true</c>, if submenus in stack was hased, <c>false</c> otherwise.</returns>
	bool HasSubmenusInStack()
	{
		for (int i = 0; i < m_SubMenus.Length; i++)
		{
			if (UIScreen.IsScreenInStack(m_SubMenus[i]))
				return true;
		}

		return false;
	}
}
