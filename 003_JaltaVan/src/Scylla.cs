/*
 * The chaser. She is unlocked for the day by completing the daily word, and the track then offers
 * the boss tunnel. In the endless run she shows at the track side where a ScyllaTrackPlaceholder
 * is laid, and chases the runner through chase zones; in the boss run she chases him until the
 * track's Boss_ChaseEnd trigger, which ends the boss run: the boss count and the last boss day are
 * saved and the boss missions credited. She catches a runner who crashes in the boss run and takes
 * up the chase again when he is saved. The first boss chase shows the boss tutorial once.
 */
using UnityEngine;

public class Scylla : SingletonMonoBehaviour<Scylla>
{
    private const string kBossCountKey = "Boss_Count";
    private const string kLastBossDayKey = "LastBossDay";
    private const string kTutorialKey = "TutorialBoss";

    private enum eState
    {
        Hidden,
        TrackSide,
        Chasing,
        Caught,
    }

    public Transform m_Scylla;
    public AnimationManager m_ScyllaAnimationManager;
    /// <summary>
    /// Her model, shown only while she is in the scene.
    /// </summary>
    public Transform m_ScyllaSub;

    [SerializeField]
    private float m_ChaseDistance = 8f;
    [SerializeField]
    private float m_ChaseEnterDistance = 25f;
    [SerializeField]
    private float m_ChaseHeight = 1.5f;
    [SerializeField]
    private float m_FollowSharpness = 3f;
    [SerializeField]
    private string m_ChaseAnimation = string.Empty;
    [SerializeField]
    private string m_TrackSideAnimation = string.Empty;
    [SerializeField]
    private string m_CatchAnimation = string.Empty;
    [SerializeField]
    private string m_BossTutorialPanel = string.Empty;

    private eState m_State = eState.Hidden;
    private bool m_TutorialShown;

    private void Start()
    {
        SingletonMonoBehaviour<GameController>.Instance.OnDidBeginState += OnGameStateBegan;
        Hide();
    }

    private void OnGameStateBegan(GameController.State pOld, GameController.State pNew)
    {
        if (pNew == GameController.State.Boss)
        {
            BeginChase();
            // Her first spell as she takes up the chase: the runner looks back.
            SingletonMonoBehaviour<HugoController>.Instance.ScyllaChase_FirstSpell();
            if (!TutorialDone())
            {
                if (!string.IsNullOrEmpty(m_BossTutorialPanel))
                {
                    SingletonMonoBehaviour<UI>.Instance.TutorialDisplay(m_BossTutorialPanel);
                    m_TutorialShown = true;
                }
                SingletonMonoBehaviour<User>.Instance.SetSettingCloud(kTutorialKey, true);
            }
        }
        else if (pNew == GameController.State.MainMenu || (pOld == GameController.State.Boss && pNew == GameController.State.Endless))
        {
            Hide();
        }
    }

    private static bool TutorialDone()
    {
        bool lDone;
        SingletonMonoBehaviour<User>.Instance.GetSetting(kTutorialKey, out lDone);
        return lDone;
    }

    /// <summary>
    /// Whether the boss can be played: today's word has been completed.
    /// </summary>
    public bool IsUnlocked()
    {
        LetterPickupManager lLetters = SingletonMonoBehaviour<LetterPickupManager>.Instance;
        return lLetters != null && lLetters.TodayComplete;
    }

    /// <summary>
    /// The runner enters (true) or leaves (false) a chase zone of the endless track.
    /// </summary>
    public void ScyllaGameChase(bool pActive)
    {
        if (pActive)
        {
            BeginChase();
        }
        else if (m_State == eState.Chasing)
        {
            Hide();
        }
    }

    /// <summary>
    /// The chase stops where it is because the runner stopped running.
    /// </summary>
    public void ScyllaGameChaseReset()
    {
        if (m_State == eState.Chasing || m_State == eState.Caught)
        {
            Hide();
        }
    }

    /// <summary>
    /// The boss run's chase end: she gives up and the run goes back to the endless track.
    /// </summary>
    public void ChaseEnd()
    {
        GameController lGame = SingletonMonoBehaviour<GameController>.Instance;
        if (lGame.state != GameController.State.Boss)
        {
            return;
        }

        User lUser = SingletonMonoBehaviour<User>.Instance;
        lUser.IncrementSettingCloud(kBossCountKey, 1);
        lUser.SetSettingCloud(kLastBossDayKey, SingletonMonoBehaviour<LetterPickupManager>.Instance.WordDayOfYear);

        MissionManager lMissions = SingletonMonoBehaviour<MissionManager>.Instance;
        lMissions.IncrementMissionScore(Mission.EObjectiveType.k_defeatScylla, 1);
        lMissions.IncrementMissionScore(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex == 0 ? Mission.EObjectiveType.k_bossHugo : Mission.EObjectiveType.k_bossHugolina, 1);

        if (m_TutorialShown)
        {
            SingletonMonoBehaviour<UI>.Instance.TutorialHide(m_BossTutorialPanel);
            m_TutorialShown = false;
        }
        Hide();
        lGame.EndBoss();
    }

    /// <summary>
    /// She stands at the track side at the position, unless she is already chasing.
    /// </summary>
    public void TrackSideScyllaStart(Vector3 pPosition)
    {
        if (m_State == eState.Chasing || m_State == eState.Caught)
        {
            return;
        }
        m_Scylla.position = pPosition;
        Show(eState.TrackSide, m_TrackSideAnimation);
    }

    public void TrackSideScyllaEnd()
    {
        if (m_State == eState.TrackSide)
        {
            Hide();
        }
    }

    /// <summary>
    /// The runner crashed in the boss run: she has caught him and stops where she is.
    /// </summary>
    public void PlayerDamaged()
    {
        if (m_State == eState.Chasing)
        {
            Show(eState.Caught, m_CatchAnimation);
        }
    }

    /// <summary>
    /// The runner was saved in the boss run: the chase goes on.
    /// </summary>
    public void SaveMeBossResumeGame()
    {
        BeginChase();
    }

    public void ResetTutorial()
    {
        SingletonMonoBehaviour<User>.Instance.SetSettingCloud(kTutorialKey, false);
    }

    private void BeginChase()
    {
        HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
        if (lHugo != null && m_State != eState.Chasing)
        {
            // She comes in from further back and closes up.
            Transform lRunner = lHugo.m_HugoTransform;
            m_Scylla.position = lRunner.position - lRunner.forward * m_ChaseEnterDistance + Vector3.up * m_ChaseHeight;
            m_Scylla.rotation = lRunner.rotation;
        }
        Show(eState.Chasing, m_ChaseAnimation);
    }

    private void Show(eState pState, string pAnimation)
    {
        m_State = pState;
        m_ScyllaSub.gameObject.SetActive(true);
        if (!string.IsNullOrEmpty(pAnimation) && m_ScyllaAnimationManager != null)
        {
            m_ScyllaAnimationManager.PlayAnimation(pAnimation, false);
        }
    }

    private void Hide()
    {
        m_State = eState.Hidden;
        if (m_ScyllaSub != null)
        {
            m_ScyllaSub.gameObject.SetActive(false);
        }
    }

    private void LateUpdate()
    {
        if (m_State != eState.Chasing)
        {
            return;
        }
        HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
        if (lHugo == null)
        {
            return;
        }
        Transform lRunner = lHugo.m_HugoTransform;
        Vector3 lTarget = lRunner.position - lRunner.forward * m_ChaseDistance + Vector3.up * m_ChaseHeight;
        m_Scylla.position = Vector3.Lerp(m_Scylla.position, lTarget, Mathf.Clamp01(m_FollowSharpness * Time.deltaTime));
        m_Scylla.rotation = lRunner.rotation;
    }
}
