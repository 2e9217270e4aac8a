/*
 * Runs the pickups of a run. Every enabled PickupBase registers itself here; each frame while the
 * runner runs, the magnet pulls what is in its reach, and whatever reaches the runner is
 * collected. A pickup is known by its object's tag, "Pickup_" plus the m_Name of its Pickup
 * entry. Collect pickups (coins, gems, boxes, letters, tokens) count at once: the runner is sent
 * "PickupCollect_<name>", and coins go to the HUD and the coin missions. Timed pickups (magnet,
 * double jump, invincibility, multipliers, coin jump, trollcopter, boost start) run for their
 * upgraded duration, then for their m_CoolDown, flashing ("PickupFlash_<name>") while they wind
 * down, before they end; the runner is sent "PickupCallback_<name>" with true and false at start
 * and end, the HUD is given a bar for the time left, and listeners per pickup type hear every
 * change. Upgrade levels are the cloud settings "Upgrade_<type>".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickupManager : SingletonMonoBehaviour<PickupManager>
{
    private const string kTagPrefix = "Pickup_";
    private const string kUpgradePrefix = "Upgrade_";

    public delegate void PickupStateChanged(ePickups pPickup, bool pEnabled);

    /// <summary>
    /// One running timed pickup. TimeLeft counts down from Duration and goes below zero while the
    /// pickup cools down.
    /// </summary>
    public class PickupHandler
    {
        public float Duration;
        public float TimeLeft;
        public PickupBase ParentObject;

        internal Pickup m_Pickup;
        internal bool m_Paused;
        internal bool m_CoolingDown;
        internal bool m_Flashing;
        internal float m_FlashTimer;
    }

    /// <summary>
    /// The pickups placed along a coin jump's path for one upgrade level, from its start to its end.
    /// </summary>
    [Serializable]
    public class CoinJumpUpgrade
    {
        [Serializable]
        public class Level
        {
            public string m_PickupPath;
        }

        public List<Level> m_Pickups = new List<Level>();
    }

    [SerializeField]
    private List<Pickup> m_PickupList = new List<Pickup>();

    public List<CoinJumpUpgrade> m_CoinJumpUpgrades = new List<CoinJumpUpgrade>();

    /// <summary>
    /// The height of pickups above the track, and of the runner's collecting point above his feet.
    /// </summary>
    public float m_PickupYOffset = 1f;

    [SerializeField]
    private float m_PlaceholderPickupSelectionRange = 20f;
    [SerializeField]
    private PlaceholderPickupMgr.Data m_PlaceholderPickupMgrData = new PlaceholderPickupMgr.Data();

    [Header("~ Collection ~")]
    [SerializeField]
    private float m_CollectRadius = 1.5f;
    [SerializeField]
    private float m_MagnetRadius = 12f;
    [SerializeField]
    private float m_MagnetStrength = 150f;
    [SerializeField]
    private float m_MagnetInitialVelocity = 10f;

    [Header("~ Effects ~")]
    [SerializeField]
    private float m_FlashInterval = 0.2f;
    [SerializeField]
    private float m_PitchStep = 0.05f;
    [SerializeField]
    private float m_PitchMax = 1.5f;
    [SerializeField]
    private float m_PitchResetTime = 0.5f;

    private readonly Dictionary<ePickups, PickupHandler> m_Active = new Dictionary<ePickups, PickupHandler>();
    private readonly Dictionary<ePickups, PickupStateChanged> m_Delegates = new Dictionary<ePickups, PickupStateChanged>();
    private readonly List<PickupBase> m_Collection = new List<PickupBase>();
    private readonly List<PickupBase> m_CollectionPass = new List<PickupBase>();
    private readonly List<PickupHandler> m_HandlerPass = new List<PickupHandler>();
    private float m_Pitch = 1f;
    private float m_LastPitchTime = float.MinValue;

    public float PlaceholderPickupSelectionRange
    {
        get { return m_PlaceholderPickupSelectionRange; }
    }

    public bool DoubleJump
    {
        get { return IsPickupEnabled(ePickups.DoubleJump); }
    }

    public bool Invincibility
    {
        get { return IsPickupEnabled(ePickups.Invincibility); }
    }

    private void Start()
    {
        // The pickups the track places through placeholders are handed to their manager once.
        PlaceholderPickupMgr lPlaceholders = SingletonMonoBehaviour<PlaceholderPickupMgr>.Instance;
        if (lPlaceholders != null)
        {
            List<PlaceholderPickupMgr.PickupData> lData = new List<PlaceholderPickupMgr.PickupData>();
            for (int i = 0; i < m_PickupList.Count; ++i)
            {
                if (m_PickupList[i].HasFlags(Pickup.eFlags.PlaceholderPickup) && m_PickupList[i].m_PlaceholderPickupData != null)
                {
                    lData.Add(m_PickupList[i].m_PlaceholderPickupData);
                }
            }
            lPlaceholders.Initialise(m_PlaceholderPickupMgrData, lData);
        }
    }

    #region Data

    public Pickup GetPickup(ePickups pPickup)
    {
        for (int i = 0; i < m_PickupList.Count; ++i)
        {
            if (m_PickupList[i].m_Type == pPickup)
            {
                return m_PickupList[i];
            }
        }
        return null;
    }

    public Pickup FindPickupFromTag(string pTag)
    {
        for (int i = 0; i < m_PickupList.Count; ++i)
        {
            if (kTagPrefix + m_PickupList[i].m_Name == pTag)
            {
                return m_PickupList[i];
            }
        }
        return null;
    }

    public int GetPickupUpgrade(ePickups pPickup)
    {
        int lLevel = 0;
        User.Instance.GetSetting(kUpgradePrefix + pPickup, out lLevel);
        return lLevel;
    }

    public float GetUpgradedDuration(ePickups pPickup)
    {
        return GetUpgradedDuration(GetPickup(pPickup));
    }

    /// <summary>
    /// The base duration, plus the upgrade step for each bought level, plus what the worn outfit's
    /// power adds.
    /// </summary>
    public float GetUpgradedDuration(Pickup pPickup)
    {
        if (pPickup == null)
        {
            return 0f;
        }
        float lDuration = pPickup.m_Duration + GetPickupUpgrade(pPickup.m_Type) * pPickup.m_UpgradeDuration;
        OutfitPowerManager lPowers = SingletonMonoBehaviour<OutfitPowerManager>.Instance;
        if (lPowers != null)
        {
            lDuration += lPowers.PickupPowerSeconds(pPickup.m_Type);
        }
        return lDuration;
    }

    /// <summary>
    /// The pickup placed at a point along a coin jump path (0 at its start, 1 at its end) for the
    /// coin jump upgrade level; each level's pickups share the path evenly.
    /// </summary>
    public string GetCoinJumpPickup(int pUpgradeLevel, float pPercentage)
    {
        if (m_CoinJumpUpgrades.Count == 0)
        {
            return null;
        }
        List<CoinJumpUpgrade.Level> lPickups = m_CoinJumpUpgrades[Mathf.Clamp(pUpgradeLevel, 0, m_CoinJumpUpgrades.Count - 1)].m_Pickups;
        if (lPickups.Count == 0)
        {
            return null;
        }
        int lIndex = Mathf.Clamp((int)(Mathf.Clamp01(pPercentage) * lPickups.Count), 0, lPickups.Count - 1);
        return lPickups[lIndex].m_PickupPath;
    }

    #endregion

    #region Listeners

    public void AddPickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
    {
        PickupStateChanged lDelegates;
        m_Delegates.TryGetValue(pPickup, out lDelegates);
        m_Delegates[pPickup] = lDelegates + pDelegate;
    }

    public void RemovePickupEventDelegate(ePickups pPickup, PickupStateChanged pDelegate)
    {
        PickupStateChanged lDelegates;
        if (m_Delegates.TryGetValue(pPickup, out lDelegates))
        {
            m_Delegates[pPickup] = lDelegates - pDelegate;
        }
    }

    private void PickupChanged(ePickups pPickup, bool pEnabled)
    {
        PickupStateChanged lDelegates;
        if (m_Delegates.TryGetValue(pPickup, out lDelegates) && lDelegates != null)
        {
            lDelegates(pPickup, pEnabled);
        }
    }

    #endregion

    #region Collection

    public void CollectionRegisterPickup(PickupBase pPickup)
    {
        if (!m_Collection.Contains(pPickup))
        {
            m_Collection.Add(pPickup);
        }
    }

    public void CollectionReleasePickup(PickupBase pPickup)
    {
        m_Collection.Remove(pPickup);
    }

    private void UpdateCollection()
    {
        GameController lGame = SingletonMonoBehaviour<GameController>.Instance;
        HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
        if (lGame == null || lHugo == null || (lGame.state != GameController.State.Endless && lGame.state != GameController.State.Boss)
            || (lHugo.HugoState != HugoController.eState.Running && lHugo.HugoState != HugoController.eState.Boss))
        {
            return;
        }

        bool lMagnet = IsPickupEnabled(ePickups.Magnet);
        Transform lHugoTransform = lHugo.m_HugoTransform;
        Vector3 lHugoPosition = lHugoTransform.position;
        float lMagnetRadiusSqr = m_MagnetRadius * m_MagnetRadius;
        float lCollectRadiusSqr = m_CollectRadius * m_CollectRadius;

        // Collecting disables pickups, which takes them off the list, so a copy is walked.
        m_CollectionPass.Clear();
        m_CollectionPass.AddRange(m_Collection);
        for (int i = 0; i < m_CollectionPass.Count; ++i)
        {
            PickupBase lPickup = m_CollectionPass[i];
            if (lPickup == null || !lPickup.gameObject.activeInHierarchy)
            {
                continue;
            }
            PickupBase.eBehaviour lFlags = lPickup.m_BehaviourFlags;
            if (lMagnet && !lPickup.m_AttractMagnet && (lFlags & PickupBase.eBehaviour.IgnoredByMagnet) == 0
                && (lPickup.m_Transform.position - lHugoPosition).sqrMagnitude < lMagnetRadiusSqr)
            {
                lPickup.Magnetize(m_MagnetInitialVelocity);
            }
            if (lPickup.m_AttractMagnet && (lFlags & PickupBase.eBehaviour.IgnoredByMagnet) == 0)
            {
                lPickup.Attract(lHugoPosition, m_MagnetStrength);
            }

            // In the runner's own space, measured from his collecting point.
            Vector3 lLocal = lHugoTransform.InverseTransformPoint(lPickup.m_Transform.position);
            lLocal.y -= m_PickupYOffset;
            bool lReached = (lFlags & PickupBase.eBehaviour.OnlyConsiderZ) != 0 ? Mathf.Abs(lLocal.z) < m_CollectRadius : lLocal.sqrMagnitude < lCollectRadiusSqr;
            // What touching doesn't collect (a ring's coins) is collected once it has been let go
            // to be pulled in and has reached the runner.
            if ((lFlags & PickupBase.eBehaviour.IgnoredByPickup) != 0)
            {
                lReached = lReached && (lFlags & PickupBase.eBehaviour.IgnoredByMagnet) == 0;
            }
            if (lReached)
            {
                OnPickup(lPickup, lPickup.gameObject.tag, false);
            }
        }
    }

    /// <summary>
    /// Collects the pickup the tag names. pPickupObject is the object on the track, or null for a
    /// pickup given rather than collected; pAwarded marks such a gift, which doesn't count toward
    /// the pickup missions.
    /// </summary>
    public void OnPickup(PickupBase pPickupObject, string pTag, bool pAwarded)
    {
        Pickup lPickup = FindPickupFromTag(pTag);
        if (lPickup == null)
        {
            Debug.LogWarning("[PickupManager] No pickup for the tag " + pTag);
            return;
        }

        bool lSilent = false;
        if (pPickupObject != null)
        {
            lSilent = (pPickupObject.m_BehaviourFlags & PickupBase.eBehaviour.NoAudio) != 0;
            pPickupObject.OnPickup();
            if ((pPickupObject.m_BehaviourFlags & PickupBase.eBehaviour.DontDisableOnCollect) == 0)
            {
                pPickupObject.gameObject.SetActive(false);
            }
        }
        if (!lSilent)
        {
            PlayPickedUpAudio(lPickup);
        }
        if (lPickup.m_EffectOnPickedUp != null)
        {
            // Restarted, so a second pickup straight after the first shows again.
            lPickup.m_EffectOnPickedUp.SetActive(false);
            lPickup.m_EffectOnPickedUp.SetActive(true);
        }

        if (lPickup.m_Collect)
        {
            Collect(lPickup, pPickupObject);
        }
        else
        {
            StartPickup(lPickup, pPickupObject, pAwarded);
        }
    }

    private void PlayPickedUpAudio(Pickup pPickup)
    {
        if (pPickup.m_AudioOnPickedUp == null)
        {
            return;
        }
        pPickup.m_AudioOnPickedUp.PlayClip(null);
        if (pPickup.m_PitchChange)
        {
            // Pickups taken in quick succession sound each a little higher.
            m_Pitch = (Time.time - m_LastPitchTime < m_PitchResetTime) ? Mathf.Min(m_Pitch + m_PitchStep, m_PitchMax) : 1f;
            m_LastPitchTime = Time.time;
            pPickup.m_AudioOnPickedUp.Pitch = m_Pitch;
        }
    }

    private void Collect(Pickup pPickup, PickupBase pPickupObject)
    {
        HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
        if (lHugo != null)
        {
            lHugo.SendMessage("PickupCollect_" + pPickup.m_Name, null, SendMessageOptions.DontRequireReceiver);
        }

        MissionManager lMissions = SingletonMonoBehaviour<MissionManager>.Instance;
        if (pPickupObject != null && pPickupObject.m_CoinPickup != null)
        {
            UISingletonScreen<HUDEndlessPage>.Instance.AddCoins(pPickup.m_Value);
            lMissions.IncrementMissionScore(Mission.EObjectiveType.k_collectCoins, pPickup.m_Value);
            if (pPickupObject.m_AttractMagnet && IsPickupEnabled(ePickups.Magnet))
            {
                lMissions.IncrementMissionScore(Mission.EObjectiveType.k_coinMagnet, pPickup.m_Value);
            }
            lMissions.FailNoGoldRun();
            return;
        }
        if (pPickupObject is RingPickup)
        {
            lMissions.IncrementMissionScore(Mission.EObjectiveType.k_flyThroughRings, 1);
        }

        // A collected pickup is on and over in the same moment.
        PickupChanged(pPickup.m_Type, true);
        PickupChanged(pPickup.m_Type, false);
    }

    #endregion

    #region Timed pickups

    private void StartPickup(Pickup pPickup, PickupBase pPickupObject, bool pAwarded)
    {
        float lDuration = GetUpgradedDuration(pPickup);
        PickupHandler lHandler;
        if (m_Active.TryGetValue(pPickup.m_Type, out lHandler))
        {
            // Taken again while running: more time when the pickup adds up, else a fresh start.
            if (pPickup.m_AddTime && lHandler.TimeLeft > 0f)
            {
                lHandler.Duration += lDuration;
                lHandler.TimeLeft += lDuration;
            }
            else
            {
                lHandler.Duration = lDuration;
                lHandler.TimeLeft = lDuration;
            }
            lHandler.m_CoolingDown = false;
            SetFlashing(lHandler, false);
            SingletonMonoBehaviour<UI>.Instance.CreatePickupBar(pPickup.m_Type, lHandler.TimeLeft);
        }
        else
        {
            lHandler = new PickupHandler();
            lHandler.Duration = lDuration;
            lHandler.TimeLeft = lDuration;
            lHandler.ParentObject = pPickupObject;
            lHandler.m_Pickup = pPickup;
            m_Active[pPickup.m_Type] = lHandler;

            // The HUD's bar follows the handler's time left and goes when the handler does.
            SingletonMonoBehaviour<UI>.Instance.CreatePickupBar(pPickup.m_Type, lDuration);
            if (pPickup.m_AudioLoop != null)
            {
                pPickup.m_AudioLoop.PlayClip(null);
            }
            if (pPickup.m_EffectLooping != null)
            {
                pPickup.m_EffectLooping.SetActive(true);
            }

            PickupChanged(pPickup.m_Type, true);
            HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
            if (lHugo != null)
            {
                lHugo.SendMessage("PickupCallback_" + pPickup.m_Name, true, SendMessageOptions.DontRequireReceiver);
            }
        }

        if (!pAwarded)
        {
            MissionManager lMissions = SingletonMonoBehaviour<MissionManager>.Instance;
            lMissions.IncrementMissionScore(Mission.EObjectiveType.k_collectPickups, 1);
            lMissions.UsedPickup(pPickup.m_Type, 1);
        }
    }

    public PickupHandler GetActivePickupHandler(ePickups pPickup)
    {
        PickupHandler lHandler;
        m_Active.TryGetValue(pPickup, out lHandler);
        return lHandler;
    }

    public bool IsPickupEnabled(ePickups pPickup)
    {
        return m_Active.ContainsKey(pPickup);
    }

    public void EndPickup(ePickups pPickup)
    {
        PickupHandler lHandler;
        if (!m_Active.TryGetValue(pPickup, out lHandler))
        {
            return;
        }
        m_Active.Remove(pPickup);

        Pickup lPickup = lHandler.m_Pickup;
        SetFlashing(lHandler, false);
        if (lPickup.m_AudioLoop != null)
        {
            lPickup.m_AudioLoop.Stop();
        }
        if (lPickup.m_EffectLooping != null)
        {
            lPickup.m_EffectLooping.SetActive(false);
        }

        PickupChanged(pPickup, false);
        HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
        if (lHugo != null)
        {
            lHugo.SendMessage("PickupCallback_" + lPickup.m_Name, false, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// A paused pickup keeps its effect but its time stands still.
    /// </summary>
    public void PausePickup(ePickups pPickup, bool pPause)
    {
        PickupHandler lHandler;
        if (m_Active.TryGetValue(pPickup, out lHandler))
        {
            lHandler.m_Paused = pPause;
        }
    }

    public void PausePickups(bool pPause)
    {
        foreach (PickupHandler lHandler in m_Active.Values)
        {
            lHandler.m_Paused = pPause;
        }
    }

    /// <summary>
    /// Ends every running pickup.
    /// </summary>
    public void ClearPickups()
    {
        m_HandlerPass.Clear();
        m_HandlerPass.AddRange(m_Active.Values);
        for (int i = 0; i < m_HandlerPass.Count; ++i)
        {
            EndPickup(m_HandlerPass[i].m_Pickup.m_Type);
        }
    }

    /// <summary>
    /// Readies the pickups for a new run: nothing left running from the last one, and the coin
    /// sound back at its own pitch.
    /// </summary>
    public void PreparePickups()
    {
        ClearPickups();
        m_Pitch = 1f;
        m_LastPitchTime = float.MinValue;
    }

    private void SetFlashing(PickupHandler pHandler, bool pFlashing)
    {
        if (pHandler.m_Flashing == pFlashing)
        {
            return;
        }
        pHandler.m_Flashing = pFlashing;
        pHandler.m_FlashTimer = m_FlashInterval;
        HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
        if (lHugo != null)
        {
            lHugo.SendMessage("PickupFlash_" + pHandler.m_Pickup.m_Name, pFlashing, SendMessageOptions.DontRequireReceiver);
        }
    }

    private void UpdateTimers()
    {
        m_HandlerPass.Clear();
        m_HandlerPass.AddRange(m_Active.Values);
        for (int i = 0; i < m_HandlerPass.Count; ++i)
        {
            PickupHandler lHandler = m_HandlerPass[i];
            if (!lHandler.m_Paused)
            {
                lHandler.TimeLeft -= Time.deltaTime;
            }
            if (lHandler.TimeLeft <= -lHandler.m_Pickup.m_CoolDown)
            {
                EndPickup(lHandler.m_Pickup.m_Type);
            }
            else if (lHandler.TimeLeft <= 0f && !lHandler.m_Paused)
            {
                // Cooling down: the effect still holds and flashes on and off until it ends.
                if (!lHandler.m_CoolingDown)
                {
                    lHandler.m_CoolingDown = true;
                    SetFlashing(lHandler, true);
                }
                else
                {
                    lHandler.m_FlashTimer -= Time.deltaTime;
                    if (lHandler.m_FlashTimer <= 0f)
                    {
                        SetFlashing(lHandler, !lHandler.m_Flashing);
                    }
                }
            }
        }
    }

    #endregion

    private void Update()
    {
        UpdateTimers();
        UpdateCollection();
    }
}
