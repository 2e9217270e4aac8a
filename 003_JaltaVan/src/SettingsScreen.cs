/*
 * Builds the settings list from the serialized AllSettings array, with one prefab panel under
 * m_table for each entry that is shown. Each panel's toggle or button first runs the entry's own
 * onClick, one of the Settings*Callback methods, which receives the SettingInfo. It then runs
 * SettingChanged, which only sets m_UpdatePanelPending, and Update redraws the panels once on a
 * later active frame. Async work such as social login, game-service sign-in and purchase restore
 * sets the same flag, or calls UpdateSettingsPanels directly, when it completes. ShowMenu clears
 * the one-shot ticks and HideMenu destroys every panel, so each visit starts from a fresh build.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvneDor.Languages;
using BrivaRo.Store;
using FzLoginSystem;
using FuzzNet;
using P31.RestKit;

public class SettingsScreen : UISingletonScreen<SettingsScreen>
{
    /// <summary>
    /// One row of the list as authored in the inspector: icon, localisation keys, platform flags,
    /// callback and the bool property it reflects; the NonSerialized fields hold per-visit state
    /// that ShowMenu and the callbacks change at run time.
    /// </summary>
    [Serializable]
    public class SettingInfo
    {
        public string iconName;

        // Icon
        private enum EnabledFlags
        {
            /// <summary>
            /// Bits combine, so an entry enabled on iOS and Android stores 1 | 2 = 3.
            /// </summary>
            iOS = (1 << 0),
            Android = (1 << 1),
            Webplayer = (1 << 2),
        }

        [EnumFlags(typeof(EnabledFlags)), SerializeField]
        private EnabledFlags enabledFlags;

        /// <summary>
        /// Only the Android bit is read: flags 2 or 3 show the row, while 1 or 4 hide it.
        /// </summary>
        public bool enabled
        {
            get { return ((enabledFlags & EnabledFlags.Android) != 0); }
        }

        /// <summary>
        /// Picks which of the panel's two icon sprites is visible; UpdateSettingsPanels hides the
        /// other one.
        /// </summary>
        public bool iconIsSnug;

        // Text
        [UILocalisation]
        public string settingName;

        // Text on the button
        [UILocalisation]
        public string buttonNameEnabled, buttonNameDisabled;

        // Does the setting get 'used up'
        public bool oneShot;
        public bool subMenu;
        /// <summary>
        /// Must be authored with exactly one parameter; UpdateSettingsPanels overwrites it with
        /// this SettingInfo so the callback knows which row was pressed.
        /// </summary>
        public EventDelegate onClick;

        // Value
        public PropertyReference currentValue;

        // Can this setting be activated while in a game
        public bool availableInPause;

        /// <summary>
        /// Set by ActivateOneShot and cleared on every ShowMenu; while set, a non-submenu button is
        /// hidden and the tick is shown.
        /// </summary>
        [NonSerialized]
        public bool oneShotActivated;

        /// <summary>
        /// True while a game-service sign-in is in flight, which disables the toggle.
        /// </summary>
        [NonSerialized]
        public bool greyedOutToggle;

        public bool m_ChinaBuild;
    }

    public GameObject m_settingPrefab;
    public UITable m_table;

    public Color m_enabledColour;
    public Color m_disabledColour;
    public Color m_toggleColour;

    /// <summary>
    /// While true, Update polls the iOS restore status every frame and clears this once the restore
    /// completes or fails.
    /// </summary>
    public bool m_RestoringiOSTransactions = false;

    public SettingInfo[] AllSettings;

    [SerializeField]
    UILabel m_VersionLabel;

    private UILabel m_facebookSetting;

    private List<UIPanel> restorePanels;

    protected override string m_ScreenName
    {
        get { return "Settings"; }
    }

    /// <summary>
    /// Clearing the ticks here means an activation only shows for the current visit; the coroutine
    /// is started by string name so HideMenu can stop it by the same name.
    /// </summary>
    public override void ShowMenu()
    {
        for (int a = 0; a < AllSettings.Length; ++a)
        {
            SettingInfo lSetting = AllSettings[a];

            lSetting.oneShotActivated = false;
        }

        StartCoroutine("CheckForControllers");

        base.ShowMenu();
    }

    /// <summary>
    /// The rebuild runs one frame after showing, and the scroll reset waits one more frame, after
    /// m_table.Reposition has laid out the new children.
    /// </summary>
    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        // Recreate the panels
        UpdateSettingsPanels(true);

        this.InvokeFrameFF("ResetScroll", 1);
    }
    
    public void ResetScroll()
    {
        m_table.GetComponent<FFGrid>().ResetPosition();
    }

    public override void HideMenu()
    {
        base.HideMenu();

        StopCoroutine("CheckForControllers");

        // With no children left, the next UpdateSettingsPanels call sees a count mismatch and
        // rebuilds even when asked only to refresh.
        Generic.DestroyChildren(m_table.gameObject);
    }

    /// <summary>
    /// Counts the entries that pass the Android flag check; UpdateSettingsPanels compares this with
    /// the table's child count.
    /// </summary>
    int GetNumPanelsEnabled()
    {
        int lCount = 0;
        for (int a = 0; a < AllSettings.Length; ++a)
        {
            if (AllSettings[a].enabled)
                ++lCount;
        }

        return lCount;
    }

    /// <summary>
    /// With rebuild true, this creates a panel for each shown setting; with false, it refreshes the
    /// existing children in place, setting text, icon, callbacks, control type and colours. A
    /// refresh falls back to a rebuild when the child count differs from GetNumPanelsEnabled. For
    /// example, three enabled entries with three children refresh in place, while zero children
    /// after HideMenu forces all three to be recreated.
    /// </summary>
    public void UpdateSettingsPanels(bool rebuild)
    {
        if (m_table.transform.childCount != GetNumPanelsEnabled())
            rebuild = true;

        if (rebuild)
        {
            Generic.DestroyChildren(m_table.gameObject);
        }

        // Child index for the in-place path; it advances for every enabled entry, including those
        // skipped further down.
        int prefabIndex = -1;
        for (int a = 0; a < AllSettings.Length; ++a)
        {
            SettingInfo lSettingInfo = AllSettings[a];

            if (lSettingInfo.enabled == false)
                continue;
            else
                ++prefabIndex;

            // Outside the main menu, for example while paused, only entries marked
            // availableInPause get a panel.
            if (SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.MainMenu && lSettingInfo.availableInPause == false)
                continue;
                            
            // All game-service icon names become the Google Play icon, and the label key follows
            // the sign-in state (LogOut or Login); this writes into the serialized entry itself,
            // so later passes match on GooglePlay_icon.
            if ( 
                lSettingInfo.iconName == "##GAMECENTER##"       || 
                lSettingInfo.iconName == "GooglePlay_icon"      || 
                lSettingInfo.iconName == "ButtonIcon_GameCenter")
            {
                lSettingInfo.iconName = "GooglePlay_icon";
                if (SingletonMonoBehaviour<FFAchievementManager>.Instance.LoggedIn)
                {
                    lSettingInfo.settingName = "LogOut";
                }
                else
                    lSettingInfo.settingName = "Login";
            }

            // Hackish work around as there is no need for a button here
            if (lSettingInfo.iconName == "Icon_Restore_Purchases")
                 continue;
                        
            GameObject lPrefabInstance;

            if (rebuild)
            {
                // New children are added in AllSettings order, the same order the in-place path
                // indexes by.
                lPrefabInstance = Instantiate(m_settingPrefab) as GameObject;
                Generic.ObjectAttach(lPrefabInstance.transform, m_table.transform);
            }
            else
            {
                lPrefabInstance = m_table.transform.GetChild(prefabIndex).gameObject;
            }

            lPrefabInstance.SetActive(true);

            SettingsPanel lPanel = lPrefabInstance.GetComponent<SettingsPanel>();

            lPanel.name.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lSettingInfo.settingName);

            if (
                lSettingInfo.iconName == "##GAMECENTER##"       ||
                lSettingInfo.iconName == "GooglePlay_icon"      || 
                lSettingInfo.iconName == "ButtonIcon_GameCenter")
            {
                // Google will override our authored white value.
                lPanel.icon.color = Color.white;
                lPanel.iconSnug.color = Color.white;
            }

            SingletonMonoBehaviour<UI>.Instance.SetSprite(lPanel.icon, lSettingInfo.iconName);
            SingletonMonoBehaviour<UI>.Instance.SetSprite(lPanel.iconSnug, lSettingInfo.iconName);
            // Only one icon is visible: the snug one when iconIsSnug is set, otherwise the normal
            // one.
            lPanel.icon.gameObject.SetActive(!lSettingInfo.iconIsSnug);
            lPanel.iconSnug.gameObject.SetActive(lSettingInfo.iconIsSnug);

            // SettingChanged is added after the entry's own callback, so the redraw is queued once
            // the setting has changed; its one parameter is bound to this SettingInfo.
            EventDelegate setSettingsCallback = new EventDelegate(this, "SettingChanged");
            (setSettingsCallback.parameters[0]).value = lSettingInfo;

            // A wrong parameter count is only logged; index 0 is still written on the next line.
            if (lSettingInfo.onClick.parameters.Length != 1)
                Debug.LogError("Expected setting callback to have an argument for passing the SettingInfo object");

            lSettingInfo.onClick.parameters[0] = new EventDelegate.Parameter(lSettingInfo);

            // Clearing before adding stops refreshes of reused panels from stacking duplicate
            // callbacks.
            lPanel.toggle.onClick.Clear();
            lPanel.button.onClick.Clear();

            // Different enabled and disabled labels mark a two-state setting that uses the toggle;
            // equal labels mean a plain action button.
            if (lSettingInfo.buttonNameDisabled != lSettingInfo.buttonNameEnabled)
            {
                // Call the specific function
                if (lSettingInfo.currentValue == null)
                    Debug.LogError("Setting doesn't have currentValue setup to get and set it's current state. Setting:" + lSettingInfo.settingName);

                lPanel.button.gameObject.SetActive(false);
                lPanel.toggle.gameObject.SetActive(true);

                lPanel.toggle.onClick.Add(lSettingInfo.onClick);
                lPanel.toggle.onClick.Add(setSettingsCallback);

                lPanel.toggle.isEnabled = !lSettingInfo.greyedOutToggle;
            }
            else
            {
                lPanel.button.gameObject.SetActive(true);
                lPanel.toggle.gameObject.SetActive(false);

                if (lSettingInfo.subMenu)
                {
                    lPanel.button.gameObject.SetActive(true);
                }
                else
                {
                    // An action already run on this visit hides its button, and the tick below
                    // shows instead; sub-menu buttons always stay.
                    lPanel.button.gameObject.SetActive( ! lSettingInfo.oneShotActivated );
                }


                lPanel.button.onClick.Add(lSettingInfo.onClick);
                lPanel.button.onClick.Add(setSettingsCallback);
            }

            // The tick shows exactly when the one-shot has fired on this visit.
            lPanel.tick.gameObject.SetActive(lSettingInfo.oneShotActivated);

            // currentValue must hold a bool: true selects the enabled colour and label, false the
            // disabled ones; the second SetToggle argument is !rebuild, so it is true only on
            // in-place refreshes.
            if (lSettingInfo.currentValue.isValid)
            {
                Color colour;

                if((bool)lSettingInfo.currentValue.Get())
                {
                    // Do activated text
                    lPanel.buttonBG.color = lPanel.mainBG.color = colour = m_enabledColour;
                    lPanel.buttonText.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lSettingInfo.buttonNameEnabled);
                    lPanel.SetToggle(true, !rebuild);
                }
                else
                {
                    // Do non activated text
                    lPanel.buttonBG.color = lPanel.mainBG.color = colour = m_disabledColour;
                    lPanel.buttonText.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(lSettingInfo.buttonNameDisabled);
                    lPanel.SetToggle(false, !rebuild);
                }
            }
            else if (lSettingInfo.oneShot || !lSettingInfo.currentValue.isValid)
            {
                // Do activate
                lPanel.mainBG.color = m_enabledColour;
                // Entries without a valid bound value get the enabled background, with the toggle
                // colour behind the button.
                lPanel.buttonBG.color = m_toggleColour;
            }
        }

        if (m_VersionLabel != null)
        {
            string lVersion = BuildConfig.GetData("BuildNumber");
            // Both values must be non-empty; AppVersion 2.1 and BuildNumber 45 give v2.1.45, and
            // if either is missing the label is hidden.
            if (string.IsNullOrEmpty(BuildConfig.GetData("AppVersion")) || string.IsNullOrEmpty(lVersion))
            {
                m_VersionLabel.gameObject.SetActive(false);
            }
            else
            {
                m_VersionLabel.gameObject.SetActive(true);
                m_VersionLabel.text = string.Format("v{0}.{1}", BuildConfig.GetData("AppVersion"), lVersion);
            }
        }

        // Only a rebuild changes the children, so only then does the table need laying out again.
        if (rebuild)
            m_table.Reposition();
    }

    /// <summary>
    /// Deferred redraw flag: callbacks, async ones included, set it and Update consumes it, so
    /// several changes in one frame produce one refresh.
    /// </summary>
    private bool m_UpdatePanelPending;
    void SettingChanged(SettingInfo setting)
    {
        m_UpdatePanelPending = true;
    }




    //
    // Faceebook callbacks
    //
    public bool SignedInToFacebook
    {
        get { return SingletonMonoBehaviour<HugoFacebookMgr>.Instance.IsLoggedIn(); }
    }

    /// <summary>
    /// Logs in when signed out and logs out otherwise, recording a metric for each attempt and each
    /// success. After a login succeeds, the panels refresh at once, but only if this screen is
    /// still active. After a logout succeeds, the redraw is deferred through the pending flag, a
    /// message is shown and the challenge system is told.
    /// </summary>
    public void SettingsFacebookCallback(SettingInfo lSettingInfo)
    {
        if (!SingletonMonoBehaviour<HugoFacebookMgr>.Instance.IsLoggedIn())
        {
            MetricsManager.LogEventWithParameters("Facebook", new System.Collections.Generic.Dictionary<string, string> { { "Login", "1" } });
            SingletonMonoBehaviour<HugoFacebookMgr>.Instance.BeginFacebookLogin(delegate(bool lSuccess)
            {
                if (lSuccess)
                {
                    if (this.IsScreenActive)
                    {
                        UpdateSettingsPanels(false);
                    }

                    MetricsManager.LogEventWithParameters("Facebook", new System.Collections.Generic.Dictionary<string, string> { { "Logged In", "1" } });
                }
            });
        }
        else
        {
            MetricsManager.LogEventWithParameters("Facebook", new System.Collections.Generic.Dictionary<string, string> { { "Logout", "1" } });
            SingletonMonoBehaviour<HugoFacebookMgr>.Instance.DisconnectFacebook(delegate(bool success)
                {
                    if (success == true)
                    {
                        MetricsManager.LogEventWithParameters("Facebook", new System.Collections.Generic.Dictionary<string, string> { { "Logged Out", "1" } });

                        m_UpdatePanelPending = true;
                        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Facebook.ToString()
                        ), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.LoggedOut.ToString()), null, null);

                        SingletonMonoBehaviour<ChallengeManager>.Instance.RespondToFacebookLogout();
                    }
                    else
                    {
                        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()
                        ), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()), null, null);
                    }
                });
        }
    }

    /// <summary>
    /// Only flips the flag; SettingChanged, which runs after this, queues the redraw that shows the
    /// new state.
    /// </summary>
    public void SettingsSoundCallback(SettingInfo lSettingInfo)
    {
        SingletonMonoBehaviour<AudioController>.Instance.sfxEnabled = !SingletonMonoBehaviour<AudioController>.Instance.sfxEnabled;
    }

    public void SettingsMusicCallback(SettingInfo lSettingInfo)
    {
        SingletonMonoBehaviour<AudioController>.Instance.musicEnabled = !SingletonMonoBehaviour<AudioController>.Instance.musicEnabled;
    }

    /// <summary>
    /// The cancel handler is subscribed before the restore starts, and both the result path and the
    /// cancel path hide the wait panel and unsubscribe it.
    /// </summary>
    public void SettingsRestoreCallback(SettingInfo lSettingInfo)
    {
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(true);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += p_CancelButtonCallback;

        BrivaRo.Store.IAPManager.Provider.RestorePurchases(p_RestorePurchaseCallback);
    }

    /// <summary>
    /// Marks the first entry whose settingName equals the key, and does nothing if no entry
    /// matches; the tick shows on the next redraw.
    /// </summary>
    public void ActivateOneShot(string lSettingsName)
    {
        for (int a = 0; a < AllSettings.Length; ++a)
        {
            SettingInfo lSetting = AllSettings[a];

            if (lSetting.settingName == lSettingsName)
            {
                lSetting.oneShotActivated = true;
                m_UpdatePanelPending = true;

                // This is one shot call back, exit from the loop
                break;
            }
        }
    }

    /// <summary>
    /// On success, the RestorePurchases entry is marked as used, which hides its button until the
    /// screen is opened again.
    /// </summary>
    void p_RestorePurchaseCallback(bool lResult)
    {
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= p_CancelButtonCallback;

        if (lResult)
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Restore_Successful.ToString()), null, null);
            ActivateOneShot("RestorePurchases");
        }
        else
        {
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Restore_Failed.ToString()), null, null);
        }
    }

    /// <summary>
    /// Only closes the wait panel; this method does not stop the restore request itself.
    /// </summary>
    void p_CancelButtonCallback()
    {
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= p_CancelButtonCallback;
    }

    /// <summary>
    /// Does nothing while the screen is inactive, so redraws queued meanwhile wait until it is
    /// active again.
    /// </summary>
    void Update()
    {
        if (IsScreenActive == false)
            return;

        if (m_UpdatePanelPending)
        {
            UpdateSettingsPanels(false);
            m_UpdatePanelPending = false;
        }

        // Each outcome is reported once, because the flag is cleared before the message and the
        // wait panel are handled.
        if (m_RestoringiOSTransactions)
        {
            if (FFInAppPurchaseIOS.HasRestorePurchasesCompleted())
            {
                m_RestoringiOSTransactions = false;
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.RestorePurchases.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Finished.ToString()), null, null);
                SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", false);
            }
            else if (FFInAppPurchaseIOS.HasRestorePurchasesFailed())
            {
                m_RestoringiOSTransactions = false;
                UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NeedConnection.ToString()), null, null);
                SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Wait", false);
            }
        }

        // Cloud actions are handled only while this screen is the top screen.
        if (UIScreen.TopScreen == this)
            SingletonMonoBehaviour<User>.Instance.HandleCloudAction();
    }


    //
    // OTHER CALLBACKS
    //
    public void SettingsCreditsCallback(SettingInfo lSettingInfo)
    {

    }

    public void SettingsSuggestionCallback(SettingInfo lSettingInfo)
    {

    }

    /// <summary>
    /// The reset runs only when the tutorial was completed, but the confirmation message shows
    /// either way.
    /// </summary>
    public void SettingsTutorialCallback(SettingInfo lSettingInfo)
    {
        if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete == true)
        {
            SingletonMonoBehaviour<GameController>.Instance.ResetTutorial();
            SingletonMonoBehaviour<Scylla>.Instance.ResetTutorial();

            UiInstance.FrontendCharacterUpdate();

            ActivateOneShot("TutorialReset");
        }

        UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TutorialTitle.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TutorialReset.ToString()), null, null);
    }

    /// <summary>
    /// Sign-in greys out the toggle until the sign-in callback runs, or clears it at once if SignIn
    /// returns false; each change queues a redraw. Signing out leaves the grey state alone.
    /// </summary>
    public void FFAchievementManagerCallback(SettingInfo lCaller)
    {
        if (!SingletonMonoBehaviour<FFAchievementManager>.Instance.LoggedIn)
        {
            lCaller.greyedOutToggle = true;
            m_UpdatePanelPending = true;

            bool result = SingletonMonoBehaviour<FFAchievementManager>.Instance.SignIn(delegate(bool success)
                {
                    lCaller.greyedOutToggle = false;
                    m_UpdatePanelPending = true;

                    Debug.Log("FFAchievementManagerCallback result:" + success);
                });

            if (!result)
            {
                lCaller.greyedOutToggle = false;
                m_UpdatePanelPending = true;
            }
            
        }
        else
        {
            SingletonMonoBehaviour<FFAchievementManager>.Instance.SignOut();
        }
    }

    public void SettingsLanguageCallback(SettingInfo lSettingInfo)
    {
        UISingletonScreen<UIScreen>.Instance.ShowMenu();
    }


    public void SettingsDebugCallback(SettingInfo lSettingInfo)
    {
        MoonBug.Show();
    }

    /// <summary>
    /// The registration coroutine runs on GameController, so it does not depend on this screen
    /// staying active.
    /// </summary>
    public void SettingsNotificationsCallback(SettingInfo lSettingInfo)
    {
        SingletonMonoBehaviour<GameController>.Instance.UserNotificationsEnabled = !SingletonMonoBehaviour<GameController>.Instance.UserNotificationsEnabled;
        SingletonMonoBehaviour<GameController>.Instance.StartCoroutine(SingletonMonoBehaviour<GameController>.Instance.UpdatePushNotificaitonRegistration(0));
    }




    //
    // Private
    //
    private bool connected;

    /// <summary>
    /// Reads the joystick list once a second and logs every name when controllers first appear; the
    /// loop ends once connected becomes true.
    /// </summary>
    IEnumerator CheckForControllers()
    {
        while (!connected)
        {
            var controllers = Input.GetJoystickNames();
            if(!connected && controllers.Length > 0)
            {
                connected = true;
                int lCount = 0;
                while(lCount < controllers.Length)
                {
                    Debug.Log("Joystick Connected - " + controllers[lCount]);
                    lCount++;
                }
            }
            else if(connected && controllers.Length == 0)
            {
                connected = false;
            }

            yield return new WaitForSeconds(1);
        }
    }
}
