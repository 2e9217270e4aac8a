/*
 * End-of-run page for the goals completed during the run; it is only shown when there are some.
 * After it opens, the completed goals are credited one at a time (points towards the next
 * multiplier level, plus any bonus), and the goals page redraws its level bar after each, which
 * plays the level-up and, at the top level, hands this page a mystery box prize through
 * AddMissionPrize. A tap first credits whatever is left, a second one leaves; prizes won here go
 * to the mystery box page as the page closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoalsEndScreen : EndFlowPage<GoalsEndScreen>
{
    [SerializeField] private MissionsPage m_MissionsPage;

    /// <summary>
    /// Seconds between two completed goals being credited.
    /// </summary>
    [SerializeField] private float m_MissionInterval = 1f;

    private readonly List<MysteryBox.PrizeInstance> m_MissionPrizes = new List<MysteryBox.PrizeInstance>();
    private bool m_Processing;

    protected override string m_ScreenName
    {
        get { return "GoalsEndFlowInner"; }
    }

    public override bool NeedToShow()
    {
        return SingletonMonoBehaviour<MissionManager>.Instance.GetCompletedLastRun().Count > 0;
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        // Shown again after a screen on top of it closed, it carries on where it was.
        if (!m_Processing)
        {
            StartCoroutine(ProcessCompletedMissions());
        }
    }

    private IEnumerator ProcessCompletedMissions()
    {
        m_Processing = true;
        yield return new WaitForSeconds(m_MissionInterval);

        List<Mission> lCompleted = SingletonMonoBehaviour<MissionManager>.Instance.GetCompletedLastRun();
        while (lCompleted.Count > 0)
        {
            CreditMission(lCompleted);
            yield return new WaitForSeconds(m_MissionInterval);
        }

        FinishProcessing();
    }

    private void CreditMission(List<Mission> lCompleted)
    {
        Mission lMission = lCompleted[0];
        lCompleted.RemoveAt(0);
        SingletonMonoBehaviour<MissionManager>.Instance.PostGameComplete(lMission);
        m_MissionsPage.RefreshLevel();
    }

    private void FinishProcessing()
    {
        List<Mission> lCompleted = SingletonMonoBehaviour<MissionManager>.Instance.GetCompletedLastRun();
        while (lCompleted.Count > 0)
        {
            CreditMission(lCompleted);
        }
        // Also clears the saved list of goals waiting to be credited.
        SingletonMonoBehaviour<MissionManager>.Instance.ClearSessionList();
        m_Processing = false;
    }

    public void AddMissionPrize(MysteryBox.PrizeInstance lPrize)
    {
        m_MissionPrizes.Add(lPrize);
    }

    public override void Next()
    {
        if (m_Processing)
        {
            StopAllCoroutines();
            FinishProcessing();
            return;
        }
        base.Next();
    }

    public override void HideMenu()
    {
        base.HideMenu();

        // Covered by another screen the page is still open.
        if (UIScreen.IsScreenInStack(this))
        {
            return;
        }

        if (m_Processing)
        {
            StopAllCoroutines();
            FinishProcessing();
        }

        if (m_MissionPrizes.Count > 0)
        {
            MysteryBoxRewardsPage lRewardsPage = UISingletonScreen<MysteryBoxRewardsPage>.Instance;
            for (int i = 0; i < m_MissionPrizes.Count; i++)
            {
                lRewardsPage.AddPendingMysteryBoxPrize(m_MissionPrizes[i], null, false, null);
            }
            m_MissionPrizes.Clear();

            // Already waiting further down the end-of-run screens, it shows them when its turn
            // comes.
            if (!UIScreen.IsScreenInStack(lRewardsPage))
            {
                lRewardsPage.ShowMenu();
            }
        }
    }
}
