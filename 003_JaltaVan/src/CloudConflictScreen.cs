/*
 * Lets the player choose between the progress saved on this device and the progress saved in the
 * cloud when the two disagree. Initialise shows the screen with each side's save time, best score,
 * coins and gems; the chosen document is handed to the accept callback, and the screen cannot be
 * left without choosing.
 */
using System;
using System.Collections.Generic;
using EvneDor;
using EvneDor.CloudDocument.Core;
using UnityEngine;

/// <summary>
/// Holds the two conflicting documents and the accept callback between Initialise and the player's
/// choice. Because the screen is a singleton, a new Initialise replaces any conflict still pending.
/// </summary>
public class CloudConflictScreen : UISingletonScreen<CloudConflictScreen>
{
    [SerializeField] private UILabel m_TitleLabel;
    [SerializeField] private UILabel m_BodyLabel;

    [Header("-= Device =-")]
    [SerializeField] private UILabel m_LocalLabel;
    [SerializeField] private UIButton m_LocalButton;

    [Header("-= Cloud =-")]
    [SerializeField] private UILabel m_RemoteLabel;
    [SerializeField] private UIButton m_RemoteButton;

    private CloudDocument m_Local;
    private CloudDocument m_Remote;
    /// <summary>
    /// Works as a one-shot guard. Choose clears it before calling it, so a second button press
    /// after a choice finds null and does nothing.
    /// </summary>
    private Action<CloudDocument> m_Accept;

    protected override string m_ScreenName
    {
        get { return "CloudConflict"; }
    }

    /// <summary>
    /// The fields are stored before ShowMenu because ShowMenu reads m_Local and m_Remote to fill
    /// the side labels.
    /// </summary>
    public void Initialise(CloudDocument lLocal, CloudDocument lRemote, Action<CloudDocument> lAccept)
    {
        m_Local = lLocal;
        m_Remote = lRemote;
        m_Accept = lAccept;
        ShowMenu();
    }

    public override void ShowMenu()
    {
        base.ShowMenu();

        LocalisationManager lLocalisation = SingletonMonoBehaviour<LocalisationManager>.Instance;
        m_TitleLabel.text = lLocalisation.GetLocalisation(LocalisationEnum.ConflictTitle.ToString());
        m_BodyLabel.text = lLocalisation.GetLocalisation(LocalisationEnum.ConflictMessage1.ToString());
        // If either document is null, both side labels keep whatever text they last showed.
        if (m_Local != null && m_Remote != null)
        {
            m_LocalLabel.text = Describe(lLocalisation.GetLocalisation(LocalisationEnum.Conflict_local.ToString()), m_Local);
            m_RemoteLabel.text = Describe(lLocalisation.GetLocalisation(LocalisationEnum.Conflict_cloud.ToString()), m_Remote);
        }
        // The onClick lists are replaced rather than appended to, so showing the screen again does
        // not stack up duplicate callbacks.
        m_LocalButton.onClick = new List<EventDelegate> { new EventDelegate(UseLocalCallback) };
        m_RemoteButton.onClick = new List<EventDelegate> { new EventDelegate(UseRemoteCallback) };
    }

    private string Describe(string lHeading, CloudDocument lDocument)
    {
        LocalisationManager lLocalisation = SingletonMonoBehaviour<LocalisationManager>.Instance;
        // Produces seven lines: the heading, the save time as a local short date and time, then
        // one "label: value" line each for best score, coins and gems. For example, a document
        // with BestScore 1200, Currency_Coins 350 and no gems key shows 1200, 350 and 0.
        return string.Format("{0}\n{1}\n{2}: {3}\n{4}: {5}\n{6}: {7}",
            lHeading,
            FuzzNetTime.EpochToDateTime(lDocument.Timestamp, false).ToLocalTime().ToString("g"),
            lLocalisation.GetLocalisation(LocalisationEnum.HiScore.ToString()), ContentValue(lDocument, "BestScore"),
            lLocalisation.GetLocalisation(LocalisationEnum.Coins.ToString()), ContentValue(lDocument, "Currency_Coins"),
            lLocalisation.GetLocalisation(LocalisationEnum.Gems.ToString()), ContentValue(lDocument, "Currency_Gems"));
    }

    /// <summary>
    /// Returns 0 when Content is null, the key is absent or its value is null. Any other value goes
    /// through Convert.ToInt64, which throws if it cannot be converted.
    /// </summary>
    private static long ContentValue(CloudDocument lDocument, string lKey)
    {
        object lValue;
        if (lDocument.Content != null && lDocument.Content.TryGetValue(lKey, out lValue) && lValue != null)
        {
            return Convert.ToInt64(lValue);
        }
        return 0;
    }

    private void UseLocalCallback()
    {
        Choose(m_Local);
    }

    private void UseRemoteCallback()
    {
        Choose(m_Remote);
    }

    private void Choose(CloudDocument lDocument)
    {
        // The callback is copied and every field is cleared before hiding and calling it. A
        // callback that starts a new conflict through Initialise therefore keeps its new state.
        Action<CloudDocument> lAccept = m_Accept;
        if (lAccept == null)
        {
            return;
        }

        m_Accept = null;
        m_Local = null;
        m_Remote = null;
        HideMenu();
        lAccept(lDocument);
    }

    protected override void BackButton()
    {
        // The base back handling is never called, so back only logs.
        MoonBug.Log("Ignored back button in " + ScreenName);
    }
}
