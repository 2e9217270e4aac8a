/*
 * Base for UI screens that keeps one current screen plus a static stack of screens it covers.
 * ShowMenu shows the screen's panel and pushes the previous current screen, which is hidden or,
 * when the new screen is a popup, only told ViewChange(false). HideMenu on the current screen pops
 * the stack and re-shows the screen beneath, or calls ViewChange(true) on it. The device back
 * button is routed to the current screen's BackButton, and panel lookups go through the cached UI
 * instance by screen name.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UIScreen : MonoBehaviour
{
	[Header("- UI Screen -")]
	public bool m_Popup;

	#region UI List Control
	/// <summary>
	/// Screens covered by the current one, in the order they were covered; the last entry is
	/// restored first.
	/// </summary>
	static List<UIScreen> m_Stack = new List<UIScreen>();
	
	static void StackPush(UIScreen lScreen)
	{
		m_Stack.Add(lScreen);
	}
	static UIScreen StackPop()
	{
		// An empty stack yields null instead of throwing.
		if (m_Stack.Count > 0)
		{
			UIScreen screen_ = m_Stack[m_Stack.Count - 1];
			m_Stack.RemoveAt(m_Stack.Count - 1);
			return screen_;
		}
		return null;
	}

    public static void PushWithoutShowing(UIScreen lScreen)
    {
        StackPush(lScreen);
    }
	
	public static void ClearStack(bool lHideActive)
	{
		// Each popped screen is off the stack and not current, so its HideMenu only hides its
		// panel. lHideActive also hides the current screen, which then finds the stack empty and
		// clears m_ScreenCurrent.
		while (m_Stack.Count > 0)
		{
			UIScreen screen = StackPop();
			if (screen.IsScreenActive)
			{
				screen.HideMenu();
			}
		}
		
		if (lHideActive && m_ScreenCurrent != null)
		{
			m_ScreenCurrent.HideMenu();
		}
	}
	
	static void StackRemove(UIScreen lScreen)
	{
		m_Stack.Remove(lScreen);
	}
	
	#region Static Helpers

	static UIScreen m_ScreenCurrent = null;
    public static UIScreen TopScreen
    {
        get { return m_ScreenCurrent; }
    }

	public static bool IsScreenInStack(UIScreen lScreen)
	{
		// The current screen counts as being in the stack.
		if (lScreen == m_ScreenCurrent)
		{
			return true;
		}
		for (int i = 0; i < m_Stack.Count; ++i)
		{
			if (m_Stack[i] == lScreen)
			{
				return true;
			}
		}
		return false;
	}
	#endregion

	#endregion

    public UI UiInstance
    {
        get
        {
            // Looked up on first use and cached.
            if (m_UiInstance == null)
            {
                m_UiInstance = UI.Instance;
            }
            return m_UiInstance;
        }
    }

    UI m_UiInstance;

    protected virtual string m_ScreenName { get { return string.Empty; } }
	public string ScreenName { get { return m_ScreenName; } }

	bool m_ScreenActive = false;
	public bool IsScreenActive { get { return m_ScreenActive; } }

	#region MonoBehaviour Functions

    public virtual void Awake()
    {
        
    }

    public virtual void Start()
	{
		
	}

	public virtual void OnEnable()
	{
		
	}

	public virtual void OnDisable()
	{
		// Marks the screen inactive but leaves m_ScreenCurrent and the stack unchanged.
		m_ScreenActive = false;
	}
	#endregion

	#region Menu Control

	public virtual void ShowMenu()
	{
		m_ScreenActive = true;

		GameController.Instance.BackButtonFN = BackButton;
        DisplayPanel(m_ScreenName, true);

		// Showing the screen that is already current re-shows its panel without pushing itself.
		if (m_ScreenCurrent != this)
		{
			if (m_ScreenCurrent != null)
			{
				// Pushing before hiding matters: the covered screen's HideMenu then finds itself
				// in the stack and pops nothing.
				StackPush(m_ScreenCurrent);

				// The popup flag of the screen being shown decides: a full screen hides the one
				// below, a popup leaves it visible and only calls ViewChange(false).
				if (!m_Popup)
				{
					m_ScreenCurrent.HideMenu();
				}
				else
				{
					m_ScreenCurrent.ViewChange(false);
				}
			}

			m_ScreenCurrent = this;
		}
        
        // Subclasses can override ShowMenu_InvokeNextFrame to act one frame after showing;
        // HideMenu and CloseMenu cancel it if the screen goes away first.
        this.InvokeFrameFF("ShowMenu_InvokeNextFrame", 1);
	}

    public virtual void ShowMenu_InvokeNextFrame()
    {
    }
	
	public virtual void HideMenu()
	{
		this.CancelInvokeFF("ShowMenu_InvokeNextFrame");

		m_ScreenActive = false;

		DisplayPanel(m_ScreenName, false);

		if (m_ScreenCurrent == this)
		{
			// A current screen that also sits in the stack restores nothing.
			if (!m_Stack.Contains(this))
			{
				if (m_Stack.Count == 0)
				{
					m_ScreenCurrent = null;
				}
				else
				{
					UIScreen oldscreen_ = m_ScreenCurrent;

					m_ScreenCurrent = StackPop();
					if (m_ScreenCurrent != null)
					{
						// The hidden screen's popup flag decides: after a full screen the one
						// beneath gets ShowMenu, which sees it is already current and pushes
						// nothing; after a popup it only gets ViewChange(true).
						if (!oldscreen_.m_Popup)
						{
							m_ScreenCurrent.ShowMenu();
						}
						else
						{
							m_ScreenCurrent.ViewChange(true);
						}

                        GameController.Instance.BackButtonFN = m_ScreenCurrent.BackButton;
					}
				}
			}
		}
		else
		{
			// Hiding a covered screen takes it out of the stack so it is not restored later.
			if (m_Stack.Contains(this))
			{
				StackRemove(this);
			}
		}
	}

	public virtual void CloseMenu()
	{
        // Unlike HideMenu, this clears the current screen without restoring anything from the
        // stack or resetting the back button handler.
        this.CancelInvokeFF("ShowMenu_InvokeNextFrame");

        m_ScreenActive = false;

		DisplayPanel(m_ScreenName, false);

		if (m_ScreenCurrent == this)
		{
			m_ScreenCurrent = null;
		}
	}

	public virtual void ViewChange(bool lStatus)
	{
	}
	
	#endregion

	#region UI Interaction

	protected virtual void BackButton()
	{
		//This is mostly the same behaviour as the Back Button on Device
		HideMenu();
	}

	protected UIPanel GetPanel(string lName)
	{
		return UiInstance.GetPanel(lName);
	}

	protected UIPanel DisplayPanel(string lName, bool lShow)
	{
        return UiInstance.DisplayPanel(lName, lShow);
    }

	protected virtual UISprite GetSprite(string lName)
	{
		return UiInstance.GetSprite(lName);
	}

	protected virtual UITexture GetTexture(string lName)
	{
		return UiInstance.GetTexture(lName);
	}

	protected virtual UILabel GetLabel(string lName)
	{
		return UiInstance.GetLabel(lName);
	}

	protected virtual UIButton GetButton(string lName)
	{
		return UiInstance.GetButton(lName);
	}
	#endregion

	/// <summary>
	/// Shows an in-app purchase's price as the app store gives it for this platform.
	/// </summary>
	protected void GetPriceFromStore(EvneDor.Store.Core.StoreItem lItem, UILabel lLabel)
	{
		// Only the first cost is used, and only when it is an in-app purchase cost; otherwise the
		// label is left as it was.
		EvneDor.Store.Core.InAppPurchaseCost lCost = lItem != null && lItem.Costs != null && lItem.Costs.Length > 0 ? lItem.Costs[0] as EvneDor.Store.Core.InAppPurchaseCost : null;
		if (lCost != null && lLabel != null)
		{
			// The iPhone player uses the iOS product id; every other platform uses the Google Play
			// one.
			string lProduct = Application.platform == RuntimePlatform.IPhonePlayer ? lCost.iOS : lCost.GooglePlay;
			lLabel.text = BrivaRo.Store.IAPManager.Provider.GetCostOfItem(lProduct);
		}
	}
}
