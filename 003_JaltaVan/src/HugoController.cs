/*
 * Drives the player character along lanes. Each frame, Update reads input, then UpdateDriving sets
 * speed and calls Advance to move forward and across lanes, then UpdateMotion works out the height
 * against a floor found by a downward capsule cast and writes every cached position and rotation
 * to the transforms through UpdatePositions. A state machine (SetState runs EndState, then
 * BeginState) switches between stopped, running, boss, respawn flight, damaged and scripted
 * animation, and most methods check that state before acting. Triggers are routed by layer and tag
 * into obstacle hits, pickups, camera views, tutorial steps and respawn points. An obstacle hit
 * breaks through, starts a recovery period, or enters the damaged state that leads to Death.
 * LateUpdate sweeps the collision shape over the movement since the last FixedUpdate to raise
 * collisions and near misses.
 */
using UnityEngine;
using System.Collections.Generic;
using MessageScreens;
using System.Linq;
using FuzzNet;
using VacuumShaders.CurvedWorld;
using CodeStage.AntiCheat.ObscuredTypes;
using Metrics;

public class HugoController : LanvoRioBase<HugoController>
{
	/// <summary>
	/// Each value's name is the prefix that AnimationName puts before a clip name, and the setter
	/// below matches it against the control settings names. Renaming a value therefore changes
	/// which clips and settings are found.
	/// </summary>
	public enum eAnimationPrefix
	{
		Trolley,
		OnFoot,
		Trollcopter,
		FrontEnd,
		Cutscene
	}
	
	/// <summary>
	/// Setting the prefix stops the movement loop, falls back to the first control settings entry,
	/// then looks for the entry whose m_ControlName equals the prefix name. On a match it restarts
	/// that entry's movement sound, but only in Boss, Running or Respawn, and stops searching.
	/// </summary>
	public eAnimationPrefix AnimationPrefix { get { return m_AnimationPrefix; }
		set	{ m_AnimationPrefix = value;
			MovementAudioStop();		
			m_CurrentControlSettings = m_ControlSettings[0];
			for(int i=0; i<m_ControlSettings.Length; ++i)
				if(m_ControlSettings[i].m_ControlName == m_AnimationPrefix.ToString())
				{
				m_CurrentControlSettings = m_ControlSettings[i];
				if(m_State == eState.Boss || m_State == eState.Running || m_State == eState.Respawn)
				if(m_CurrentControlSettings!=null && m_CurrentControlSettings.m_AudioMove!=null)
					MovementAudioChange(m_CurrentControlSettings.m_AudioMove);
					break;
				}
			
				// Runs whether or not a settings entry matched. Trolley and Trollcopter hide the
				// shadow; the on-foot, front-end and cutscene prefixes show it.
				switch(AnimationPrefix)
				{
					case eAnimationPrefix.Trolley:
					case eAnimationPrefix.Trollcopter:
						m_BobShadow.SetActive(false);
						break;
					case eAnimationPrefix.OnFoot:
					case eAnimationPrefix.FrontEnd:
					case eAnimationPrefix.Cutscene:
						m_BobShadow.SetActive(true);
						break;
				}
	}
	}

	/// <summary>
	/// Starts as OnFoot, but Start sets Cutscene through the property so that the matching settings
	/// and the shadow rule apply.
	/// </summary>
	eAnimationPrefix m_AnimationPrefix = eAnimationPrefix.OnFoot;
	/// <summary>
	/// Camera requested while a tunnel or duck view held the camera. ExitView switches to it, and
	/// an empty value means the follow camera is used instead.
	/// </summary>
	string m_CameraName = string.Empty;
	string m_CameraFollow = "Follow";

	/// <summary>
	/// Values passed to DoAction. AudioActionCallback maps most of them to a sound, and any other
	/// listener added through CharacterActionCallback sees the same sequence.
	/// </summary>
	public enum eAction
	{
		None,
		Jumnp,
		Land,
		DoubleJump,
		Duck,
		Slam,
		LaneChange,
		Glance,

		Death,
		Revive,
		Scream,

		LaneChangeComplete
	}

	#region PROPERTIES
	
    /// <summary>
    /// Turns the lane-change countdown into a fraction from 0 to 1. m_LaneSwitchingProgress starts
    /// at SwitchLaneSpeed and falls by Time.deltaTime, so with a switch time of 0.25 and 0.1 left
    /// this gives 1 - 0.1 / 0.25 = 0.6.
    /// </summary>
    public float LaneSwitchingProgress { get { return (1.0f - (1.0f / SwitchLaneSpeed * m_LaneSwitchingProgress));}}
	/// <summary>
	/// Reshapes that fraction through the current settings' position curve. Advance uses the result
	/// to lerp between the two lanes.
	/// </summary>
	public float LaneSwitchingProgressCurve { get { return m_CurrentControlSettings.m_LaneChangePositionCurve.Evaluate(LaneSwitchingProgress); }}

    public Vector3 FloorPosition
    {
        get { return m_FloorPosition; }
    }

    /// <summary>
    /// World point above the interpolated lane position, at the smoothed camera height that
    /// UpdateMotion keeps. This is not Hugo's own height.
    /// </summary>
    public Vector3 CameraHeight
    {
        get
        {
            Vector3 _Position = m_InterpolatedLanePosition;
            _Position.y += m_CameraHeight;
            return _Position;
        }
    }

	public float DistanceUnscaled { get { return m_DistanceUnscaled; } }

	/// <summary>
	/// During a start boost, scored distance grows faster than the ground covered. With the default
	/// multiplier of 4, advancing 1 unit adds 4 to m_Distance while m_DistanceUnscaled grows by 1.
	/// </summary>
	public float DistanceScale { get { return m_BoostState == eBoostState.StartBoost ? m_BoostStartDistanceMultiplier : 1.0f; } }

	/// <summary>
	/// Converts seconds of the sky-coin hop into the arc curve's own time units. If the last key
	/// sits at time 1 and the hop lasts 2 seconds, the scale is 0.5, so 1 second in reads the curve
	/// at 0.5.
	/// </summary>
	public float SkyCoinJumpTimeScale { get { return m_SkyCoinsJumpArc[m_SkyCoinsJumpArc.length - 1].time / m_SkyCoinsJumpDuration; } }

	/// <summary>
	/// Lane switches are allowed only in the two playable states; respawn flight, damage and
	/// scripted animation refuse them.
	/// </summary>
	public bool MaySwitchLane { get { return m_State == eState.Running || m_State == eState.Boss; } }

	public eBoostState BoostState { get { return m_BoostState; } }

	bool GetDuckingState
	{
		get { return m_DuckingState; }
		set { m_DuckingState = value; }
	}

	[Header("~ Transforms ~")]
	public Transform m_HugoTransformRoot;
	public Transform m_HugoTransform;
	public Transform m_HugoCollisionTransform;
	public Transform m_FloorTransform;
	public Transform m_HugoTransformTeleport;

	[Header("~ Character ~")]
	public Transform m_HugoAnimationTransform;
	public Transform m_HugoRigTransformRoot;
	public AnimationManager m_HugoAnimationManager;
	public Transform m_CharacterAnchor;
	public DizzyStars m_DizzyStars;

	[Header("~ Trolley ~")]
	public TrolleyGame m_Trolley;

	[Header("~ Tilt ~")]
	public Transform m_TiltPivot;
	public Transform m_TiltOffset;
	public AnimationCurve m_TiltCurve;
	/// <summary>
	/// Tilt uses two limits. Input must pass m_TiltHysteresis to start a lean but only
	/// m_TiltThreshold to keep one, so a lean does not flicker on and off around a single value.
	/// </summary>
	public float m_TiltHysteresis = 0.2f;
	public float m_TiltThreshold = 0.15f;
	public float m_TiltFactor = 2.5f;
	public float m_TiltMax = 1.25f;
	public float m_TiltSpeed = 5.0f;
	public float m_TiltDuration = 1.0f;

	[Header("~ Near Miss ~")]
	public float m_NearMissDistance = 1.6f;
	public float m_NearMissRadius = 0.3f;
	public int m_NearMissPoints = 100;

	[Header("~ Bonus ~")]
	public int m_maxScoreMultiplier = 30;

	[Header("~ Particle Systems ~")]
	public ParticleSystem m_SlamEffect;
	public ParticleSystem m_SkyCoinsEmitter;
	public ParticleSystem m_SpeedEmitter;
	public ParticleSystem[] m_TeleportEmitterStart;
	public ParticleSystem[] m_TeleportEmitterEnd;
	public GameObject m_EffectsRoot;

	[Header("~ Objects ~")]
	public GameObject m_Reverb;
	public Animation m_RootAnimation;
	public GameObject m_BobShadow;
	public GameObject m_CutsceneMysteryBox;
	public GameObject m_Saucepan;
	public Animation m_SaucepanAnimation;
	public Material m_SaucepanMaterial;

	[Header("~ Jumping ~")]
	public float m_JumpForce = 46f;
	public float m_CoinJumpHeight = 22f;
	public float m_DoubleJumpForce = 50f;
	public float m_SkyCoinsJumpDuration = 2f;
	public float m_SkyCoinsJumpHeight = 2f;
	public float m_Drag = 0.9f;
	[Range(1f, 60f)]
	public float m_JumpCurveSampleFPS = 30f;
	public float m_CameraPushHeight = 3.2f;
	/// <summary>
	/// After Hugo walks off an edge, a jump is still accepted for this many seconds, because
	/// SetJumping checks m_JumpGraceTimer.
	/// </summary>
	public float m_JumpGraceTime = 0.15f;
	/// <summary>
	/// Seconds a double jump hovers at its peak. While this runs out, UpdateMotion holds the jump
	/// speed equal to gravity, so the height stays level.
	/// </summary>
	public float m_DoubleJumpHangTime = 0.15f;
	/// <summary>
	/// While a tunnel view is active, UpdateMotion caps Hugo's height at this much above the floor.
	/// </summary>
	public float m_TunnleHeight = 4f;

	[Header("~ Collision ~")]
	public float m_CollisionInvincibleTime = 2f;
	public float m_CollisionVulnerableTime = 6f;
	public float m_SideSwipeVulnerableTime = 4f;
	public float m_InvincibleFlashInterval = 0.1f;
	/// <summary>
	/// Radius of the sphere swept by UpdateCollisionObsticle. GetHugoCollisionFront adds it to
	/// reach the front of that sphere.
	/// </summary>
	public float m_CC_Radius = 0.28f;

	[Header("~ Curves ~")]
	public AnimationCurve m_SlowCurve;
    public AnimationCurve m_SkyCoins_Curve;
    public AnimationCurve m_SkyCoins_CameraCurve;
    public AnimationCurve m_SkyCoinsJumpArc;
    public AnimationCurve m_CoinJumpArc;
    public AnimationCurve m_CoinJumpCameraArc;
    public AnimationCurve m_RwspawnHeightCurve;
    public AnimationCurve m_RwspawnDistanceCurve;
    public AnimationCurve m_RwspawnTakeOffCurve;
	
	[Header("~ Speed ~")]
	public float m_BossReturnVelocity = 7f;
	public float m_AccelerationBoost = 10f;
	public float m_DecelerationBoost = 16f;
    /// <summary>
    /// A value of 0 or more makes UpdateDriving use it as the speed, reached almost at once through
    /// an acceleration of 1000. A negative value turns the override off.
    /// </summary>
    public float m_DebugVelocityOverride = -1;
	public float m_RocketBoostSpeed = 30.0f;
	/// <summary>
	/// Despite its name this is a duration in seconds, since the lane-change counter counts down
	/// from it by Time.deltaTime. It comes from the ground or air curve of the current settings,
	/// chosen by whether the change began on the ground, and varies with NormalisedSpeed as those
	/// curves give.
	/// </summary>
	public float SwitchLaneSpeed { get { return m_GroundSwipe ? m_CurrentControlSettings.SwitchLaneSpeedGround(NormalisedSpeed) : m_CurrentControlSettings.SwitchLaneSpeedAir(NormalisedSpeed); } }
	public int m_DistanceScoreMultiplier = 1;
    public int NearMisses { get { return m_NearMisses; } }
	/// <summary>
	/// m_AirTime adds the forward step, the amount Advance moves each airborne frame, rather than
	/// seconds. This property truncates it to whole units.
	/// </summary>
	public int AirTime { get { return (int)m_AirTime; } }
    /// <summary>
    /// Setting it also stores the reciprocal, so Update can turn the time left into a curve
    /// position from 1 down to 0. For example, 2 seconds gives a delta of 0.5, and with 1 second
    /// left the slow curve is read at 0.5.
    /// </summary>
    public float SlowDownTime 
    { 
		get { return m_SlowDownTime; } 
		set { m_SlowDownTime = value; m_SlowDownDelta = 1.0f/m_SlowDownTime; }
    }

	[Header("~ Boost Start ~")]
	public float m_BoostStartPeakVelocity = 60;
	public float m_BoostStartAcceleration = 60;
	public float m_BoostStartDeceleration = 8;
	public float m_BoostStartBaseVelocity = 30;
	public float m_BoostStartDistanceMultiplier = 4;
    /// <summary>
    /// Seconds spent rising from the ground to m_SkyCoins_Height when any boost begins. It is also
    /// the least ramp time counted by CalculateSkyCoinDistances.
    /// </summary>
    public float m_BoostIntroTime = 1;	
	/// <summary>
	/// Only the first target of a start boost. PickupCallback_BoostStart replaces it with the peak
	/// velocity right after SetBoostState.
	/// </summary>
	float m_BoostStartVelocity = 10;
	float m_StartBoost_TargetVelocity;
	float m_StartBoost_CurrentAcceleration;
	float m_StartBoost_CurrentDecceleration;

    /// <summary>
    /// Flight height for boosts and for respawn flight; the respawn height curve is scaled by it.
    /// </summary>
    public float m_SkyCoins_Height = 16;

	[Header("~ Timers ~")]
	public float m_DuckingTime = 0.42f;
	public float m_DuckingTimeLeway = 0.2f;
	public float m_DuckingTimeLewayAddition = 0.1f;
	public float m_HideParticleFillScreenTime = 0.15f;
	/// <summary>
	/// Length in seconds of the climb before respawn flight moves forward.
	/// </summary>
	public float m_RespawnTakeOffTime = 0.15f;

	[Header("~ CapsuleCast Collision ~")]
	public Transform m_CC_RootTransform;
	public Transform m_CC_StandTransform;
	public Transform m_CC_DuckTransform;
	public bool m_DebugTriggerBoostStart = false;
	/// <summary>
	/// Position of the collision transform at the last FixedUpdate. The sweep in
	/// UpdateCollisionObsticle and the floor ray length both measure movement from it.
	/// </summary>
	Vector3 m_OldCollisionTransform = Vector3.zero;
	Vector3 m_OldHugoTransform = Vector3.zero;

	[Header("~ Save Me Recovery ~")]
	[Tooltip("When recovery is triggered, set Hugo's Driving velocity to a factor of the target, Current velocity/")]
    public float m_RecoverySpeedFactor = 0.25f;
	/// <summary>
	/// The respawn search starts this far ahead of the collision front, so the chosen point is not
	/// directly under Hugo.
	/// </summary>
	public float m_RespawnMinimumDistance = 10;

	[Header("~ Sounds All ~")]
	public AudioPoolClip m_AudioLaneBounce;

	[Header("~ Sounds Misc ~")]
    public AudioPoolClip m_AudioScoreIncrement;
    public AudioPoolClip m_AudioMultiplierIncrement;
	public AudioPoolClip m_AudioTeleport;
	public AudioPoolRandomClip m_AudioSaucepanHit;
	public AudioPoolClip m_AudioRevive;

	[Header("~ Sounds GameOver ~")]
	public AudioPoolClip m_AudioGamOver_Caught;
	public AudioPoolClip m_AudioGamOver_Obstacle;
	public AudioPoolClip m_AudioGamOver_Vehicle;

	public CharacterHandler m_CharacterHandler;

	GameController m_GameController;

	[Header("~ Debug ~")]
	[SerializeField]
	private bool m_DebugInvincible = false;

	bool m_Flash = false;

    float m_DistanceUnscaled = 0;
    float m_DistanceDifficulty = 0;

	#endregion

	public void AddMysteryBoxCollected(MysteryBox.PrizeInstance lPrize)
	{
		m_MysteryBoxesCollected.Add(lPrize);
	}
	/// <summary>
	/// Prizes are queued in the order they were collected. This removes and returns the oldest one,
	/// or null when none are waiting.
	/// </summary>
	public MysteryBox.PrizeInstance PopFrontMysteryBoxPrize()
	{
		if (m_MysteryBoxesCollected.Count == 0) return null;
		MysteryBox.PrizeInstance lPrize = m_MysteryBoxesCollected[0];
		m_MysteryBoxesCollected.RemoveAt(0);
		return lPrize;
	}
	public int MysteryBoxesCollectedCount
	{
		get { return m_MysteryBoxesCollected.Count; }
	}

	List<MysteryBox.PrizeInstance> m_MysteryBoxesCollected = new List<MysteryBox.PrizeInstance>();
	public int SuperMysteryBoxesCollected { get; set; }
	public int GiftBoxesCollected { get; set; }

	public Collider DamageCollider { get { return m_DamageCollider; } }

	/// <summary>
	/// Returns the current start-boost target speed, which changes from the peak to the base speed
	/// once the peak is reached.
	/// </summary>
	public float OverrideVelocty { get { return m_StartBoost_TargetVelocity; } }

	bool m_scoreMultiplierPickupActive = false;

	/// <summary>
	/// The level from MissionManager plus the session boost, doubled while the score multiplier
	/// pickup is active. Level 5 with a boost of 2 and the pickup gives (5 + 2) × 2 = 14.
	/// </summary>
	public int CurrentScoreMultiplier
	{
		get
		{
			int pickupMultiplier = m_scoreMultiplierPickupActive ? 2 : 1;
			return ((SingletonMonoBehaviour<MissionManager>.Instance.CurrentLevel + m_sessionScoreBoost) * pickupMultiplier);
		}
	}

	/// <summary>
	/// Roof collider hidden on entering a tunnel. ExitView and EndGame show it again and clear this
	/// reference.
	/// </summary>
	Transform m_RoofTransform = null;

	Vector3 m_IgnoreUpVector = new Vector3(1, 0, 1);

	float m_AirTime = 0;
	int m_NearMisses = 0;
	/// <summary>
	/// Obstacles that were beside Hugo last frame. A near miss counts only for an obstacle not
	/// already in this list.
	/// </summary>
	List<Collider> m_NearMissColliders = new List<Collider>();

	/// <summary>
	/// m_RecoveryTime is the flashing invincible spell after a hit. Update counts m_VulnerableTime
	/// down only once that spell has ended.
	/// </summary>
	float m_RecoveryTime = 0;
	float m_VulnerableTime = 0;

    /// <summary>
    /// Set by ObstacleHit when a hit should lead to the damaged state; the debug flag clears it
    /// again.
    /// </summary>
    bool m_DamagedState = false;
    ColliderMeta m_DamageCollisionMeta;
	Collider m_DamageCollider;

	bool m_DuckingState;

	bool m_SlammingState;

    eBoostState m_BoostState;
	bool m_CoinJumpState;
	bool m_SkyCoinJumpState;

	float m_DuckingTimer;
	bool m_DuckingEnd;

	float m_JumpVelocity = 0;
	float m_JumpGraceTimer = 0;

	/// <summary>
	/// Height that the coin jump arc is added to, and where the camera stays while the coin jump
	/// drags it.
	/// </summary>
	float m_CoinJumpStartY;
    public float m_JumpCurveSampleTimestep { get { return 1.0f / m_JumpCurveSampleFPS; } }
	
    float m_SkyCoinJumpTimer;
    float m_DoubleJumpTimer;

	bool m_Teleporting = false;

	/// <summary>
	/// Distances and point recorded by the last respawn trigger. A negative distance means none was
	/// recorded, which HasRespawnPoint treats as absent.
	/// </summary>
	float m_RespawnDistanceUnscaled = -1.0f;
	float m_RespawnDistanceScaled = -1.0f;
	Vector3 m_RespawnPoint = new Vector3(-1.0f, -1.0f, -1.0f);
    /// <summary>
    /// Hugo's height from the previous UpdatePositions. UpdateMotion compares it with the new
    /// height to detect the start of a fall.
    /// </summary>
    float m_YPos;

	RaycastHit m_RaycastHit;
	RaycastHit[] m_RaycastHitList;
	Vector3 m_RaycastOffset1;
	Vector3 m_RaycastOffset2;

	private Vector3 m_PivotOffset = Vector3.zero;
	private float m_DesiredTilt = 0.0f;

	float m_InvincibleFlashTimer = 0;
    Vector3 m_HugoPos;
	Quaternion m_HugoRot;
	/// <summary>
	/// Trolley pitch blend from the old to the new floor angle in degrees. m_HugoRotDestinationTime
	/// runs from 1 to 0 over a quarter of a second.
	/// </summary>
	float m_HugoRotDestinationOld = 0;
	float m_HugoRotDestinationNew = 0;
	float m_HugoRotDestinationTime = 0;

	Vector3 m_FloorPosition;
	Vector3 m_TeleportPosition;
	/// <summary>
	/// Camera height above the lane. It is smoothed separately from Hugo's height so that small
	/// hops do not shake the view.
	/// </summary>
	float m_CameraHeight = 0;

	AudioSource m_MovementAudio;
	AudioPoolClip m_MovementAudioPoolClip;
	
	bool m_TunnelView = false;
	bool m_DuckView = false;

	float m_SlowDownTime;
	float m_SlowDownDelta;
	/// <summary>
	/// Floor height relative to the lane point, found by the floor cast; it is 0 when nothing
	/// usable was hit.
	/// </summary>
	float m_FloorOffset;

	/// <summary>
	/// Scripted movement for the Animation state: a height curve over m_CurrentAnimationTime
	/// seconds, a forward speed that falls to zero over m_CurrentAnimationDecelTime, and a callback
	/// run once at the end.
	/// </summary>
	AnimationCurve m_CurrentAnimationCurve;
	float m_CurrentAnimationTime;
	BasicCallback m_CurrentAnimatinoCallback;
	float m_AnimationTime;
	float m_CurrentAnimationDecelTime;
	float m_AnimationPosOffset;

	bool m_Decending;

	Vector3 m_NextRespawnStartPosition;
	Vector3 m_NextRespawnEndPosition;
	float m_NextRespawnTime;
	eFlyingState m_RespawnFlyingState;
	/// <summary>
	/// Chosen by ObstacleHit. True makes SaveMeResumeGame fly Hugo to the next respawn point; false
	/// resumes where he stopped.
	/// </summary>
	bool m_SaveMeRespawn;
	Collider m_DefaultTutorialRespawn;
	bool m_ScyllaChaseActive;

	float m_tDistance;
	float m_tTf;
	float m_tInputTilt;
	bool m_tFloorHit;
	float m_tRayLength;
	int m_tFlags;
	bool m_tLaneSwipeBounce;

	/// <summary>
	/// When set, Advance lerps from this point instead of from the current lane, so a forced switch
	/// continues from where Hugo is rather than jumping.
	/// </summary>
	Vector3? m_LanePositionOverride;
	/// <summary>
	/// Yaw and roll applied to the animation transform during a lane change. Advance eases it back
	/// to identity afterwards.
	/// </summary>
	Quaternion m_HugoLaneSwitchOrientation;

	#region RUNNING STATES

    eState m_State = eState.Stopped;
	/// <summary>
	/// Runs EndState for the old state before the new one is stored and BeginState after, with
	/// control states cleared in between. Nothing happens when the state is unchanged unless lForce
	/// is set; the return value says whether a change ran.
	/// </summary>
	bool SetState(eState lNewState, bool lForce = false)
	{
		if (m_State != lNewState || lForce)
		{
			eState _Old = m_State;
			EndState(_Old, lNewState);
			m_State = lNewState;
			ClearControlStates();
			BeginState(_Old, lNewState);
			return true;
		}
		return false;
	}
    public eState HugoState { get { return m_State; } }

	void EndState(eState lOldState, eState lNewState)
	{
		switch (lOldState)
		{
			case eState.Stopped:
				break;
			case eState.Running:
				break;
			// Leaving the boss restores normal controls, drops any lane change in progress and
			// recentres the camera.
			case eState.Boss:
				ShockState(false);
				ClearControlStates();
				ControlState = 1;
				m_LaneSwitchingProgress = 0.0f;
				CenterCameraLane();
				break;
			case eState.Damaged:
				break;
			case eState.Animation:
				break;
			// Finishes a respawn flight. It returns to the game prefix, puts both lane positions
			// at the flight's end point, clears any lane change, and sets Hugo down at rest with a
			// landing action.
			case eState.Respawn:
				AnimationPrefix = GameAnimationPrefix;
				PlayAnimation("ThumbsUp");
				PlayAnimationQueued("Cycle");
				ClearControlStates();
				m_InterpolatedLanePosition = m_CurrentLanePosition = m_NextRespawnEndPosition;
				ClearLaneChange();
				m_JumpVelocity = m_GravityScale;
				m_OnGround = true;
				m_TeleportPosition = Vector3.zero;
				m_SlammingState = false;
				DoAction(eAction.Land);
				break;
		}
	}
	void BeginState(eState lOldState, eState lNewState)
	{
		switch (lNewState)
		{
			// Stopping zeroes the speed, ends any slam or duck, silences movement, and turns off
			// swipes and zone effects.
			case eState.Stopped:
				ControlState = 0;
				m_CurrentVelocity = 0;
				m_SlammingState = false;
				GetDuckingState = false;
				MovementAudioStop();
				SingletonMonoBehaviour<EffectsManager>.Instance.StopCurretZoneParticles();
				
				SingletonMonoBehaviour<SwipeInterpreter>.Instance.SwipeActive = false;
				if(m_EffectsRoot)
					m_EffectsRoot.SetActive(false);
				break;
			case eState.Running:
				ControlState = 1;
				SingletonMonoBehaviour<SwipeInterpreter>.Instance.SwipeActive = true;
				if(m_EffectsRoot)
					m_EffectsRoot.SetActive(true);
				break;
			// Damage hides the UI panels, tells the boss when the hit came during the boss run,
			// and schedules Death through InvokeFrameFF with a frame count of 2 rather than
			// calling it at once.
			case eState.Damaged:
                TeleportActive(false);
			    SingletonMonoBehaviour<UI>.Instance.DisableAllPanels();
				MovementAudioStop();

				if(lOldState == eState.Boss)
				{
					SingletonMonoBehaviour<Scylla>.Instance.PlayerDamaged();
				}
				this.InvokeFrameFF("Death", 2);
				break;
			// Resets the clock and the forward offset that UpdateMotion's Animation case reads.
			case eState.Animation:
				m_AnimationTime = 0;
				m_AnimationPosOffset = 0;
				break;
			case eState.Boss:
				SingletonMonoBehaviour<SwipeInterpreter>.Instance.SwipeActive = true;
				AnimationPrefix = BossAnimationPrefix;
				PlayAnimationInstant("Cycle");
                ResetHugoRecovery();
				CenterCameraLane();
				break;
			// Respawn flight starts at Hugo's lane point and current height and ends at the next
			// respawn point. After the take-off, the flying phase lasts the z distance over
			// m_MinVelocity plus the take-off time: from z 100 to z 160 at 20 units per second
			// with a 0.15 s take-off, that is 3.15 s.
			case eState.Respawn:
				m_NextRespawnStartPosition = m_InterpolatedLanePosition;
				m_NextRespawnStartPosition.y = m_HugoPos.y;
				m_NextRespawnEndPosition = GetNextRespawnPoint();
				m_RespawnFlyingState = eFlyingState.TakeOff;
				m_NextRespawnTime = m_RespawnTakeOffTime;
				m_RespawnTransistionTime = ((m_NextRespawnEndPosition.z - m_NextRespawnStartPosition.z) / m_MinVelocity) + m_RespawnTakeOffTime;

				AnimationPrefix = eAnimationPrefix.Trollcopter;
				PlayAnimation("Cycle");
				TrollCopterState (true, false);
                SetCameraState(m_CameraFollow);
				SingletonMonoBehaviour<MissionManager>.Instance.ResetTimedMission(Mission.EObjectiveType.k_runInSameLane);
				break;
		}
	}

	/// <summary>
	/// Returns the second entry of the context, or null when it has fewer than two.
	/// </summary>
	string GetCutsceneTheme(ResourceMan.Context pThemeContext)
	{
		if (pThemeContext.count >= 2)
			return pThemeContext[1];
		return null;
	}
	#endregion

	#region CONTROLS

	public HugoController()
	{
	}

	public override void Start()
	{
		m_DebugInvincible = false;

		m_GameController = SingletonMonoBehaviour<GameController>.Instance;
		StartSkyCoinsParticles(false);
		SpeedParticles(false);
		m_Reverb.SetActive(false);

		// Set through the property so the cutscene settings and the shadow rule apply before play
		// begins.
		AnimationPrefix = eAnimationPrefix.Cutscene;
		SingletonMonoBehaviour<LetterPickupManager>.Instance.RefreshDailyWordData();
		SingletonMonoBehaviour<MissionManager>.Instance.GetFromServer();

		m_Saucepan.SetActive(false);

		// From here on, every DoAction also plays the matching sound.
		m_ActionCallback += AudioActionCallback;

		base.Start();
	}

	/// <summary>
	/// Leaves any tunnel or duck view and switches to the follow camera without a transition.
	/// </summary>
	public void ResetCamera()
	{
	    m_TunnelView = false;
	    m_DuckView = false;
        SetCameraState(m_CameraFollow, false);
	}

	/// <summary>
	/// m_OldDistance is cleared as well, so the next UpdateDistanceScore does not award the gap
	/// back to the old value.
	/// </summary>
	public void ResetDistance()
	{
		m_Distance = 0;
		m_DistanceUnscaled = 0;
		m_OldDistance = 0;
	}


	/// <summary>
	/// Resets the per-run counters and places Hugo at the track builder's position when a builder
	/// exists. ControlState is set last, because SetPositionAndOrientation enters Stopped, which
	/// turns controls off when the state changes.
	/// </summary>
	public void NewGame()
	{
		if (TrackBuilder.Instance != null)
		{
			SetPositionAndOrientation(TrackBuilder.Instance.transform.position);
		}
		m_scoreMultiplierPickupActive = false;
		m_NearMisses = 0;
		m_AirTime = 0;
		m_MysteryBoxesCollected.Clear();
		GiftBoxesCollected = 0;
		m_DesiredTilt = 0.0f;
		ResetVelocity();
		ResetDistance();
		StartMetrics();

		ControlState = 1;
	}

	/// <summary>
	/// Stops Hugo and sets all three lane positions to the same point, so no lane change is in
	/// progress. It then runs UpdateMotion once so the transforms and camera height match before
	/// the first frame.
	/// </summary>
	public void SetPositionAndOrientation(Vector3 lPosition)
	{
		
        SetState(eState.Stopped, false);

        m_InterpolatedLanePosition = m_NextLanePosition = m_CurrentLanePosition = lPosition;
		SetInitialPositionAndRotation(m_CurrentLanePosition, Quaternion.identity);
        CenterCameraLane();
		UpdateMotion();
		SingletonMonoBehaviour<FollowManager>.Instance.ResetMovement();
	}
	
	/// <summary>
	/// Resets the placed transforms and every cached offset, lean, pitch blend and contact list, so
	/// nothing from the previous position carries over.
	/// </summary>
	public void SetInitialPositionAndRotation(Vector3 lPosition, Quaternion lRotation)
	{
		m_HugoPos = Vector3.zero;
		m_HugoRot = Quaternion.identity;

		m_HugoTransformRoot.position =
		m_HugoCollisionTransform.position =
        m_FloorTransform.position =
		lPosition;

		m_HugoTransformRoot.rotation =
		m_HugoCollisionTransform.rotation =
		m_FloorTransform.rotation =
		lRotation;

		m_FloorTransform.gameObject.SetActive(true);

		m_CharacterAnchor.localPosition =
		m_HugoAnimationTransform.localPosition =
		m_HugoTransform.localPosition =
		Vector3.zero;

		m_CharacterAnchor.localRotation =
		m_HugoAnimationTransform.localRotation =
		m_HugoTransform.localRotation =
		Quaternion.identity;

		m_CameraHeight = 0;
		m_FloorOffset = 0.0f;
		m_FloorPosition = lPosition;

		m_OldCollisionTransform = lPosition;
		m_OldHugoTransform = lPosition;

		m_HugoRotDestinationTime = m_HugoRotDestinationNew = m_HugoRotDestinationOld = 0;

		ClearLaneChange();

		// A jump speed equal to m_GravityScale is the resting value: UpdateMotion adds the one and
		// subtracts the other each frame, so the height does not change.
		m_JumpVelocity = m_GravityScale;
		m_OnGround = true;
        m_BobShadow.SetActive(m_OnGround);

        m_TeleportPosition = Vector3.zero;
		m_SlammingState = false;

		// Clear tilt
		m_Tilt = 0.0f;
		m_TiltTime = 0.0f;
		m_LeanProgress = 0;
		m_LeanAngle = Vector3.zero;
		m_NewCollider.Clear();
		m_LastCollider.Clear();
	}

	/// <summary>
	/// Continues a run after Save Me at m_RecoverySpeedFactor of the target speed, so a target of
	/// 40 gives 10 by default. It resets the camera, animation and recovery, then either carries on
	/// from the same spot or, when the last hit allowed it, flies to the next respawn point.
	/// </summary>
	public void SaveMeResumeGame() {
		m_CurrentVelocity = m_TargetVelocity * m_RecoverySpeedFactor;

		ResetCamera();
		SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive(true);
		m_HugoAnimationManager.Stop();
		AnimationPrefix = GameAnimationPrefix;
		PlayAnimationInstant ("Cycle");
		m_CharacterHandler.ResetFace ();
        ResetHugoRecovery();

		// Positions and driving are refreshed before the state changes, so the first frame starts
		// from current transforms.
		UpdatePositions();
		UpdateDriving();
		UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickups(false);

		if (!m_SaveMeRespawn) {
			SetState(eState.Running);
			SingletonMonoBehaviour<UI>.Instance.DisplayPanel ("Resume");
		} else {
			SetState(eState.Respawn);
		}

		DoAction(eAction.Revive);
	}

	/// <summary>
	/// Continuing in the boss keeps the current speed and position and hands the restart to the
	/// boss.
	/// </summary>
	public void SaveMeBossResumeGame() {

		SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive(true);
		m_CharacterHandler.ResetFace ();
		UpdatePositions();
		UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
		SingletonMonoBehaviour<UI>.Instance.DisplayPanel ("Resume");
		SetState(eState.Boss);

		SingletonMonoBehaviour<Scylla>.Instance.SaveMeBossResumeGame();
	}

	/// <summary>
	/// While this is set, the camera stays at the coin jump's start height instead of following
	/// Hugo. It is cleared when the coin jump pickup runs out, or when a slam or a boost starts.
	/// </summary>
	bool m_CameraDrag = false;
	/// <summary>
	/// Toggled by an opposite swipe or by a bounce. While it is set, the lane-change counter counts
	/// back up and the change finishes in the original lane.
	/// </summary>
	bool m_CancelLaneChange = false;

	float m_Boost_JumpTimer = 0;
	float m_Boost_StartHeight;
	float m_Boost_StartCameraHeight;

	/// <summary>
	/// Direction of the lane change in progress. Cancel checks, bounce tests and near-miss side
	/// skipping all read it.
	/// </summary>
	bool m_IsChangingLanesLeft = false;

	/// <summary>
	/// Works only while the game is in endless or boss play. With time stopped it runs UpdateMotion
	/// alone, which with a zero delta just rewrites the transforms; otherwise input, driving and
	/// motion run in that order, and then the timers count down.
	/// </summary>
	void Update()
	{
		if (m_GameController.state == GameController.State.Endless || m_GameController.state == GameController.State.Boss)
			switch (m_State)
			{
				case eState.Running:
				case eState.Boss:
				case eState.Respawn:
				case eState.Animation:
					if (Time.timeScale <= 0.0f)
					{
						UpdateMotion();
					}
					else
					{
						UpdateControllerInput();
						UpdateDriving();
						UpdateMotion();
					
						// The grace window for a late jump runs out here and is clamped at zero.
						if (m_JumpGraceTimer > 0)
						{
							m_JumpGraceTimer -= Time.deltaTime;
							if (m_JumpGraceTimer < 0)
								m_JumpGraceTimer = 0;
						}

						// Recovery flashing toggles the additive colour between white and black
						// every m_InvincibleFlashInterval, and the colour is reset to black when
						// recovery ends. The vulnerable timer in the else branch counts only after
						// that.
						if (m_RecoveryTime > 0)
						{
							m_RecoveryTime -= Time.deltaTime;
							if (m_RecoveryTime < 0)
							{
								m_RecoveryTime = 0;
								m_Flash = false;
								m_CharacterHandler.CharacterAdditiveColour(Color.black);
							}
							else if ((m_InvincibleFlashTimer -= Time.deltaTime) <= 0)
							{
								m_InvincibleFlashTimer = m_InvincibleFlashInterval;
								m_Flash = !m_Flash;

								if (m_Flash)
								{
									m_CharacterHandler.CharacterAdditiveColour(Color.white);
								}
								else
								{
									m_CharacterHandler.CharacterAdditiveColour(Color.black);
								}
							}
						}
						else if(m_VulnerableTime > 0 )
						{
							if((m_VulnerableTime -= Time.deltaTime) < 0 )
							{
								m_VulnerableTime = 0;
								m_DizzyStars.StopDizzy();

								if(IsAnimationOfTypePlaying("Cycle"))
								{
									PlayAnimation("ThumbsUp");
									PlayAnimationQueued("Cycle");
								}
							}
						}

						// Counted in unscaled time because it drives Time.timeScale itself. The
						// slow curve is read from 1 at the start down to 0 at the end, and
						// timeScale goes back to 1 when the time runs out.
						if (m_SlowDownTime > 0)
						{
							m_SlowDownTime -= Time.unscaledDeltaTime;
							if (m_SlowDownTime < 0)
							{
								m_SlowDownTime = 0;
								Time.timeScale = 1;
							}
							else
							{
								Time.timeScale = m_SlowCurve.Evaluate(m_SlowDownTime * m_SlowDownDelta);
							}
						}
					}
					// The movement loop's volume follows timeScale. The trolley is silent while
					// airborne, the trollcopter is heard throughout, and other prefixes leave the
					// volume unchanged.
					if (m_MovementAudio != null)
					{
						switch (AnimationPrefix)
						{
							case eAnimationPrefix.Trolley:
								if (m_OnGround)
									m_MovementAudio.volume = m_MovementAudioPoolClip.m_Volume * Time.timeScale;
								else
									m_MovementAudio.volume = 0;
								break;
							case eAnimationPrefix.Trollcopter:
								m_MovementAudio.volume = m_MovementAudioPoolClip.m_Volume * Time.timeScale;
								break;
						}
					}
					break;
				// The damaged state still runs input, driving and motion so Hugo settles onto the
				// floor; UpdateDriving advances by zero here.
				case eState.Damaged:
					UpdateControllerInput();
					UpdateDriving();
					UpdateMotion();
					break;
			}
	}

	/// <summary>
	/// Collision is checked after this frame's movement. Respawn flight skips it, so obstacles
	/// passed in the air do not count.
	/// </summary>
	void LateUpdate()
	{
        if(Time.timeScale > 0.0f && GameRunning)
		{
			if(m_State != eState.Respawn)
				UpdateCollisionObsticle();

			m_OldHugoTransform = m_HugoTransform.position;
		}
	}

	/// <summary>
	/// Records where the collision transform was at the physics step; the next sweep starts from
	/// there.
	/// </summary>
	void FixedUpdate() {
        if (Time.timeScale > 0.0f && GameRunning)
        {
            m_OldCollisionTransform = m_HugoCollisionTransform.position;
        }
	}

	/// <summary>
	/// True in endless or boss play while Hugo is running, in the boss, in respawn flight or in a
	/// scripted animation. Damaged and Stopped are excluded.
	/// </summary>
	public bool GameRunning
	{
		get
		{
			if (m_GameController.state == GameController.State.Endless || m_GameController.state == GameController.State.Boss)
			{
				if (m_State == eState.Boss || m_State == eState.Running || m_State == eState.Animation || m_State == eState.Respawn)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Lets the base read input only while GameRunning. Otherwise it zeroes m_Tilt, so no lean
	/// carries into a pause or a death.
	/// </summary>
	protected override void UpdateControllerInput()
	{
        if (GameRunning)
        {
            base.UpdateControllerInput();

            if (m_State == HugoController.eState.Damaged)
                ControlsLaneChange();

        }
        else
        {
				m_Tilt = 0;
        }
	}

	protected override void ControlsTilt()
	{
	}

	protected override bool ControlsJump()
	{
		return SetJumping();
	}

	/// <summary>
	/// Always reports the duck as handled, even when SetDucking refused it.
	/// </summary>
	protected override bool ControlsDuck()
	{
			SetDucking();
		return true;
	}

	protected override void ControlsLaneChange()
	{
        // When no change is running, a buffered swipe starts one.
        if(!m_LaneChanging)
        {
            if(m_BufferedLaneSwitch != 0)
            {
                m_LaneChanging = true;
                m_CancelLaneChange = false;
                m_tLaneSwipeBounce = false;
				// The target lane is one lane width to the side of the current lane.
				m_NextLanePosition = m_CurrentLanePosition;
				if(m_BufferedLaneSwitch < 0)
				{
					m_NextLanePosition.x -= m_CurrentControlSettings.m_LaneWidth;
					m_IsChangingLanesLeft = true;
					m_LaneSwipeDirection = Vector3.left;
				}
				else
				{
					m_NextLanePosition.x += m_CurrentControlSettings.m_LaneWidth;
					m_IsChangingLanesLeft=false;
					m_LaneSwipeDirection = Vector3.right;
				}

				// Sweeps the whole way to the target lane. A closed-lane obstacle there drops the
				// swipe with no animation or sound; any other hit still lets the change start, and
				// Advance handles the bounce during the move.
				if( (LaneChangeCollision(true)) && m_RaycastHit.collider.CompareTag("ObstacleLaneClosed"))
				{
					//Ignore lane close Obs.

					m_LaneChanging = false;
					m_BufferedLaneSwitch = 0;
					m_LaneSwitchingProgress = 0.0f;
					return;
				}
				else 
				{

					//Do Change Lane 
					if(!GetDuckingState)
					{
						if(m_OnGround || AnimationPrefix == eAnimationPrefix.Trollcopter)
						{
							// The switch animation replaces only the cycle, glances, other
							// switches, ducks or the end of a descent, so hits and jumps are not
							// cut off. Its speed grows with NormalisedSpeed: a value of 0.5 plays
							// it at 1.5 times normal speed.
							if(!m_HugoAnimationManager.IsPlayingAnyAnim()
								||
								IsAnimationOfTypePlaying("Cycle")
								||
								IsAnimationOfTypePlaying("GlanceL")
								||
								IsAnimationOfTypePlaying("GlanceR")
								||
								IsAnimationOfTypePlaying("SwitchL")
								||
								IsAnimationOfTypePlaying("SwitchR")
								||
								IsAnimationOfTypePlaying("Duck")
								||
								IsAnimationPlaying("JumpDescending_Out"))
							{
								m_HugoAnimationManager.Stop();
								if(m_BufferedLaneSwitch < 0)
								{
									AnimationManager.AnimationGrouping group = m_HugoAnimationManager.FindAnimation(AnimationName("SwitchL"));
									if(group != null)
									{
										group.SetAnimGroupSpeed(1.0f + NormalisedSpeed);
										PlayAnimationInstant("SwitchL");
									}
								}
								else
								{
									AnimationManager.AnimationGrouping group = m_HugoAnimationManager.FindAnimation(AnimationName("SwitchR"));
									if(group != null)
									{
										group.SetAnimGroupSpeed(1.0f + NormalisedSpeed);
										PlayAnimationInstant("SwitchR");
									}
								}
								PlayAnimationQueued("Cycle");
							}
						}
					}

					DoAction(eAction.LaneChange);
					// On the ground a lane change also gives a small hop. m_GroundSwipe fixes
					// which timing curve SwitchLaneSpeed uses for the whole change.
					if(m_OnGround && !GetDuckingState)
					{
						SetSwipeJumping();
					}
					m_GroundSwipe = m_OnGround;

					// The counter starts one frame in, since this frame already counts toward the
					// move.
					m_LaneSwitchingProgress = SwitchLaneSpeed - Time.deltaTime;
					
					SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_laneChange, 1);
					TeleportActive(true);
				}
            }
            else
            {
                m_LaneChanging = false;
                m_BufferedLaneSwitch = 0;
                m_LaneSwitchingProgress = 0.0f;
            }

            m_CurrentLaneChangeDirection = m_BufferedLaneSwitch;
            m_BufferedLaneSwitch = 0;
        }
        else
        {
            // During a change, only a swipe against the current direction matters. It flips the
            // cancel flag, so a second opposite swipe resumes the original move.
            if (m_CurrentLaneChangeDirection != m_BufferedLaneSwitch)
            {
                if((m_BufferedLaneSwitch > 0 && m_IsChangingLanesLeft)
					||
					(m_BufferedLaneSwitch < 0 && !m_IsChangingLanesLeft))
                {
                    m_CancelLaneChange = !m_CancelLaneChange;
                    m_CurrentLaneChangeDirection = m_BufferedLaneSwitch;
                    m_BufferedLaneSwitch = 0;
                }
            }


            // Going forward, the countdown reaching zero completes the move into the target lane
            // and resets the same-lane mission.
            if (!m_CancelLaneChange)
            {
				m_LaneSwitchingProgress -= Time.deltaTime;

                if (m_LaneSwitchingProgress <= 0)
                {
                    SingletonMonoBehaviour<MissionManager>.Instance.ResetTimedMission(Mission.EObjectiveType.k_runInSameLane);
                    CompleteLaneSwitch();
                }
            }
            else
            {
				// When cancelled, the counter climbs back up and ends the change in the starting
				// lane at SwitchLaneSpeed. Cancelled with 0.1 of 0.25 left, the return takes 0.15
				// s.
				m_LaneSwitchingProgress += Time.deltaTime;

                if(m_LaneSwitchingProgress >= SwitchLaneSpeed - 0.05f)
                {
                    TeleportActive(false);
                }

				if(m_LaneSwitchingProgress >= SwitchLaneSpeed)
                {
                    CompleteLaneSwitch();
                }
            }
        }
	}

	/// <summary>
	/// With lFullLane, the sphere starts at the current lane and sweeps m_LaneChangeLength, testing
	/// the whole move before it starts. Otherwise it starts at Hugo's present interpolated point
	/// and reaches only twice m_LaneChangeSize, which is the check made every frame of the move.
	/// The nearest hit is left in m_RaycastHit.
	/// </summary>
	bool LaneChangeCollision(bool lFullLane = false)
	{
        bool _Test = false;
		if(lFullLane)
			_Test = Physics.SphereCast(m_CurrentLanePosition + m_HugoTransform.localPosition + m_CurrentControlSettings.m_LaneChangePosition, m_CurrentControlSettings.m_LaneChangeRadius, m_LaneSwipeDirection, out m_RaycastHit, m_CurrentControlSettings.m_LaneChangeLength, 2048);
		else
			_Test = Physics.SphereCast(m_InterpolatedLanePosition + m_HugoTransform.localPosition + m_CurrentControlSettings.m_LaneChangePosition, m_CurrentControlSettings.m_LaneChangeRadius, m_LaneSwipeDirection, out m_RaycastHit, m_CurrentControlSettings.m_LaneChangeSize * 2.0f, 2048);
        return _Test;
	}

	/// <summary>
	/// Commits the target lane only if the change was not cancelled, then clears all lane-change
	/// state. It does nothing when no change is running.
	/// </summary>
	void CompleteLaneSwitch()
	{

		if(m_LaneChanging)
		{
			if(!m_CancelLaneChange)
			{
				m_CurrentLanePosition = m_NextLanePosition;
			}

			TeleportActive(false);

			DoAction(eAction.LaneChangeComplete);

			ClearLaneChange();
		}
	}

	void ClearLaneChange()
	{
		m_KnockerActive = false;
        m_CurrentLaneChangeDirection = 0;
		
		m_LanePositionOverride = null;
		m_LaneSwitchingProgress = 0.0f;
		m_LaneChanging = false;
		m_HugoLaneSwitchOrientation = Quaternion.identity;
	}

	/// <summary>
	/// Predicts the ground a start boost covers in pTotalStartBoostTime, using the same step
	/// integrator: the climb to the peak, the fall to the base, and whatever time is left at base
	/// speed. pLength is their sum, and the log gives the unscaled distance at which each phase
	/// ends.
	/// </summary>
	public void CalculateStartBoostDistances(float pTotalStartBoostTime, out float pLength)
	{
		float _TimePeak, _TimeBase, _DistancePeak, _DistanceBase;
		CalculateDistanceToTargetVelocity(m_CurrentVelocity, m_BoostStartPeakVelocity,	m_BoostStartAcceleration, TIME_STEP, out _DistancePeak, out _TimePeak);
		CalculateDistanceToTargetVelocity(m_BoostStartPeakVelocity, m_BoostStartBaseVelocity, m_BoostStartDeceleration, TIME_STEP, out _DistanceBase, out _TimeBase);
		
		// The middle phase is the time the two ramps leave over. From a standstill with the
		// defaults, the ramps take 1 s and 3.75 s, so 10 s in total leaves 5.25 s, which covers
		// 157.5 at a base speed of 30.
		float _TimeStartBoostMiddle = pTotalStartBoostTime - _TimeBase - _TimePeak;
		float _DistanceStartboostMiddle = _TimeStartBoostMiddle * m_BoostStartBaseVelocity;

		pLength = _DistancePeak + _DistanceBase + _DistanceStartboostMiddle;

		float atPeak = DistanceUnscaled + _DistancePeak;
		float atBase = atPeak + _DistanceBase;
		float atEnd = atBase + _DistanceStartboostMiddle;

		MoonBug.Log("[StartBoost] StartBoost Total Distance atPeak " + atPeak.ToString("f2") + " atBase: " + atBase.ToString("f2") + " atEnd: " + atEnd.ToString("f2"));
	}
	
    /// <summary>
    /// Predicts where a sky-coin section should begin and how long it is. The start is the current
    /// distance plus the ramp to rocket speed (padded to at least m_BoostIntroTime) plus the buffer
    /// time at rocket speed; the length is the remaining total time at rocket speed.
    /// </summary>
    public void CalculateSkyCoinDistances(float pSkyCoinTotalTime, float pBufferStartTime, out float pDistanceStart, out float pLength)
    {
        float _Speed = m_RocketBoostSpeed;
        float _TimeToCheck, _DistanceToCheck;
        // Picks the rate by whether the current speed is below or above the rocket speed.
        float _Acceleration = (m_CurrentVelocity < _Speed) ? m_AccelerationBoost : m_DecelerationBoost;
        CalculateDistanceToTargetVelocity(m_CurrentVelocity, _Speed, _Acceleration, TIME_STEP, out _DistanceToCheck, out _TimeToCheck);

        // If the intro lasts longer than the ramp, the leftover intro time is counted at full
        // rocket speed. With an intro of 1 s, a ramp of 0.6 s and a speed of 30, this adds 0.4 ×
        // 30 = 12.
        if (m_BoostIntroTime > _TimeToCheck)
        {
            float _TimeNot = m_BoostIntroTime - _TimeToCheck;
            _TimeToCheck = m_BoostIntroTime;
            _DistanceToCheck = _DistanceToCheck + (_TimeNot * _Speed); 
        }

        pDistanceStart = DistanceUnscaled + _DistanceToCheck + (pBufferStartTime * _Speed);

        float _TimeToProcess = pSkyCoinTotalTime - (_TimeToCheck + pBufferStartTime);
        pLength = _TimeToProcess * _Speed;
    }

	const float TIME_STEP = 1.0f/30.0f;
	/// <summary>
	/// Steps the speed toward the target in fixed timesteps, adding each step's distance at the
	/// speed after that step, and ends with a partial step that lands exactly on the target. The
	/// acceleration is a magnitude, and the direction comes from comparing the two speeds. Equal
	/// speeds give zero distance and zero time.
	/// </summary>
	public static void CalculateDistanceToTargetVelocity(float pStartVelocity, float pTargetVelocity, float pAcceleration, float pTimestep, out float pDistanceTaken, out float pTimeTaken)
	{
		if (pAcceleration < 0)
			throw new System.Exception("Expected acceleration to always be positive, even if TargetVelocity is less than start velocity.");

		#region Distance Accumations
		float _Velocity = pStartVelocity;
		float _TotalDistance = 0;
		pTimeTaken = 0;

		float _Delta;
		if (pTargetVelocity > pStartVelocity)
		{
			while (_Velocity < pTargetVelocity)
			{
				_Delta = pTimestep * pAcceleration;
				if (_Velocity + _Delta < pTargetVelocity)
				{
					_Velocity += _Delta;
					_TotalDistance += (pTimestep * _Velocity);
					pTimeTaken += pTimestep;
				}
				else
				{
					// Fraction of a whole step still needed. From 10 toward 12 with a step change
					// of 2 the fraction is 1, adding 1/30 s and 12/30 = 0.4 units at the default
					// timestep.
					float remainingTime = (pTargetVelocity - _Velocity) / _Delta;
					_Velocity = pTargetVelocity;
					_TotalDistance += (remainingTime * pTimestep * _Velocity);
					pTimeTaken += remainingTime * pTimestep;
				}
			}
		}
		else
		{
			while (_Velocity > pTargetVelocity)
			{
				_Delta = pTimestep * pAcceleration;
				if (_Velocity - _Delta > pTargetVelocity)
				{
					_Velocity -= _Delta;
					_TotalDistance += (pTimestep * _Velocity);
					pTimeTaken += pTimestep;
				}
				else
				{
					float remainingTime = (_Velocity - pTargetVelocity) / _Delta;
					_Velocity = pTargetVelocity;
					_TotalDistance += (remainingTime * pTimestep * _Velocity);
					pTimeTaken += remainingTime * pTimestep;
				}
			}
		}
		pDistanceTaken = _TotalDistance;
		#endregion
	}

	/// <summary>
	/// Builds a list of local (0, height, forward) points for a jump at a fixed forward speed and
	/// returns the highest height in lMaxY. A normal jump is simulated step by step (jump speed,
	/// drag and gravity) until the height drops below zero; boost and sky-coin jumps sample their
	/// arc curves evenly over their durations.
	/// </summary>
	public List<Vector3> CalculateApproxLocalJumpPositions(float lTimeStep, float lForwardsVelocity, JumpPathData.eJumpType lJumpType, bool lCalcExactFloorIntersect, out float lMaxY)
	{
		List<Vector3> _JumpData = new List<Vector3>(60);
		float _JumpHeight = 0;
		float _VelocityJump = m_JumpForce;
		lMaxY = 0;

		float _DistanceTotal = 0.0f;
		float m_GravityMiliseconds = Gravity * m_Mass;

		if (lJumpType == JumpPathData.eJumpType.NormalJump)
		{
			// Each point is stored before its step, so the first sample below zero is never added.
			// Its height and distance stay in _JumpHeight and _DistanceTotal for the floor
			// interpolation at the end.
			while (_JumpHeight >= 0)
			{
				_JumpData.Add(new Vector3(0, _JumpHeight, _DistanceTotal));

				_JumpHeight += _VelocityJump * lTimeStep;

				_VelocityJump -= m_GravityMiliseconds * m_Drag * lTimeStep;
				_JumpHeight -= m_GravityMiliseconds * lTimeStep;

				_DistanceTotal += lTimeStep * lForwardsVelocity;

				if (lMaxY < _JumpHeight)
					lMaxY = _JumpHeight;
			}
		}
		else if (lJumpType == JumpPathData.eJumpType.BoostJump)
		{
			// Uses the coin jump pickup's upgraded duration, so the path lasts as long as the
			// pickup does.
			PickupManager lPickupManager = SingletonMonoBehaviour<PickupManager>.Instance;
			Pickup lPickup = lPickupManager.FindPickupFromTag("Pickup_CoinJump");
			float lDuration = lPickupManager.GetUpgradedDuration(lPickup);

			// Samples run from 0 to lSamples inclusive. Three seconds at a step of 1/30 gives 90
			// intervals and 91 points, the last one at the arc's end.
			float lSamples = Mathf.CeilToInt(lDuration / lTimeStep);
			for (float i = 0; i <= lSamples; ++i)
			{
				float lSamplePercentage = i / lSamples;
				_JumpHeight = m_CoinJumpArc.Evaluate(lSamplePercentage) * m_CoinJumpHeight;
				_DistanceTotal = lSamplePercentage * lDuration * lForwardsVelocity;
				_JumpData.Add(new Vector3(0, _JumpHeight, _DistanceTotal));
				if (lMaxY < _JumpHeight)
					lMaxY = _JumpHeight;
			}
		}
		else
		{
			// The sky-coin arc is keyed over its own time span, so each fraction is scaled by the
			// last key's time before the curve is read.
			float _TimeTotal = m_SkyCoinsJumpArc[m_SkyCoinsJumpArc.length - 1].time;
			float _PercentageOfTotalTime;
			int _Samples = Mathf.CeilToInt(m_SkyCoinsJumpDuration / lTimeStep);
			for (float i = 0; i <= _Samples; ++i)
			{
				_PercentageOfTotalTime = i / (float)_Samples;

				_JumpHeight = m_SkyCoinsJumpArc.Evaluate(_TimeTotal * _PercentageOfTotalTime) * m_SkyCoinsJumpHeight;
				_DistanceTotal = _PercentageOfTotalTime * m_SkyCoinsJumpDuration * lForwardsVelocity;

				_JumpData.Add(new Vector3(0, _JumpHeight, _DistanceTotal));
				if (lMaxY < _JumpHeight)
					lMaxY = _JumpHeight;
			}
		}

		// If we're calculating exaft floor intersection distnace, it'll be required to process all of the jump
		// before, modify the last element in the path, view and interpolate when the hugo height is below zero.
		if (lCalcExactFloorIntersect && lJumpType == JumpPathData.eJumpType.NormalJump)
		{
			// Linear interpolation to height zero. A previous height of 0.5 at z 10 and a next
			// height of -0.5 at z 12 give a fraction of 0.5 and a landing point at z 11.
			float previousHeightSample = _JumpData[_JumpData.Count - 1].y;
			float currentHeightSample = _JumpHeight;

			float newAddedZPositionDeltaByInterpolation = -previousHeightSample / (currentHeightSample - previousHeightSample);

			float previousDistSample = _JumpData[_JumpData.Count - 1].z;
			float currentDistSample = _DistanceTotal;
			_DistanceTotal = previousDistSample + (newAddedZPositionDeltaByInterpolation * (currentDistSample - previousDistSample));

			_JumpData.Add(new Vector3(0, 0, _DistanceTotal));
		}

		return _JumpData;
	}


	/// <summary>
	/// Works out Hugo's height for this frame according to the state, lands him on the floor found
	/// by a downward capsule cast, updates the camera height, and ends by writing everything out
	/// through UpdatePositions. The physics states start from the transform's current local
	/// position, so values written last frame carry over.
	/// </summary>
	private void UpdateMotion()
	{
        switch (m_State)
        {
            case eState.Stopped:
                break;
            case eState.Running:
			case eState.Boss:
			case eState.Damaged:
                if(m_DuckingState)
                    UpdateDucking();

                m_HugoPos = m_HugoTransform.localPosition;
				m_HugoRot = Quaternion.identity;

                // Any boost first lifts Hugo along m_SkyCoins_Curve from his height at boost start
                // to m_SkyCoins_Height over the intro time; from 0 to 16 with the curve at 0.5,
                // that gives 8. After the intro, only a sky-coin hop moves him, on its arc above
                // that height.
                if (m_BoostState != eBoostState.None)
                {
                    if (m_Boost_JumpTimer < m_BoostIntroTime)
                    {
                        m_Boost_JumpTimer += Time.deltaTime;

                        if (m_Boost_JumpTimer >= m_BoostIntroTime)
                            m_Boost_JumpTimer = m_BoostIntroTime;

                        m_HugoPos.y = m_Boost_StartHeight + m_SkyCoins_Curve.Evaluate(m_Boost_JumpTimer / m_BoostIntroTime) * (m_SkyCoins_Height - m_Boost_StartHeight);
                    }
                    else if (m_SkyCoinJumpState)
                    {
                        m_HugoPos.y = m_SkyCoins_Height + (m_SkyCoinsJumpArc.Evaluate(m_SkyCoinJumpTimer * SkyCoinJumpTimeScale) * m_SkyCoinsJumpHeight);

                        m_SkyCoinJumpTimer += Time.deltaTime;
                        if (m_SkyCoinJumpTimer >= m_SkyCoinsJumpDuration)
                            m_SkyCoinJumpState = false;
                    }
                }
                else
                {
                    // The coin jump height follows its arc over the pickup's elapsed fraction. The
                    // lerp factor reaches 1 after a tenth of the duration, so Hugo eases onto the
                    // arc at first and then rides it exactly.
                    if(m_CoinJumpState)
                    {
						PickupManager.PickupHandler _PickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
						
                        float _YPosTarget = m_CoinJumpStartY + (m_CoinJumpArc.Evaluate((_PickupHandler.Duration - _PickupHandler.TimeLeft) / _PickupHandler.Duration) * m_CoinJumpHeight);

						m_HugoPos.y = Mathf.Lerp(m_HugoPos.y, _YPosTarget, Mathf.Min(1, ((_PickupHandler.Duration - _PickupHandler.TimeLeft) / (_PickupHandler.Duration * 0.1f))));	//0.1f = Time in seconds for the player to rise to the desired point. Start.Y + Time(0.1 of total.duration)
                    }
                    else
                    {
                        // Normal physics: each second the height rises by the jump speed and falls
                        // by m_GravityScale, while the jump speed loses m_GravityScale × m_Drag.
                        // The jump speed is floored at zero, so gravity alone then brings Hugo
                        // down.
                        m_HugoPos.y += m_JumpVelocity * Time.deltaTime;
                        // A slam subtracts twice gravity on top of that. Since SetSlamming set the
                        // jump speed to m_GravityScale, the net fall is m_GravityScale per second.
                        // A slam also cancels any double-jump hover.
                        if (m_SlammingState)
                        {
                            m_HugoPos.y -= m_GravityScale * 2.0f * Time.deltaTime;
                            m_DoubleJumpTimer = 0;
                        }
                        else
                        {
                            if (SingletonMonoBehaviour<PickupManager>.Instance.DoubleJump)
                            {
								// Double-jump hover: once the jump speed has fallen to gravity, it
								// is held there while the hang timer lasts. This cancels gravity
								// and keeps Hugo level.
								if(m_JumpVelocity <= m_GravityScale && m_DoubleJumpTimer > 0)
								{
								// Hovering in air.
									m_DoubleJumpTimer -= Time.deltaTime;
									m_JumpVelocity = m_GravityScale;
								}
								else
								{
									m_JumpVelocity -= m_GravityScale * m_Drag * Time.deltaTime;                       // Drag while double jumping
								}
                            }
                            else
                            {
								m_JumpVelocity -= m_GravityScale * m_Drag * Time.deltaTime;                           // Drag while single jumping
                            }
                            m_HugoPos.y -= m_GravityScale * Time.deltaTime;
                        }

                        if(m_JumpVelocity < 0)
                            m_JumpVelocity = 0;
                    }
                }
				
				// If the lane point is more than a unit from where the root was placed last frame,
				// the height difference between them is moved into Hugo's local height, so his
				// world height stays where it was. With the root at y 5 and the lane at y 3, this
				// adds 2.
				if(Vector3.Distance(m_HugoTransformRoot.position, m_InterpolatedLanePosition) > 1.0f)
				{
					if(m_HugoTransformRoot.position.y > m_InterpolatedLanePosition.y)
					{
						m_HugoPos.y += m_HugoTransformRoot.position.y - m_InterpolatedLanePosition.y;
					}
					else
					{
						m_HugoPos.y -= m_InterpolatedLanePosition.y - m_HugoTransformRoot.position.y;
					}
				}

                // Tiny heights snap to zero, so the floor test below treats Hugo as being at lane
                // level.
                if (m_HugoPos.y <= 0.001f)
                    m_HugoPos.y = 0f;

                // The ray length is CurrentVelocityDelta (at least 1.1) plus the capsule diameter
                // plus the vertical movement since the last physics step, so fast motion cannot
                // skip past the floor.
                m_tDistance = Vector3.Distance(Vector3.Scale(m_OldCollisionTransform, Vector3.up), Vector3.Scale(m_HugoCollisionTransform.position, Vector3.up));
                m_tRayLength = CurrentVelocityDelta;

                if (m_tRayLength < 1.1f)
                    m_tRayLength = 1.1f;

                m_tRayLength += (m_CurrentControlSettings.m_WalkableSphereRadius * 2) + m_tDistance;

                // The capsule lies along the lane, centred on Hugo's lane point and
                // m_WalkableLenght long. It starts above his height by the ray length and then
                // sweeps down.
                m_RaycastOffset1 = m_InterpolatedLanePosition;
                m_RaycastOffset1.z -= m_CurrentControlSettings.m_WalkableLenght / 2.0f;
                
                m_RaycastOffset1.y += m_HugoPos.y + m_tRayLength;

                m_RaycastOffset2 = m_RaycastOffset1;
                m_RaycastOffset2.z += m_CurrentControlSettings.m_WalkableLenght;

				m_RaycastHitList = Physics.CapsuleCastAll(m_RaycastOffset1, m_RaycastOffset2, m_CurrentControlSettings.m_WalkableSphereRadius, Vector3.down, m_tRayLength, 3072);
				m_tFloorHit = false;

				// Floor handling runs when something was hit or Hugo is at lane level; otherwise
				// he is airborne.
				if (m_RaycastHitList.Length > 0 || m_HugoPos.y <= 0.001f)
				{
					Collider l_Collider = null;
					m_FloorOffset = 100.0f;
					// Keeps the nearest hit with a positive distance, ignoring closed-lane and
					// fall obstacles so that they cannot act as floor.
					for(int i = 0; i < m_RaycastHitList.Length; ++i)
					{
						if(m_RaycastHitList[i].distance > 0 && m_RaycastHitList[i].distance < m_FloorOffset)
						{
							if(m_RaycastHitList[i].collider.CompareTag("ObstacleLaneClosed") == false &&
								m_RaycastHitList[i].collider.CompareTag("ObstacleFall") == false)
							{
							m_RaycastHit = m_RaycastHitList[i];
							m_FloorOffset = m_RaycastHit.distance;
							m_tFloorHit = true;
							}
						}
					}
					
					if(m_tFloorHit)
					{
						// The floor offset becomes the hit point's height relative to the lane
						// point.
						m_FloorOffset = m_RaycastHit.point.y - m_InterpolatedLanePosition.y;
						l_Collider = m_RaycastHit.collider;
						
						// In the trolley, Hugo pitches to the floor collider's local x angle. A
						// new angle starts a blend from the old one, with both angles wrapped into
						// the range -180 to 180.
						if ((AnimationPrefix == eAnimationPrefix.Trolley) && (l_Collider != null))
						{
							float l_Rotation = l_Collider.transform.localRotation.eulerAngles.x;
							if (Mathf.Approximately(l_Rotation, 0.0f))
								l_Rotation = 0.0f;

							if (!Mathf.Approximately(l_Rotation, m_HugoRotDestinationNew))
							{
								m_HugoRotDestinationOld = WrapAngle(m_HugoRotDestinationNew);
								m_HugoRotDestinationNew = WrapAngle(l_Rotation);
								m_HugoRotDestinationTime = 1;
							}
						}					
						
						// Floor colliders on any layer other than 10 are added to the contact
						// list, each only once.
						if(l_Collider.gameObject.layer!=10 && !m_LastCollider.Contains(l_Collider))
							m_LastCollider.Add(l_Collider);
					}
					else
					{
						// At lane level with no usable hit, the floor is the lane itself and the
						// pitch blends back to level.
						m_FloorOffset = 0;
						if (!Mathf.Approximately(0.0f, m_HugoRotDestinationNew))
						{
							m_HugoRotDestinationOld = WrapAngle(m_HugoRotDestinationNew);
							m_HugoRotDestinationNew = 0.0f;
							m_HugoRotDestinationTime = 1;
						}
					}

	                // When Hugo is below the floor, he snaps up onto it. A jump still rising
	                // faster than gravity keeps its speed when he is grounded on a hit floor,
	                // because this frame's drag is added back; any slower jump speed is set to the
	                // resting value.
	                if (m_FloorOffset > m_HugoPos.y)
	                {
						if(m_JumpVelocity > m_GravityScale)
						{
							if(m_tFloorHit && m_OnGround && l_Collider != null)
								m_JumpVelocity += m_GravityScale * m_Drag * Time.deltaTime;
						}
						else
						{
							m_JumpVelocity = m_GravityScale;
						}

	                    m_HugoPos.y = m_FloorOffset;
	                }

	                // Landing happens on the first grounded frame whose jump speed is at or below
	                // gravity. A slam turns into a duck with an effect, a camera shake and mission
	                // credit; otherwise a landing ends any jump animation.
	                if (m_JumpVelocity <= m_GravityScale && !m_OnGround)
	                {
	                    if (m_SlammingState)
	                    {
	                        DuckingState(true);
	                        m_SlamEffect.Play();
	                        m_SlammingState = false;
	                        SingletonMonoBehaviour<CameraController>.Instance.DoCamersShake(0.5f, 0.25f);
	                        DoAction(eAction.Slam);
							SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_slam, 1);
						}
	                    else
	                    {
	                        if(IsAnimationOfTypePlaying("JumpDescending") || IsAnimationOfTypePlaying("JumpDescending_Out") || IsAnimationOfTypePlaying("JumpAscending"))
	                            PlayAnimation("Cycle");
	                        
	                        DoAction(eAction.Land);
	                    }

	                    if (m_JumpVelocity <= m_GravityScale)
	                        m_JumpVelocity = m_GravityScale;

	                    m_OnGround = true;
	                }
				}
				else
				{
					// While airborne, the pitch returns to level.
					if (!Mathf.Approximately(0.0f, m_HugoRotDestinationNew))
					{
						m_HugoRotDestinationOld = WrapAngle(m_HugoRotDestinationNew);
						m_HugoRotDestinationNew = 0.0f;
						m_HugoRotDestinationTime = 1;
					}

					// A fall starts when the height has dropped since last frame, unless a hit
					// animation or a slam is playing. The jump speed is set to rest if Hugo had
					// been grounded, and the descending animation plays once unless he is
					// boosting.
					if (!m_HugoAnimationManager.CurrentAnimation.EndsWith("Hit") && !m_SlammingState && m_YPos > m_HugoPos.y)
					{
						if (m_OnGround)
							m_JumpVelocity = m_GravityScale;

						if (!m_Decending && !m_HugoAnimationManager.IsPlayingTypeOf(AnimationName("JumpDescending")) && m_BoostState == eBoostState.None)
							PlayAnimation("JumpDescending");

						m_Decending = true;
					}

					// Leaving the ground while descending opens the late-jump grace window.
					if (m_OnGround && m_Decending)
						m_JumpGraceTimer = m_JumpGraceTime;

					m_AirTime += CurrentVelocityDelta;
					m_OnGround = false;
				}

				// The tunnel view caps Hugo's height below the roof.
				if (m_TunnelView && m_HugoPos.y > m_TunnleHeight + m_FloorOffset)
					m_HugoPos.y = m_TunnleHeight + m_FloorOffset;

				// Blends the pitch over a quarter of a second, since the blend time falls by four
				// times the frame time.
				if (m_HugoRotDestinationTime > 0)
				{
					m_HugoRotDestinationTime -= Time.deltaTime * 4f;
					m_HugoRot = Quaternion.Euler(Mathf.Lerp(m_HugoRotDestinationOld, m_HugoRotDestinationNew, 1.0f - m_HugoRotDestinationTime), 0, 0);
				}
            break;
            case eState.Respawn:
				switch(m_RespawnFlyingState)
				{
					// During take-off the curve is read on the fraction of take-off time left,
					// from 1 down to 0, choosing between m_SkyCoins_Height at 0 and the starting
					// height at 1. Flying then starts with its full time and a ground-level start
					// height.
					case eFlyingState.TakeOff:
						m_NextRespawnTime -= Time.deltaTime;
						m_HugoPos.y = Mathf.Lerp(m_SkyCoins_Height, m_NextRespawnStartPosition.y, m_RwspawnTakeOffCurve.Evaluate(1 / m_RespawnTakeOffTime * m_NextRespawnTime));
						if(m_NextRespawnTime < 0)
						{
							m_RespawnFlyingState = eFlyingState.Flying;
							m_NextRespawnTime = m_RespawnTransistionTime;
							m_NextRespawnStartPosition.y = 0;
						}
						
						// The camera height closes half its gap to Hugo each frame: from 0 toward
						// 10 it goes to 5, then 7.5.
						if (m_CameraHeight < m_HugoPos.y)
						{
							m_CameraHeight += (m_HugoPos.y - m_CameraHeight) / 2f;

							if (m_CameraHeight >= m_HugoPos.y)
								m_CameraHeight = m_HugoPos.y;
						}
						else if (m_CameraHeight > m_HugoPos.y)
						{
							m_CameraHeight -= (m_CameraHeight - m_HugoPos.y) / 2f;

							if (m_CameraHeight <= m_HugoPos.y)
								m_CameraHeight = m_HugoPos.y;
						}
						break;
					// Flying and landing move Hugo from the start point to the end point as the
					// time-left fraction falls from 1 to 0, adding the forward movement to the
					// distance and the score. The height is the respawn height curve times the
					// flight height.
					case eFlyingState.Flying:
					case eFlyingState.Landing:
						m_NextRespawnTime -= Time.deltaTime;
						if(m_NextRespawnTime < 0)
						{
							m_NextRespawnTime = 0;
							m_RespawnFlyingState = eFlyingState.None;
							// At zero time left the state returns to Running, and EndState sets
							// Hugo down at the end point.
							SetState(eState.Running);
						}

						float _InterpolationValue = 1.0f / m_RespawnTransistionTime * m_NextRespawnTime;

						Vector3 _InterpolatedValue = Vector3.Lerp(m_NextRespawnEndPosition, m_NextRespawnStartPosition, m_RwspawnDistanceCurve.Evaluate(_InterpolationValue));
						m_Distance += _InterpolatedValue.z - m_InterpolatedLanePosition.z;
						m_MetricDistance.Increment(_InterpolatedValue.z - m_InterpolatedLanePosition.z);
						UpdateDistanceScore();

						m_InterpolatedLanePosition = _InterpolatedValue;
						m_HugoPos.y = (m_RwspawnHeightCurve.Evaluate(_InterpolationValue)) * m_SkyCoins_Height;

						// Half a second before the end, the trollcopter folds and the landing
						// phase begins.
						if(m_RespawnFlyingState == eFlyingState.Flying && m_NextRespawnTime <= 0.5f)
						{
							TrollCopterState(false, false);
							m_RespawnFlyingState = eFlyingState.Landing;
						}
						break;
				}

				// The lean eases back to upright during the flight.
				LeanControl (0.0f);
			UpdatePositions();
                break;
            // Scripted animation: once the time is up, the callback runs once and Hugo stays where
            // he is. Before that he moves forward at a speed that falls linearly from the target
            // velocity to zero over the deceleration time, while his height follows the curve over
            // the normalised time.
            case eState.Animation:

                m_AnimationTime += Time.deltaTime;

                if (m_AnimationTime >= m_CurrentAnimationTime)
                {
                    m_AnimationTime = m_CurrentAnimationTime;
                    if (m_CurrentAnimatinoCallback != null)
                    {
                        m_CurrentAnimatinoCallback();
                        m_CurrentAnimatinoCallback = null;
                    }
                }
                else
                {
                    m_HugoRot = Quaternion.identity;
                    m_HugoPos = Vector3.zero;

                    m_AnimationPosOffset += Time.deltaTime * Mathf.Lerp(m_TargetVelocity, 0, Mathf.Clamp01(1.0f / m_CurrentAnimationDecelTime * m_AnimationTime));
                    m_HugoPos.z = m_AnimationPosOffset;
                    m_HugoPos.y = m_CurrentAnimationCurve.Evaluate(1.0f / m_CurrentAnimationTime * m_AnimationTime);
                }

                break;
        }

		// On foot, the shadow shows only while Hugo is on the ground.
		if (m_AnimationPrefix == eAnimationPrefix.OnFoot && !m_Teleporting)
			m_BobShadow.SetActive(m_OnGround);
        

        // During the boost intro, the camera height blends from its starting value toward Hugo,
        // then stays at flight height. On the ground it eases toward Hugo at ten times the frame
        // time. In the air it follows him down at once, but follows him up only when he rises more
        // than m_CameraPushHeight above it.
        if (!m_CameraDrag)
        {
            if (m_BoostState != eBoostState.None)
            {
                if (m_Boost_JumpTimer < m_BoostIntroTime)
                {
                    m_CameraHeight = Mathf.Lerp(m_Boost_StartCameraHeight, m_HugoPos.y, m_SkyCoins_CameraCurve.Evaluate(m_Boost_JumpTimer));
                }
                else
                {
                    m_CameraHeight = m_SkyCoins_Height;
                }
            }
            else if (m_OnGround)
            {
                m_CameraHeight = Mathf.Lerp(m_CameraHeight, m_HugoPos.y, Time.deltaTime * 10f);
            }
            else if (m_HugoPos.y < m_CameraHeight)
            {
                // If jumping high, dont move with low jump. Will never descend until at least the height again.
                m_CameraHeight = m_HugoPos.y;
            }
            else if (m_HugoPos.y > m_CameraHeight + m_CameraPushHeight)
            {
                m_CameraHeight = m_HugoPos.y - m_CameraPushHeight;
                // A coin jump that pushes the camera up starts the drag, which holds the camera at
                // the jump's start height.
                if(m_CoinJumpState)
                {
                    m_CameraDrag = true;
                }
            }
            
        }
        else
        {
            // The drag releases once the coin jump pickup has no time left, and the camera jumps
            // to Hugo's height.
            PickupManager.PickupHandler _PickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
            m_CameraHeight = m_CoinJumpStartY;
            if (_PickupHandler.TimeLeft <= 0)
            {
                m_CameraHeight = m_HugoPos.y;
                m_CameraDrag = false;
            }
        }

		UpdatePositions();
	}

	/// <summary>
	/// Returns lCurrentTilt eased toward a desired tilt by Time.deltaTime × m_TiltSpeed. The
	/// desired tilt is the input beyond the threshold, rescaled to 0 to 1, times the curve and
	/// m_TiltFactor, clamped to ±m_TiltMax, then passed through the curve again; with the curve at
	/// 1, an input of 0.5 first gives 0.35 / 0.85 × 2.5 ≈ 1.03. Results below the threshold become
	/// zero.
	/// </summary>
	public float Tilt(float lCurrentTilt, float tiltFactor)
	{
		if ((m_DesiredTilt == 0.0f && Mathf.Abs(tiltFactor) > m_TiltHysteresis) || (m_DesiredTilt != 0.0f && Mathf.Abs(tiltFactor) > m_TiltThreshold))
		{
			m_DesiredTilt = Mathf.Clamp(m_TiltCurve.Evaluate(tiltFactor) * (Mathf.Abs(tiltFactor) - m_TiltThreshold) * (1.0f / (1.0f - m_TiltThreshold)) * m_TiltFactor, -m_TiltMax, m_TiltMax);
			if (m_DesiredTilt != 0.0f)
				m_DesiredTilt = m_TiltCurve.Evaluate(m_DesiredTilt) * Mathf.Max(m_TiltThreshold, Mathf.Abs(m_DesiredTilt));

			if (Mathf.Abs(m_DesiredTilt) < m_TiltThreshold)
				m_DesiredTilt = 0.0f;
		}
		else
		{
			m_DesiredTilt = 0.0f;
		}
		return lCurrentTilt + (m_DesiredTilt - lCurrentTilt) * Time.deltaTime * m_TiltSpeed;
	}

	/// <summary>
	/// Writes the cached lane point, local height and rotations to the transforms. The floor
	/// follows the floor offset only while Hugo is grounded, and m_YPos saves the height for next
	/// frame's fall test.
	/// </summary>
	void UpdatePositions()
	{
		m_FloorPosition = m_InterpolatedLanePosition;
		if (m_OnGround)
			m_FloorPosition.y += m_FloorOffset;

		m_HugoTransform.localPosition = m_HugoPos;
		m_HugoTransform.localRotation = m_HugoRot;
		m_HugoAnimationTransform.localRotation = m_HugoLaneSwitchOrientation;

		m_HugoCollisionTransform.localPosition = m_HugoTransform.position;
		m_HugoCollisionTransform.localRotation = m_InterpolatedLaneOrientation;

		m_TeleportPosition.z = m_InterpolatedLanePosition.z;
		m_HugoTransformTeleport.localPosition = m_TeleportPosition;

		m_HugoTransformRoot.position = m_InterpolatedLanePosition;
		m_HugoTransformRoot.rotation = m_InterpolatedLaneOrientation;

		m_YPos = m_HugoPos.y;
		m_TiltPivot.localRotation = Quaternion.Euler(m_LeanAngle);

		m_FloorTransform.position = m_FloorPosition;
		m_FloorTransform.rotation = m_InterpolatedLaneOrientation;
	}

	/// <summary>
	/// Eases the lean toward the input and sets the roll angle from it. When the lean points to the
	/// opposite side from the pivot, the pivot's x is mirrored so the character rolls about the
	/// side it leans toward.
	/// </summary>
	void LeanControl(float lTilt)
	{
		m_PivotOffset = m_TiltPivot.localPosition;
		m_LeanProgress = Tilt(m_LeanProgress, lTilt);

		if ((m_LeanProgress > 0.0f && m_PivotOffset.x < 0.0f) || (m_LeanProgress < 0.0f && m_PivotOffset.x > 0.0f))
		{
			m_TiltOffset.localPosition = m_PivotOffset;
			m_PivotOffset.x *= -1.0f;
			m_TiltPivot.localPosition = m_PivotOffset;
		}

		m_LeanAngle.z = -m_CurrentControlSettings.m_LeanAngleMax * m_LeanProgress;
	}

	/// <summary>
	/// Keeps angles in the range -180 to 180: 350 becomes -10, so a blend from 10 to 350 goes the
	/// short way through zero.
	/// </summary>
	float WrapAngle(float angleIn)
	{
		while (angleIn < -180.0f)
			angleIn += 360.0f;
		while (angleIn > 180.0f)
			angleIn -= 360.0f;
		return angleIn;
	}

	/// <summary>
	/// Progress is the real seconds since lStartTime times lScale, so a scale of 2 reaches lMax
	/// after half a second. Either order of lMin and lMax gives the same line, and lMax is returned
	/// from then on.
	/// </summary>
	float TimeLerp(float lMin, float lMax, float lStartTime, float lScale)
	{
		float _Progress = (Time.realtimeSinceStartup - lStartTime) * lScale;
		if (_Progress < 1.0f)
		{
			if (lMin > lMax)
				return Mathf.Lerp(lMax, lMin, 1.0f - _Progress);
			return Mathf.Lerp(lMin, lMax, _Progress);
		}
		return lMax;
	}

	void UpdateDriving()
	{
		switch (m_State)
		{
			case eState.Running:
			case eState.Boss:
				if (m_DebugVelocityOverride >= 0)
				{
					Accelerate(m_DebugVelocityOverride, 1000.0f, 1000.0f);
				}
				else if (m_BoostState == eBoostState.StartBoost)
				{
					// A start boost climbs to its target. On reaching a target above the base
					// speed, it logs the peak and retargets to the base speed, then slows down to
					// the base and holds it.
					if (m_CurrentVelocity <= m_StartBoost_TargetVelocity)
					{
						m_CurrentVelocity += m_StartBoost_CurrentAcceleration * Time.deltaTime;
						if (m_CurrentVelocity > m_StartBoost_TargetVelocity)
						{
							m_CurrentVelocity = m_StartBoost_TargetVelocity;
							if (m_StartBoost_TargetVelocity > m_BoostStartBaseVelocity)
							{
								MoonBug.Log(string.Format("[StartBoost] PeakVelocity reached at: {0} (Unscaled)", DistanceUnscaled));
								m_StartBoost_TargetVelocity = m_BoostStartBaseVelocity;
							}
						}
					}
					else if (m_CurrentVelocity > m_StartBoost_TargetVelocity)
					{
						m_CurrentVelocity -= m_StartBoost_CurrentDecceleration * Time.deltaTime;
						if (m_CurrentVelocity < m_StartBoost_TargetVelocity)
						{
							MoonBug.Log(string.Format("[StartBoost]  BaseVelocity reached at: {0} (Unscaled)", DistanceUnscaled));
							m_CurrentVelocity = m_StartBoost_TargetVelocity;
						}
					}
				}
				else if (m_BoostState == eBoostState.RocketBoost)
				{
					Accelerate(m_RocketBoostSpeed, m_AccelerationBoost, m_DecelerationBoost);
				}
				else
				{
					Accelerate(m_TargetVelocity, m_Acceleration, m_Deceleration);
				}
				// Only the two playable states move forward, by CurrentVelocityDelta. Damaged
				// advances by zero so that a lane change in progress still interpolates; respawn
				// moves Hugo in UpdateMotion; Stopped and Animation zero the speed.
				Advance(CurrentVelocityDelta);
				break;
			case eState.Respawn:
				break;
			case eState.Stopped:
			case eState.Animation:
				m_CurrentVelocity = 0;
				break;
			case eState.Damaged:
				Advance(0);
				break;
		}
	}
	
	/// <summary>
	/// Starts the cycle animation 0.05 s before the duck ends so it can blend in, and clears the
	/// duck state when the timer runs out.
	/// </summary>
	void UpdateDucking()
	{
		m_DuckingTimer -= Time.deltaTime;
		if (m_DuckingTimer <= 0.05f && !m_DuckingEnd)
		{
			m_DuckingEnd = true;
			PlayAnimation("Cycle");
		}
		else if(m_DuckingTimer <= 0.0f)
			DuckingState(false);
	}

	#endregion

	#region POSITIONING

    public Transform StandCollisionPoint
    {
        get { return m_CC_StandTransform; }
    }

	float m_RespawnTransistionTime = 2;

	void Advance(float lDistanceDelta)
	{
		// Distance counts only after the tutorial and only in Running, so boss play and the
		// tutorial add none. The score is still updated after the tutorial.
		if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete && m_State == eState.Running)
		{
			m_DistanceUnscaled += lDistanceDelta;
			m_Distance += lDistanceDelta * DistanceScale;
			m_MetricDistance.Increment(lDistanceDelta * DistanceScale);
		}
		if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
		{
			UpdateDistanceScore();
		}

		// The target lane follows the forward motion, so the lerp between lanes does not pull Hugo
		// back in z.
		m_CurrentLanePosition.z += lDistanceDelta;
		m_NextLanePosition.z = m_CurrentLanePosition.z;

		if (m_LaneChanging)
		{
			// The Y is now controlled by the TrackPoint
			float lProgress = LaneSwitchingProgressCurve;
			if (m_LanePositionOverride.HasValue)
			{
				m_InterpolatedLanePosition = Vector3.Lerp(m_LanePositionOverride.Value, m_NextLanePosition, lProgress );
			}
			else
			{
				m_InterpolatedLanePosition = Vector3.Lerp(m_CurrentLanePosition, m_NextLanePosition, lProgress);
			}
			// Ground and air changes have separate yaw and roll maxima. The curves scale them by
			// progress, and the direction's sign turns Hugo toward the move.
			if (m_GroundSwipe && m_JumpVelocity <=0)
			{
				m_HugoLaneSwitchOrientation = Quaternion.Euler(0, m_CurrentControlSettings.m_LaneChangeYRotationCurve.Evaluate( lProgress ) * m_CurrentControlSettings.m_LaneChangeYRotationGroundMax * m_CurrentLaneChangeDirection, m_CurrentControlSettings.m_LaneChangeZRotationCurve.Evaluate( lProgress ) * m_CurrentControlSettings.m_LaneChangeZRotationGroundMax * m_CurrentLaneChangeDirection);
			}
			else
			{
				m_HugoLaneSwitchOrientation = Quaternion.Euler(0, m_CurrentControlSettings.m_LaneChangeYRotationCurve.Evaluate( lProgress ) * m_CurrentControlSettings.m_LaneChangeYRotationAirMax * m_CurrentLaneChangeDirection, m_CurrentControlSettings.m_LaneChangeZRotationCurve.Evaluate( lProgress ) * m_CurrentControlSettings.m_LaneChangeZRotationAirMax * m_CurrentLaneChangeDirection);
			}

			// Each frame of a move checks a short sweep ahead. A hit closer than m_LaneChangeSize
			// clamps Hugo beside the obstacle.
			if (LaneChangeCollision())
			{
				string l_GlanceAnim = string.Empty;
				m_tLaneSwipeBounce = false;

				if(!m_CancelLaneChange)
				{
					if(m_IsChangingLanesLeft)
					{
						if(m_RaycastHit.distance < m_CurrentControlSettings.m_LaneChangeSize)
						{
							// If the gap between where Hugo would stand and the hit point is over
							// 0.2, a glance plays; otherwise a bounce plays.
							if(m_InterpolatedLanePosition.x - m_CurrentControlSettings.m_LaneChangeSize - m_RaycastHit.point.x > 0.2f)
							{
								l_GlanceAnim = "GlanceL";
							}
							else
							{
								l_GlanceAnim = "BounceL";
							}

							m_InterpolatedLanePosition.x = m_RaycastHit.point.x + m_CurrentControlSettings.m_LaneChangeSize;
							m_tLaneSwipeBounce = true;
						}
					}
					else
					{
						if(m_RaycastHit.distance < m_CurrentControlSettings.m_LaneChangeSize)
						{
							if(m_RaycastHit.point.x - (m_InterpolatedLanePosition.x + m_CurrentControlSettings.m_LaneChangeSize) > 0.2f)
							{
								l_GlanceAnim = "GlanceR";
							}
							else
							{
								l_GlanceAnim = "BounceR";
							}

							m_InterpolatedLanePosition.x = m_RaycastHit.point.x - m_CurrentControlSettings.m_LaneChangeSize;
							m_tLaneSwipeBounce = true;
						}
					}
					// This handles a bounce off anything except a lane chaser. If Hugo is already
					// vulnerable, the bounce costs the invincibility pickup or causes damage;
					// otherwise a glance and a dizzy spell make him vulnerable for
					// m_SideSwipeVulnerableTime. Either way the camera shakes, the obstacle
					// receives OnTriggerEnter, and the cancel flag flips so Hugo heads back.
					if(m_tLaneSwipeBounce && !m_RaycastHit.collider.CompareTag("ObstacleLaneChaser"))
					{
						if(m_VulnerableTime > 0 )
						{
							if (SingletonMonoBehaviour<PickupManager>.Instance.Invincibility)
							{
                                ResetHugoRecovery();
								SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.Invincibility);
							}
							else
							{
								m_CancelLaneChange = true;
								CompleteLaneSwitch();
								m_SaveMeRespawn = false;
								SetState(eState.Damaged);
							}
						}
						else
						{
							if(!string.IsNullOrEmpty(l_GlanceAnim) || SingletonMonoBehaviour<GameController>.Instance.tutorialComplete && !HasRespawnPoint())
							{
								PlayAnimationInstant(l_GlanceAnim);
								PlayAnimationQueued("Cycle");
								DoAction(eAction.Glance);
							}

							m_VulnerableTime = m_SideSwipeVulnerableTime;
							m_DizzyStars.StartDizzy();
						}

						SingletonMonoBehaviour<CameraController>.Instance.DoCamersShake(0.5f, 1f);
						m_RaycastHit.collider.SendMessage("OnTriggerEnter", m_RaycastHit.collider, SendMessageOptions.DontRequireReceiver);
						m_HugoLaneSwitchOrientation = Quaternion.identity;
						m_CancelLaneChange = !m_CancelLaneChange;
						m_LastCollider.Add(m_RaycastHit.collider);
					}
				}
				else
				{
					// While Hugo is returning, hits are only recorded as contacts.
					m_LastCollider.Add(m_RaycastHit.collider);	
				}		
			}
		}
		else
		{
			// Outside a lane change, the lane-switch orientation eases a fifth of the way back
			// each frame, unless a boost is active.
			if(m_BoostState == eBoostState.None)
				m_HugoLaneSwitchOrientation = Quaternion.Lerp(m_HugoLaneSwitchOrientation, Quaternion.identity, 0.2f);

			m_InterpolatedLanePosition = m_CurrentLanePosition;
		}
	}

    /// <summary>
    /// Awards whole units once more than one has built up. With an old value of 10 and a distance
    /// of 12.7, 2 points times m_DistanceScoreMultiplier go to the HUD and the mission, and the old
    /// value becomes 12, so the 0.7 carries on.
    /// </summary>
    void UpdateDistanceScore()
    {
        if ((m_Distance - m_OldDistance) > 1)
        {
            int _DistanceScore = (int)(m_Distance - m_OldDistance);

			UISingletonScreen<HUDEndlessPage>.Instance.AddScoreMultiplier(_DistanceScore * m_DistanceScoreMultiplier);

			SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_noCoinsDistance, _DistanceScore);
			
            m_OldDistance = (int)m_Distance;
        }
    }

	/// <summary>
	/// A fresh start shows the HUD after 2 s unless boosting, updates the multiplier label and
	/// resets recovery. A return from the boss plays the outro and sets the return speed instead.
	/// </summary>
	public void StartRunning(bool lFromBoss)
	{
		SetState(eState.Running);
		if (!lFromBoss)
		{
			if (m_BoostState == eBoostState.None)
			{
				Invoke("ShowHudDelay_Invoke", 2);
			}
			UI lUI = SingletonMonoBehaviour<UI>.Instance;
			lUI.GetLabel("ManagedLabel ScoreMultiplier").text = "x" + CurrentScoreMultiplier;
			SingletonMonoBehaviour<MissionManager>.Instance.StartTimedMission(Mission.EObjectiveType.k_runInSameLane);

            ResetHugoRecovery();

			if(m_CharacterHandler!=null)
			m_CharacterHandler.ResetFace ();
			AnimationPrefix = GameAnimationPrefix;
			PlayAnimationInstant ("Cycle");
		}
		else
		{
			AnimationPrefix = GameAnimationPrefix;
			PlayAnimationInstant ("Boss_Outro");

			PlayAnimationQueued("Cycle") ;
            m_CurrentVelocity = m_BossReturnVelocity;
		}
	}

	public void ShowHudDelay_Invoke()
	{
		UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
	}

	#endregion

	#region BUTTONS

	/// <summary>
	/// Works only in Running or Boss, and not while slamming, coin jumping or hopping. In the
	/// trollcopter it starts a sky-coin hop; otherwise it needs the ground or the grace window, and
	/// the double jump pickup gives the bigger force and the hover. Returns whether a jump began.
	/// </summary>
	public bool SetJumping( )
	{
		if (m_State == eState.Running || m_State == eState.Boss)
		{
			if (!m_SlammingState && !m_CoinJumpState && !m_SkyCoinJumpState)
			{
				if (AnimationPrefix == eAnimationPrefix.Trollcopter)
				{
					m_SkyCoinJumpState = true;
					m_SkyCoinJumpTimer = 0;
					DoAction(eAction.Jumnp);
					return true;
				}
				else if(m_OnGround || m_JumpGraceTimer > 0)
				{
					PlayAnimationInstant("JumpAscending");
					m_Decending = false;
					GetDuckingState = false;

					if (SingletonMonoBehaviour<PickupManager>.Instance.DoubleJump)
					{
						m_JumpVelocity = m_DoubleJumpForce;
						m_DoubleJumpTimer = m_DoubleJumpHangTime;

						DoAction(eAction.DoubleJump);
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_highJump, 1);

						return true;
					}
					else
					{
						m_JumpVelocity = m_JumpForce;

						DoAction(eAction.Jumnp);
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_jump, 1);
						
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Small hop for a lane change that starts on the ground; it also cancels a duck.
	/// </summary>
	public bool SetSwipeJumping()
	{
		if (m_State == eState.Running || m_State == eState.Boss)
		{
			if (!m_SlammingState && m_OnGround)
			{
				m_JumpVelocity = m_CurrentControlSettings.m_SwipeJumpForce;

				if(GetDuckingState)
				{
					PlayAnimationInstant("Cycle");
					GetDuckingState = false;
				}

				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// In the air, a duck input becomes a slam; on the ground, it becomes a duck. It is refused in
	/// the trollcopter or outside the playable states.
	/// </summary>
	public bool SetDucking ()		// Controller Input
	{
		if(m_State==eState.Running || m_State == eState.Boss)
		{
			if(AnimationPrefix != eAnimationPrefix.Trollcopter)
			{
				if (!m_OnGround)
				{
					SetSlamming();
				}
				else
				{
					DuckingState (true);
				}
				return true;
			}
		}
		return false;
	}

	public void SetSlamming()
	{
		m_SkyCoinJumpState= false;
		m_SlammingState = true;

		if(m_CoinJumpState)
		{
			//This wil slam you from the sky, not ending you in the ground. 
			PickupCallback_CoinJump(false);
		}
		
		m_CameraDrag = false;
		// The jump speed is set to the resting value, so only the slam's extra gravity pulls Hugo
		// down.
		m_JumpVelocity = m_GravityScale;

		PlayAnimation("Slam");
	}

	/// <summary>
	/// Acts only when the duck state actually changes. Entering a duck restarts its timer and
	/// credits the mission; leaving plays the cycle unless UpdateDucking already started it.
	/// </summary>
	void DuckingState(bool lState)
	{
		if (GetDuckingState != lState)
		{
			GetDuckingState = lState;
			if (!lState)
			{
				if (!m_DuckingEnd)
				{
					PlayAnimation("Cycle");
				}
			}
			else
			{
				m_DuckingEnd = false;
                SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_roll, 1);
				// A duck straight out of a slam cross-fades instead of playing instantly.
				if (m_SlammingState)
				{
					PlayAnimationInstant("Duck", false);
				}
				else
				{
					PlayAnimationInstant("Duck", true);
				}
				DoAction(eAction.Duck);
				m_DuckingTimer = m_DuckingTime;
			}
		}
	}

	/// <summary>
	/// Stretches a duck that is nearly over: with the defaults, a timer at 0.15 becomes 0.25, while
	/// one at 0.3 is left alone.
	/// </summary>
	void DuckingLeway()
	{
		if (m_DuckingTimer <= m_DuckingTimeLeway)
		{
			m_DuckingTimer += m_DuckingTimeLewayAddition;
		}
	}

	void SetBoostState(eBoostState lState)
	{
		m_BoostState = lState;
		if (m_BoostState == eBoostState.None)
		{
			
			if (m_State == eState.Running || m_State == eState.Boss)
			{
                SetCameraState(m_CameraFollow);
			}

			// Leaving a boost folds the large trollcopter, and later lines return Hugo to the game
			// prefix in a descending pose.
			TrollCopterState(false, true);
		}
		else
		{
			if(lState == eBoostState.StartBoost)
			{
				m_StartBoost_TargetVelocity = m_BoostStartVelocity;
				m_StartBoost_CurrentAcceleration = m_AccelerationBoost;
				m_StartBoost_CurrentDecceleration = m_DecelerationBoost;
			}

            SetCameraState("FollowBoost");
            m_CoinJumpState = false;
            m_CameraDrag = false;
			TrollCopterState(true, true);
		}

		// Both directions clear input, end any slam, set the resting jump speed, and record the
		// height and camera height that the boost intro blends from.
		ClearControlStates();
        m_JumpVelocity = m_GravityScale;
		m_SlammingState = false;

		m_Boost_StartHeight = m_HugoTransform.localPosition.y;
		m_Boost_StartCameraHeight = m_CameraHeight;

		// The double jump and invincibility pickups are paused for the whole boost.
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup(ePickups.DoubleJump, m_BoostState != eBoostState.None);
        SingletonMonoBehaviour<PickupManager>.Instance.PausePickup(ePickups.Invincibility, m_BoostState != eBoostState.None);

        if (m_BoostState != eBoostState.None)
        {
		    AnimationPrefix = eAnimationPrefix.Trollcopter;
		    PlayAnimation("Cycle");
        }
        else
        {
            AnimationPrefix = GameAnimationPrefix;
			PlayAnimation ("JumpDescending");
            m_SkyCoinJumpState = false;
        }

        m_Boost_JumpTimer = 0;
	}

	#endregion

	#region CAMERA

	/// <summary>
	/// In Running or Boss, while a tunnel or duck view owns the camera, the request is only
	/// remembered in m_CameraName for ExitView. Otherwise it goes straight to the camera
	/// controller.
	/// </summary>
	void SetCameraState(string lName, bool doTransition = true)
	{
		if(m_State == eState.Running || m_State == eState.Boss)
		{
			if(m_TunnelView || m_DuckView)
			{
				m_CameraName = lName;
				return;
			}
		}
		
		SingletonMonoBehaviour<CameraController>.Instance.BeginUse(lName, doTransition);
	}

    /// <summary>
    /// Same rule as above, with a transition time instead of a flag.
    /// </summary>
    void SetCameraState(string lName, float lTime)
    {
		if(m_State == eState.Running || m_State == eState.Boss)
		{
			if(m_TunnelView || m_DuckView)
			{
				m_CameraName = lName;
				return;
			}
		}

        SingletonMonoBehaviour<CameraController>.Instance.BeginUse(lName, lTime);
    }
	#endregion

	#region DEATH

	/// <summary>
	/// Clears the camera behaviour, plays the death sound through DoAction, ends the run and opens
	/// the Save Me screen.
	/// </summary>
	public void Death()
	{
		SingletonMonoBehaviour<CameraController>.Instance.ClearCameraBehaviour();
		DoAction(eAction.Death);
		EndGame();
		UISingletonScreen<SaveMeScreen>.Instance.ShowMenu();
	}

	/// <summary>
	/// Every collision type, including none, plays the same cutscene here. Its camera clears only
	/// depth and draws above the main camera, which is switched off.
	/// </summary>
	public void DeathCutscene()
	{
		eCollisionCutsceneType _Type = m_DamageCollisionMeta != null ? m_DamageCollisionMeta.cutsceneInfo.type : eCollisionCutsceneType.None;
		switch (_Type)
		{
			case eCollisionCutsceneType.None:
			case eCollisionCutsceneType.Car:
			case eCollisionCutsceneType.Hurdle:
				SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Death01", true, false);
				break;
			case eCollisionCutsceneType.Wall:
				SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Death01", true, false);
				break;
			case eCollisionCutsceneType.Train:
				SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Death01", true, false);
				break;
		}

		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.clearFlags = CameraClearFlags.Depth;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15f;
		SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive(false);
		SingletonMonoBehaviour<MissionManager>.Instance.StopTimedMission(Mission.EObjectiveType.k_runInSameLane);
		m_CharacterHandler.CharacterTint(Color.white);
	}

	/// <summary>
	/// Clears every per-run effect: speed, slow motion, a hidden tunnel roof, pending recovery and
	/// particle calls, HUD panels, pickups, lean, flash colour, dizziness, the trolley, the
	/// movement sound and any chase. The front-end prefix is set for the menus.
	/// </summary>
	public void EndGame()
	{
		m_SlowDownTime = 0;
		m_CurrentVelocity = 0;
		Time.timeScale = 1;

		if (m_RoofTransform != null)
		{
			m_RoofTransform.gameObject.SetActive(true);
			m_RoofTransform = null;
		}

		CancelInvoke("EndHugoRecovery");
		this.CancelInvokeFF("StartSkyCoinsParticles");
		StartSkyCoinsParticles(false);
		SpeedParticles(false);

		SingletonMonoBehaviour<UI>.Instance.GetPanel("Dirt").gameObject.SetActive(false);
		SingletonMonoBehaviour<UI>.Instance.GetPanel("Leaves").gameObject.SetActive(false);
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickups(true);
		UISingletonScreen<HUDEndlessPage>.Instance.EndGame();

		AnimationPrefix = eAnimationPrefix.FrontEnd;
		m_LeanAngle.z = 0;
		m_TiltOffset.localRotation = m_TiltPivot.localRotation = Quaternion.identity;
		m_CharacterHandler.CharacterAdditiveColour(Color.black);
		m_DizzyStars.ResetDizzy();

		if (m_Trolley != null)
			m_Trolley.Reset();

		MovementAudioStop();
		ScyllaChase(false);
	}

	public void RunEnd()
	{
		SetState(eState.Stopped);
	}

	public void EndBasher()
	{
		SetCameraState(m_CameraFollow);
	}

	/// <summary>
	/// Front of the standing collision sphere: its local offset plus the lane point, pushed forward
	/// by the radius and the settings' collision distance.
	/// </summary>
	public Vector3 GetHugoCollisionFront()
	{
		return m_CC_StandTransform.localPosition + InterpolatedLanePosition + new Vector3(0, 0, m_CC_Radius + m_CurrentControlSettings.m_CC_Distance);
	}

	#endregion

	#region TRIGGERS

	public override void OnTriggerExitInternal(Collider lCollider)
	{
		if (lCollider != null)
			lCollider.SendMessage("OnTriggerExit", lCollider, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Ignored while Damaged or Stopped. Routing is by the collider's layer: 11 goes through the
	/// side-hit rules, 8 goes straight to ObstacleHit, 17 records a respawn point and 14 is an
	/// effect trigger. Layers 15, 16 and any others do nothing.
	/// </summary>
	public override void OnTriggerEnterInternal(Collider lCollider)
	{
		if (lCollider != null && m_State != eState.Damaged && m_State != eState.Stopped)
		{
			GameObject _Object = lCollider.gameObject;
			switch (_Object.layer)
			{
				case 15:
					break;
				case 16:
					break;
				case 11:
					if (!m_TrackCollision)
					{
						// Unless m_TrackCollision is set, this applies during an uncancelled lane
						// change. An obstacle on the side Hugo is moving toward counts as a hit;
						// one on the other side is a glance that scales speed by 1.4 minus the
						// remaining fraction, so with 0.2 of 0.25 left the factor is 0.6.
						if (m_LaneSwitchingProgress > 0 && !m_CancelLaneChange)
						{
							bool _InPath = false;
							if (m_IsChangingLanesLeft)
							{
								if (lCollider.transform.position.x < m_InterpolatedLanePosition.x)
									_InPath = true;
							}
							else if (lCollider.transform.position.x > m_InterpolatedLanePosition.x)
							{
								_InPath = true;
							}

							if (_InPath)
							{
								TriggeObstacle(lCollider);
							}
							else
							{
								if (m_IsChangingLanesLeft)
									PlayAnimationInstant("GlanceL");
								else
									PlayAnimationInstant("GlanceR");
								PlayAnimationQueued("Cycle");
								DoAction(eAction.Glance);
								SingletonMonoBehaviour<CameraController>.Instance.DoCamersShake(0.5f, 1f);
								m_CurrentVelocity *= 1.4f - 1.0f / SwitchLaneSpeed * m_LaneSwitchingProgress;
							}
						}
						else if (SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
						{
							TriggeObstacle(lCollider);
						}
						else
						{
							ResetToSpawnPoint();
							SingletonMonoBehaviour<ScreenFade>.Instance.Flash();
						}
					}
					break;
				case 8:
					ObstacleHit(lCollider.tag, lCollider);
					break;
				case 17:
					TriggerRespawn(lCollider);
					break;
				case 14:
					TriggeEffect(lCollider);
					break;
			}
		}
	}

	/// <summary>
	/// Ignored during a coin jump.
	/// </summary>
	void TriggeObstacle(Collider lCollider)
	{
		if (m_State != eState.Damaged && !m_CoinJumpState)
			ObstacleHit(lCollider.tag, lCollider);
	}

	public void HideLaneItems()
	{
	}

	public void ObstacleHit(string lTag, Collider lCollider)
	{
		bool _Break = false;
		bool _Crack = false;
		m_DamagedState = false;

		// During a boost, only no-kill obstacles react.
		if (m_BoostState != eBoostState.None)
		{
			switch (lTag)
			{
				case "ObstacleNoKill":
					_Break = ObstacleNoKill_Trigger(lCollider);
					break;
			}
		}
		else if (SingletonMonoBehaviour<PickupManager>.Instance.Invincibility)
		{
			// While invincible, hard obstacles end the pickup and start respawn flight, or stop
			// Hugo inside a tunnel; breakable obstacles end the pickup and are broken.
			switch (lTag)
			{
				case "ObstacleIndestructable":
				case "ObstacleFall":
				case "ObstacleLaneClosed":
					SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.Invincibility);
					m_InvincibilityHit = true;
					SingletonMonoBehaviour<CameraController>.Instance.DoCamersShake(0.5f, 1f);
					if (!lCollider.name.StartsWith("Tunnel "))
						SetState(eState.Respawn);
					else
						m_CurrentVelocity = 0;

					if (lTag == "ObstacleIndestructable")
						m_AudioGamOver_Obstacle.PlayClip(null);
					break;
				case "ObstacleSemiBreakable":
					SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.Invincibility);
					m_InvincibilityHit = true;
					_Break = true;
					lCollider.SendMessage("OnTriggerSmash", lCollider, SendMessageOptions.DontRequireReceiver);
					break;
				case "ObstacleLaneWalker":
				case "ObstacleExplode":
				case "ObstacleBreakable":
					SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.Invincibility);
					m_InvincibilityHit = true;
					_Break = true;
					break;
				case "ObstacleLaneChaser":
				case "ObstaclePlatform":
					break;
				case "ObstacleNoKill":
					_Break = ObstacleNoKill_Trigger(lCollider);
					break;
			}
		}
		else if (m_DebugInvincible && lTag != "ObstacleNoKill")
		{
			_Break = true;
			_Crack = true;
			m_DizzyStars.StartDizzy();
		}
		else
		{
			// Normal rules: hard obstacles cause damage, with respawn flight offered unless the
			// obstacle is a tunnel; breakable obstacles cause damage with no respawn.
			switch (lTag)
			{
				case "ObstacleNoKill":
					_Break = ObstacleNoKill_Trigger(lCollider);
					break;
				case "ObstacleLaneClosed":
				case "ObstacleFall":
				case "ObstacleIndestructable":
					m_DamagedState = true;
					m_SaveMeRespawn = !lCollider.name.StartsWith("Tunnel ");
					break;
				case "ObstacleBreakable":
				case "ObstacleSemiBreakable":
				case "ObstacleLaneWalker":
					m_DamagedState = true;
					m_SaveMeRespawn = false;
					_Break = true;
					break;
				// Explosive obstacles always break. The first such hit costs a recovery spell with
				// a crack; a second one during vulnerability causes damage with respawn; during
				// the invincible part nothing more happens.
				case "ObstacleExplode":
					_Break = true;
					if (m_RecoveryTime <= 0)
					{
						if (m_VulnerableTime > 0)
						{
							m_DamagedState = true;
							m_SaveMeRespawn = true;
						}
						else
						{
							_Crack = true;
							StartHugoRecovery();
						}
					}
					break;
				case "ObstacleLaneChaser":
				case "ObstaclePlatform":
					break;
			}
		}

		if (_Crack)
			SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Crack", true);

		// Broken obstacles receive OnTriggerBreak, and Hugo plays a hit before returning to the
		// cycle.
		if (_Break && lCollider != null)
		{
			lCollider.SendMessage("OnTriggerBreak", lCollider, SendMessageOptions.DontRequireReceiver);
			PlayAnimationInstant("Hit");
			PlayAnimationQueued("Cycle");
		}

		if (m_DebugInvincible)
			m_DamagedState = false;

		// Damage records the collider and its metadata, which the death cutscene and sound use,
		// logs a death metric, then enters Damaged, which schedules Death.
		if (m_DamagedState)
		{
			m_DamageCollider = lCollider;
			TrackSystemHelper.FindFirstColliderMetaData(lCollider, out m_DamageCollisionMeta);
			TrackObjectCollision _Collision = lCollider.GetComponentInParent<TrackObjectCollision>();

			Dictionary<string, string> _Parameters = new Dictionary<string, string>();
			if (_Collision != null)
			{
				if (string.IsNullOrEmpty(m_DamageCollisionMeta.metricDeathName))
				{
					string _Error = string.Format("Expected metricDeathName this to have been setup already for: {0}", _Collision.name);
					MoonBug.LogError(_Error, false);
				}
				_Parameters.Add("CollisionObject", m_DamageCollisionMeta.metricDeathName);
			}
			else
			{
				_Parameters.Add("Collider", lTag);
			}

			_Parameters.Add("Distance", Distance.ToString("f0"));
			_Parameters.Add("DistanceUnscaled", DistanceUnscaled.ToString("f0"));
			_Parameters.Add("TargetVelocity", SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.GetHugoTargetVelocity().ToString("f0"));
			_Parameters.Add("DrivingVelocity", CurrentVelocity.ToString("f1"));
			_Parameters.Add("SpeedLevelIncrease", SingletonMonoBehaviour<MissionManager>.Instance.SpeedLevelIncrease.ToString());

			TrackMetrics.AddTrackData(_Parameters, GetHugoCollisionFront(), CurrentVelocity, SingletonMonoBehaviour<GameController>.Instance.ActiveTrackController.builder);
			MetricsManager.LogEventWithParameters("Death", _Parameters, false);

			SetState(eState.Damaged);
		}
	}

	/// <summary>
	/// Counts a hidden-route find, and reports a break-through unless the collider's name starts
	/// with Chicane.
	/// </summary>
	private bool ObstacleNoKill_Trigger(Collider lCollider)
	{
		SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_findHiddenRoutes, 1);

		if (!lCollider.name.StartsWith("Chicane "))
			return true;

		return false;
	}

	/// <summary>
	/// Ends any recovery or vulnerability at once and clears its dizziness and flash colour.
	/// </summary>
	public void ResetHugoRecovery()
	{
		m_RecoveryTime = 0;
		m_VulnerableTime = 0;
		m_InvincibleFlashTimer = 0;
		m_DizzyStars.StopDizzy();
		m_CharacterHandler.CharacterAdditiveColour(Color.black);
	}

	/// <summary>
	/// Halves the speed, starts the invincible flashing and the vulnerability, and hides the
	/// smokescreen panel after 2 s.
	/// </summary>
	public void StartHugoRecovery()
	{
		m_DizzyStars.StartDizzy();
		SingletonMonoBehaviour<CameraController>.Instance.DoCamersShake(0.5f, 0.5f);
		m_CurrentVelocity *= 0.5f;
		m_RecoveryTime = m_CollisionInvincibleTime;
		m_VulnerableTime = m_CollisionVulnerableTime;
		m_InvincibleFlashTimer = m_InvincibleFlashInterval;
		Invoke("EndHugoRecovery", 2f);
	}

	public void CancelHugoRecorvery()
	{
		CancelInvoke("EndHugoRecovery");
	}

	void EndHugoRecovery()
	{
		SingletonMonoBehaviour<UI>.Instance.DisplayPanel("Smokescreen", false);
	}

	void TriggeEffect(Collider lCollider)
	{
		switch (lCollider.tag)
		{
			case "Trigger_RunningMode":
				SetState(eState.Running);
				break;
			case "Trigger_Knocker":
				LaneKnockerTrigger(lCollider);
				break;
			case "Trigger_DuckDetection":
				if (GetDuckingState)
				{
					DuckingLeway();
					SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_duckSmallObstacles, 1);
				}
				break;
			case "Trigger_JumpDetection":
				if (!m_OnGround)
				{
					if (lCollider.name.StartsWith("Croco"))
					{
						SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_CrocoBully", "Rank{0}_CrocoBully");
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_jumpCroco, 1);
					}
					else if (lCollider.name.StartsWith("Boulder"))
					{
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_jumpBoulder, 1);
					}
					else
					{
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_jumpSmallObstacles, 1);
					}
				}
				break;
			case "Trigger_Basher":
				break;
			case "Boss_ChaseEnd":
				SingletonMonoBehaviour<Scylla>.Instance.ChaseEnd();
				break;
			// Each tutorial trigger shows the panel named after it. The end trigger marks the
			// tutorial as done and restarts distance, score tracking and metrics from zero.
			case "Trigger_Tutorial":
				SingletonMonoBehaviour<UI>.Instance.TutorialDisplay(lCollider.name.Replace("(Clone)", string.Empty));
				if (lCollider.name.StartsWith("Tutorial_End"))
				{
					SingletonMonoBehaviour<GameController>.Instance.tutorialComplete = true;
					UISingletonScreen<HUDEndlessPage>.Instance.TutorialComplete();
					SingletonMonoBehaviour<MessageManager>.Instance.SetTutorialComplete(true);
					SingletonMonoBehaviour<MissionManager>.Instance.ToastCurrentProgress();
					SingletonMonoBehaviour<MissionManager>.Instance.StartTimedMission(Mission.EObjectiveType.k_runInSameLane);
					ResetDistance();
					StartMetrics();
				}
				break;
			// A tall tunnel changes the camera with a transition and leaves the roof alone; a
			// normal tunnel finds its roof collider first so SetTunnelView can hide it.
			case "Trigger_TallTunnel":
				if (lCollider.name.EndsWith("Enter"))
					SetTunnelView(true, true);
				else if (lCollider.name.EndsWith("Exit"))
					SetTunnelView(false, true);
				break;
			case "Trigger_Tunnel":
				if (lCollider.name.EndsWith("Enter"))
				{
					m_RoofTransform = Transform_FindInChildren.FindInChildren(lCollider.transform.parent, "RoofCollider");
					SetTunnelView(true, false);
				}
				else if (lCollider.name.EndsWith("Exit"))
				{
					SetTunnelView(false, false);
				}
				break;
			case "Trigger_Duck":
				if (lCollider.name.EndsWith("Enter"))
				{
					DuckingLeway();
					SetDuckView(true);
				}
				else if (lCollider.name.EndsWith("Exit"))
				{
					SetDuckView(false);
				}
				break;
			case "Trigger_Action_Jump":
				m_BufferedJumping = true;
				break;
			case "Trigger_ScyllaChase":
				if (m_BoostState == eBoostState.None)
				{
					if (lCollider.name.EndsWith("Enter"))
						ScyllaChase(true);
					else if (lCollider.name.EndsWith("Exit"))
						ScyllaChase(false);
				}
				break;
			// Any other tag receives OnTriggerEnter, with a receiver required.
			default:
				lCollider.SendMessage("OnTriggerEnter", lCollider);
				break;
		}
	}

	/// <summary>
	/// A knocker pushes Hugo a lane. With no change running, the direction is buffered; a move
	/// already going that way is left alone; a move going the other way is reversed by
	/// ForceEarlyLaneSwitch. Random picks a side by the parity of a random number, or pushes
	/// against a move in progress.
	/// </summary>
	void LaneKnockerTrigger(Collider lCollider)
	{
		ClearControlStates();
		m_KnockerActive = true;

		if (lCollider.name.EndsWith("Left"))
		{
			switch (m_CurrentLaneChangeDirection)
			{
				case -1:
					break;
				case 0:
					m_BufferedLaneSwitch = -1;
					break;
				case 1:
					ForceEarlyLaneSwitch(-1, lCollider);
					break;
			}
		}
		else if (lCollider.name.EndsWith("Right"))
		{
			switch (m_CurrentLaneChangeDirection)
			{
				case -1:
					ForceEarlyLaneSwitch(1, lCollider);
					break;
				case 0:
					m_BufferedLaneSwitch = 1;
					break;
				case 1:
					break;
			}
		}
		else if (lCollider.name.EndsWith("Random"))
		{
			switch (m_CurrentLaneChangeDirection)
			{
				case -1:
					ForceEarlyLaneSwitch(1, lCollider);
					break;
				case 0:
					m_BufferedLaneSwitch = (Random.Range(0, 33517) & 1) == 0 ? 1 : -1;
					break;
				case 1:
					ForceEarlyLaneSwitch(-1, lCollider);
					break;
			}
		}
	}

	void ForceEarlyLaneSwitch(int direction, Collider lCollider)
	{
		if (!Mathf.Approximately(lCollider.transform.position.x, m_CurrentLanePosition.x))
		{
			MoonBug.Log("ForceEarlyLaneSwitch " + direction);

			// Reversing swaps the two lanes and mirrors the counter, so 0.1 left of 0.25 becomes
			// 0.15. Going the same way commits the target lane and buffers one more lane.
			if (m_CurrentLaneChangeDirection != direction)
			{
				Vector3 _Swap = m_CurrentLanePosition;
				m_CurrentLanePosition = m_NextLanePosition;
				m_NextLanePosition = _Swap;
				m_LaneSwitchingProgress = SwitchLaneSpeed - m_LaneSwitchingProgress;
			}
			else
			{
				m_CurrentLanePosition = m_NextLanePosition;
				m_BufferedLaneSwitch = direction;
			}

			// The lerp restarts from Hugo's present point, so his position does not jump.
			m_LanePositionOverride = m_InterpolatedLanePosition;
			m_CurrentLaneChangeDirection = direction;

			if (m_OnGround)
			{
				m_HugoAnimationManager.Stop();
				if (m_CurrentLaneChangeDirection < 0)
					PlayAnimationInstant("SwitchL");
				else
					PlayAnimationInstant("SwitchR");
				SetSwipeJumping();
				PlayAnimationQueued("Cycle");
			}

			DoAction(eAction.LaneChange);
		}
	}

	void FadeDelayBlack()
	{
		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, null, 0f, 0.5f);
	}

	void FadeDelayWhite()
	{
	}

	/// <summary>
	/// Entering a tunnel view clears any remembered camera and switches to a tunnel camera before
	/// setting the flag, since SetCameraState would otherwise only store the request. Leaving goes
	/// through ExitView.
	/// </summary>
	void SetTunnelView(bool lState, bool lTransition)
	{
		if (lState != m_TunnelView)
		{
			if (lState)
			{
				m_CameraName = string.Empty;
				if (lTransition)
					SetCameraState("FollowTunnelChange");
				else
					SetCameraState("FollowTunnel");

				m_TunnelView = true;

				if (m_RoofTransform != null)
					m_RoofTransform.gameObject.SetActive(false);
			}
			else
			{
				ExitView();
			}
		}
	}

	void SetDuckView(bool lState)
	{
		if (lState != m_DuckView)
		{
			if (lState)
			{
				m_CameraName = string.Empty;
				SetCameraState("FollowDuck");
				m_DuckView = true;
			}
			else
			{
				ExitView();
			}
		}
	}

	/// <summary>
	/// Drops both views, then switches to the camera requested while they were active, or to the
	/// follow camera over 1 s, and shows any hidden roof again.
	/// </summary>
	void ExitView()
	{
		m_TunnelView = false;
		m_DuckView = false;

		if (!string.IsNullOrEmpty(m_CameraName))
			SetCameraState(m_CameraName);
		else
			SetCameraState(m_CameraFollow, 1f);

		if (m_RoofTransform != null)
		{
			m_RoofTransform.gameObject.SetActive(true);
			m_RoofTransform = null;
		}
	}

	#endregion

	#region ANIMATION

	public void StopAnimation()
	{
		m_HugoAnimationManager.Stop();
	}

	public void PlayAnimation(string lName)
	{
		m_HugoAnimationManager.PlayAnimation(AnimationName(lName), false);
	}

	public void PlayAnimationInstant(string lName, bool lUseIn = true)
	{
		if (lUseIn)
			m_HugoAnimationManager.PlayAnimationInstant(AnimationName(lName));
		else
			m_HugoAnimationManager.PlayAnimation(AnimationManager.ePLayType.CrossFade, AnimationName(lName));
	}

	public void PlayAnimationQueued(string lName)
	{
		m_HugoAnimationManager.PlayAnimationQueued(AnimationName(lName));
	}

	public AnimationState GetAnimationState(string lName)
	{
		return m_HugoAnimationManager.GetAnimationState(AnimationName(lName));
	}

	public bool IsAnimationPlaying(string lName)
	{
		return m_HugoAnimationManager.IsPlaying(AnimationName(lName));
	}

	public bool IsAnimationOfTypePlaying(string lName)
	{
		return m_HugoAnimationManager.IsPlayingTypeOf(AnimationName(lName));
	}

	public float AnimationTime(string lName)
	{
		return m_HugoAnimationManager.AnimationTime(AnimationName(lName));
	}

	/// <summary>
	/// For example, Trolley and Cycle give Trolley_Cycle, so the same name picks a different clip
	/// for each prefix.
	/// </summary>
	string AnimationName(string lName)
	{
		return string.Format("{0}_{1}", AnimationPrefix.ToString(), lName);
	}

	#endregion

	#region PICKUPS

	void PickupCollect_Gem()
	{
		UISingletonScreen<HUDEndlessPage>.Instance.AddGems(1);
	}

	/// <summary>
	/// Adds a random prize from the rewards page's boss request to the queue read by
	/// PopFrontMysteryBoxPrize, going through the singleton instance.
	/// </summary>
	void PickupCollect_MysteryBox()
	{
		SingletonMonoBehaviour<HugoController>.Instance.m_MysteryBoxesCollected.Add(UISingletonScreen<MysteryBoxRewardsPage>.Instance.m_MysteryBoxRequest_Boss.AddRandomPrize());
	}

	void PickupCollect_GiftDice()
	{
		GiftBoxesCollected++;
	}

	void PickupCollect_LetterPickup()
	{
		SingletonMonoBehaviour<LetterPickupManager>.Instance.LetterCollected();
	}

	/// <summary>
	/// Turning the trollcopter on or off switches between rocket boost and no boost. Sky-coin
	/// particles follow the state after 1 s, and any hop is cancelled.
	/// </summary>
	void PickupCallback_Trollcopter(bool lState)
	{
		TeleportActive(false);
		SpeedParticles(false);
		this.InvokeFF("StartSkyCoinsParticles", 1f, lState);
		SetBoostState(lState ? eBoostState.RocketBoost : eBoostState.None);
		m_SkyCoinJumpState = false;
	}

	public void StartSkyCoinsParticles(bool lState)
	{
		if (lState)
			m_SkyCoinsEmitter.Play();
		else
			m_SkyCoinsEmitter.Stop();
	}

	public void SpeedParticles(bool lState)
	{
		if (lState)
			m_SpeedEmitter.Play();
		else
			m_SpeedEmitter.Stop();
	}

	/// <summary>
	/// An end call is ignored while a rocket boost runs, so it cannot cut that boost short. After
	/// SetBoostState, this replaces the start-boost target and rates with the peak values, so the
	/// speed climbs to the peak first.
	/// </summary>
	void PickupCallback_BoostStart(bool lState)
	{
		if (!lState && m_BoostState == eBoostState.RocketBoost)
			return;

		SetBoostState(lState ? eBoostState.StartBoost : eBoostState.None);
		m_StartBoost_TargetVelocity = m_BoostStartPeakVelocity;
		m_StartBoost_CurrentAcceleration = m_BoostStartAcceleration;
		m_StartBoost_CurrentDecceleration = m_BoostStartDeceleration;
		this.InvokeFF("StartSkyCoinsParticles", 1f, lState);

		if (m_BoostState == eBoostState.None)
			MoonBug.Log(string.Format("[StartBoost]  Ended at: {0} (Unscaled)", DistanceUnscaled));
	}

	void PickupCallback_ScoreMultiplier(bool lState)
	{
		m_scoreMultiplierPickupActive = lState;
		UILabel _Label = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel ScoreMultiplier");
		_Label.text = "x" + CurrentScoreMultiplier;
	}

	void PickupCallback_CoinMultiplier(bool lState)
	{
		UISingletonScreen<HUDEndlessPage>.Instance.ActivateCoinMultiplier(lState);
	}

	/// <summary>
	/// Starting or ending a coin jump clears input and sets the resting jump speed. Starting also
	/// cancels ducks and slams and engages the camera drag and coin jump camera; ending restores
	/// the follow camera only in Running with no boost.
	/// </summary>
	void PickupCallback_CoinJump(bool lState)
	{
		ClearControlStates();
		m_JumpVelocity = m_GravityScale;
		m_CoinJumpState = lState;
		m_CameraDrag = false;

		if (lState)
		{
			m_BufferedDucking = false;
			m_SlammingState = false;
			m_CameraDrag = true;

			PickupManager.PickupHandler _PickupHandler = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
			// The jump starts a unit below the pickup's parent object, or at Hugo's height when
			// the pickup has no parent.
			if (_PickupHandler.ParentObject != null)
				m_CoinJumpStartY = _PickupHandler.ParentObject.m_Transform.position.y - 1f;
			else
				m_CoinJumpStartY = m_HugoPos.y;

			PlayAnimation("JumpAscending");
			SetCameraState("CoinJump");
		}
		else if (m_BoostState == eBoostState.None && m_State == eState.Running)
		{
			// Ending the jump from a slam switches the camera without a transition.
			SetCameraState(m_CameraFollow, !m_SlammingState);
		}
	}

	/// <summary>
	/// Starting attaches the saucepan to the head bone, plays its intro and resets recovery. Ending
	/// plays the hit version with a sound when an obstacle used the pickup up, or the plain exit
	/// otherwise.
	/// </summary>
	void PickupCallback_Invincibility(bool lState)
	{
		if (lState)
		{
			m_SaucepanMaterial.SetColor("_FFAddativeColor", Color.black);
			Generic.ObjectAttach(m_Saucepan.transform, m_CharacterHandler.HeadBoneTransform);
			m_Saucepan.SetActive(true);
			m_SaucepanAnimation.Play("Saucepan_In");
			m_InvincibilityHit = false;
			ResetHugoRecovery();
		}
		else
		{
			string _Anim = string.Empty;
			if (m_InvincibilityHit)
			{
				_Anim = "Saucepan_Hit";
				m_AudioSaucepanHit.PlayClip(null);
			}
			else
			{
				_Anim = "Saucepan_Out";
			}

			if (m_SaucepanAnimation != null)
				m_SaucepanAnimation.Play(_Anim);

			// The saucepan goes back under this object and hides once the chosen animation has
			// played.
			Invoke("SaucepanOut_Invoke", m_SaucepanAnimation[_Anim].length);
		}
	}

	public void SaucepanOut_Invoke()
	{
		Generic.ObjectAttach(m_Saucepan.transform, m_Transform);
		m_Saucepan.SetActive(false);
	}

	/// <summary>
	/// Flashes the saucepan by switching its additive colour between white and black.
	/// </summary>
	void PickupFlash_Invincibility(bool lState)
	{
		if (lState)
			m_SaucepanMaterial.SetColor("_FFAddativeColor", Color.white);
		else
			m_SaucepanMaterial.SetColor("_FFAddativeColor", Color.black);
	}

	#endregion

	#region AUDIO

	/// <summary>
	/// Stops and forgets the looping movement sound; Update stops adjusting its volume once the
	/// sound is null.
	/// </summary>
	void MovementAudioStop()
	{
		if (m_MovementAudio != null)
		{
			m_MovementAudio.Stop();
			m_MovementAudio = null;
			m_MovementAudioPoolClip = null;
		}
	}

	/// <summary>
	/// Only one movement loop plays at a time, so the previous one is stopped first.
	/// </summary>
	void MovementAudioChange(AudioPoolClip lClip)
	{
		MovementAudioStop();
		m_MovementAudioPoolClip = lClip;
		m_MovementAudio = lClip.PlayClip(null);
	}

	/// <summary>
	/// Most sounds come from the current control settings, so they change with the animation
	/// prefix. Glance, revive and death use this object's own clips, and Scream, None and
	/// LaneChangeComplete play nothing.
	/// </summary>
	void AudioActionCallback(eAction lAction)
	{
		switch (lAction)
		{
			case eAction.Jumnp:
				m_CurrentControlSettings.m_AudioJump.PlayClip(null);
				break;
			case eAction.DoubleJump:
				m_CurrentControlSettings.m_AudioDoubleJump.PlayClip(null);
				break;
			case eAction.Land:
				m_CurrentControlSettings.m_AudioLand.PlayClip(null);
				break;
			case eAction.Duck:
				m_CurrentControlSettings.m_AudioDuck.PlayClip(null);
				break;
			case eAction.Slam:
				m_CurrentControlSettings.m_AudioSlam.PlayClip(null);
				break;
			case eAction.LaneChange:
				m_CurrentControlSettings.m_AudioLaneSwap.PlayClip(null);
				break;
			case eAction.Glance:
				m_AudioLaneBounce.PlayClip(null);
				break;
			case eAction.Scream:
				break;
			case eAction.Death:
				// A wall plays the obstacle sound, a train plays the vehicle sound, and anything
				// else, including missing metadata, plays the caught sound.
				eCollisionCutsceneType _Type = m_DamageCollisionMeta != null ? m_DamageCollisionMeta.cutsceneInfo.type : eCollisionCutsceneType.None;
				switch (_Type)
				{
					case eCollisionCutsceneType.Wall:
						m_AudioGamOver_Obstacle.PlayClip(null);
						break;
					case eCollisionCutsceneType.Train:
						m_AudioGamOver_Vehicle.PlayClip(null);
						break;
					default:
						m_AudioGamOver_Caught.PlayClip(null);
						break;
				}
				break;
			case eAction.Revive:
				m_AudioRevive.PlayClip(null);
				break;
		}
	}

	#endregion

	#region TELEPORT

	/// <summary>
	/// Has an empty body, so the calls to it during lane changes and state changes do nothing.
	/// </summary>
	void TeleportActive(bool lActive)
	{
	}

	void TeleportStartInvoke()
	{
		m_HugoTransform.gameObject.SetActive(false);
	}

	void TeleportEndtInvoke()
	{
		m_CharacterHandler.CharacterAdditiveColour(Color.black);
	}

	#endregion

	#region DEBUG

	/// <summary>
	/// Draws the predicted path in this object's local space, joining consecutive points; normal
	/// jumps include the exact landing point.
	/// </summary>
	public void DrawJumpCurveGizmo(float lForwardVelocity, JumpPathData.eJumpType lJumpType, float lTimeStep)
	{
		float _MaxY;
		List<Vector3> _Positions = CalculateApproxLocalJumpPositions(lTimeStep, lForwardVelocity, lJumpType, true, out _MaxY);
		Gizmos.matrix = transform.localToWorldMatrix;
		for (int i = 1; i < _Positions.Count; ++i)
			Gizmos.DrawLine(_Positions[i - 1], _Positions[i]);
	}

	/// <summary>
	/// Places a tall, thin cube where Hugo will be at pDistance. At a distance of 500 with Hugo at
	/// z 200, a target of 600 puts the cube at z 300.
	/// </summary>
	public void CreateDebugCubeAtDistance(float pDistance, bool pUnscaledDistances)
	{
		float _Z = m_HugoTransform.position.z + (pDistance - (pUnscaledDistances ? DistanceUnscaled : Distance));
		Transform _Cube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
		_Cube.position = new Vector3(0, 0, _Z);
		_Cube.localScale = new Vector3(0.5f, 20f, 0.5f);
	}

	#endregion

	#region BOSS

	public void StartBoss()
	{
		SetPositionAndOrientation(Vector3.zero);
	}

	/// <summary>
	/// Speeds are set after the state change, so BeginState's recovery reset and camera centring
	/// run first.
	/// </summary>
	public void BeginBoss(float lStartVelocity, float lTargetVelocity)
	{
		ResetHugoRecovery();
		SetState(eState.Boss);
		m_CurrentVelocity = lStartVelocity;
		m_TargetVelocity = lTargetVelocity;
	}

	/// <summary>
	/// Stops Hugo and places him at lPos through the singleton instance.
	/// </summary>
	public void EndBoss(Vector3 lPos)
	{
		SetState(eState.Stopped);
		SingletonMonoBehaviour<HugoController>.Instance.SetPositionAndOrientation(lPos);
	}

	public void ShockState(bool p)
	{
	}

	/// <summary>
	/// Pausing ends invincibility and both multipliers outright, while magnet and double jump are
	/// only paused and resume when lPause is false.
	/// </summary>
	public void BossPickups(bool lPause)
	{
		if (lPause)
		{
			SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.Invincibility);
			SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.CoinMultiplier);
			SingletonMonoBehaviour<PickupManager>.Instance.EndPickup(ePickups.ScoreMultiplier);
		}
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup(ePickups.Magnet, lPause);
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup(ePickups.DoubleJump, lPause);
	}

	/// <summary>
	/// Acts only when the chase state changes. Starting uses the chase camera unless boosting;
	/// stopping in Running restores the follow camera; stopping in any other state resets the
	/// chase.
	/// </summary>
	void ScyllaChase(bool lActive)
	{
		if (m_ScyllaChaseActive != lActive)
		{
			m_ScyllaChaseActive = lActive;
			if (lActive)
			{
				if (m_BoostState == eBoostState.None)
					SetCameraState("FollowChase");
				SingletonMonoBehaviour<Scylla>.Instance.ScyllaGameChase(true);
			}
			else if (m_State == eState.Running)
			{
				if (m_BoostState == eBoostState.None)
					SetCameraState(m_CameraFollow);
				SingletonMonoBehaviour<Scylla>.Instance.ScyllaGameChase(false);
			}
			else
			{
				SingletonMonoBehaviour<Scylla>.Instance.ScyllaGameChaseReset();
			}
		}
		// Runs on every call, whether or not the chase state changed.
		SingletonMonoBehaviour<Scylla>.Instance.TrackSideScyllaEnd();
	}

	public void ScyllaChase_FirstSpell()
	{
		PlayAnimation("LookBack");
		PlayAnimationQueued("Cycle");
	}

	#endregion

	#region RESPAWN

	/// <summary>
	/// Remembers the distances at the trigger and the view's respawn point; a null collider stores
	/// the world origin as the point.
	/// </summary>
	void TriggerRespawn(Collider lCollider)
	{
		m_RespawnDistanceUnscaled = DistanceUnscaled;
		m_RespawnDistanceScaled = Distance;

		if (lCollider != null)
		{
			RespawnTriggerTrackView _View = lCollider.GetComponent<RespawnTriggerTrackView>();
			m_RespawnPoint = _View.GetRespawnPoint();
		}
		else m_RespawnPoint = Vector3.zero;
	}

	public void ClearRespawnPoint()
	{
		m_RespawnDistanceScaled = m_RespawnDistanceUnscaled = -1;
		m_RespawnPoint = new Vector3(-1, -1, -1);
	}

	/// <summary>
	/// A recorded point is valid only if it exists, is at most 200 unscaled units behind Hugo, and
	/// lies on a track that is still active.
	/// </summary>
	bool HasRespawnPoint()
	{
		if (m_RespawnDistanceUnscaled < 0)
			return false;

		if (DistanceUnscaled - m_RespawnDistanceUnscaled > kMaxRespawnDistanceUnscaled)
			return false;

		if (SingletonMonoBehaviour<GameController>.Instance == null || SingletonMonoBehaviour<GameController>.Instance.endlessTrackController == null)
			return false;

		// Distance from the start of the active tracks. At a distance of 1000 with 100 to that
		// start, this gives 900, so a point recorded at 850 is rejected.
		float _TotalTrackLengthWeHaveTraveled = DistanceUnscaled - SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.FindLengthFromHugoToStartOfActiveTracks(eDistanceType.RawDistance);
		if (m_RespawnDistanceUnscaled < _TotalTrackLengthWeHaveTraveled)
			return false;

		return true;
	}

	/// <summary>
	/// Uses the recorded point only when HasRespawnPoint accepts it. Otherwise it records the
	/// current distances with the origin as the point, then moves Hugo there.
	/// </summary>
	public void ResetToSpawnPoint()
	{
		if (!HasRespawnPoint())
		{
			TriggerRespawn(null);
		}
			
		SetToRespawnPoint();
	}

	/// <summary>
	/// Places a sphere marker named Respawn Point at the next respawn point; it does not move Hugo.
	/// </summary>
	public void Respawn()
	{
		GameObject _DebugMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		_DebugMarker.name = "Respawn Point";
		_DebugMarker.transform.position = GetNextRespawnPoint();
	}

	/// <summary>
	/// Searches ahead from the collision front plus m_RespawnMinimumDistance. With no respawn view
	/// found, it falls back to the first output connection of the current track.
	/// </summary>
	public Vector3 GetNextRespawnPoint()
	{
		RespawnTriggerTrackView view = null;
		TrackBuilder builder = SingletonMonoBehaviour<GameController>.Instance.ActiveTrackController.builder;
		if (TrackBuilderTools.FindNextRespawn(builder, GetHugoCollisionFront() + new Vector3(0, 0, m_RespawnMinimumDistance), out view))
		{
			return view.GetRespawnPoint();
		}
		return builder.current.trackInstance.outputConnections[0].transform.position;
	}

	/// <summary>
	/// Resets lane items and track particles, puts all lane positions at the point and restores the
	/// distances recorded with it, so the score resumes from there.
	/// </summary>
	void SetToRespawnPoint()
	{
		SingletonMonoBehaviour<GameController>.Instance.ResetLaneItemsNextFixedUpdate();
		SingletonMonoBehaviour<TrackParticleMgr>.Instance.StopAllParticles();

		ClearLaneChange();

		ClearControlStates();

		m_InterpolatedLanePosition = m_NextLanePosition = m_CurrentLanePosition = m_RespawnPoint;
		m_Distance = m_RespawnDistanceScaled;
		m_DistanceUnscaled = m_RespawnDistanceUnscaled;

		SetInitialPositionAndRotation(m_RespawnPoint, Quaternion.identity);
		SingletonMonoBehaviour<FollowManager>.Instance.ResetMovement();

		m_HugoAnimationManager.Stop();
		PlayAnimationInstant("Cycle");
	}

	#endregion

	#region METRICS

	MetricStatFloat m_MetricDistance;

	/// <summary>
	/// Sends a Results event with a game count, the run time in whole seconds, the distance metric
	/// and the HUD's own values.
	/// </summary>
	public void ResultMetrics()
	{
		Dictionary<string, string> _Parameters = new Dictionary<string, string>();
		_Parameters.Add("Game", "1");
		_Parameters.Add("Time", ((int)SingletonMonoBehaviour<StatsController>.Instance.runTime).ToString());
		m_MetricDistance.Metric(_Parameters);
		UISingletonScreen<HUDEndlessPage>.Instance.SendMetrics(_Parameters);
		MetricsManager.LogEventWithParameters("Results", _Parameters, false);
	}

	/// <summary>
	/// Creates a new distance metric for each run; NewGame and the end of the tutorial call it.
	/// </summary>
	public void StartMetrics()
	{
		m_MetricDistance = new MetricStatFloat("Distance");
	}

	#endregion

	void TrollCopterState(bool lState, bool lLarge)
	{
		if (m_Trolley != null)
			m_Trolley.TrollCopterState(lState, lLarge);
	}

	public const float kMaxRespawnDistanceUnscaled = 200f;
	bool m_InvincibilityHit = false;

	/// <summary>
	/// Added to the mission level in CurrentScoreMultiplier.
	/// </summary>
	ObscuredInt m_sessionScoreBoost = 0;
	public bool SessionScoreBoostActive
	{
		get
		{
			return m_sessionScoreBoost > 0;
		}
	}

	public void AddTokens(int lCount, bool lCheckForUnlocks)
	{
	}

    public void IncrementSessionScoreMultiplier(int inc)
    {
		m_sessionScoreBoost += inc;
    }

    public void ResetSessionScoreMultipler()
    {
        m_sessionScoreBoost = 0;
    }

	public delegate void ActionCallback(eAction lAction);
	public delegate void BasicCallback();

	ActionCallback m_ActionCallback = null;
	public ActionCallback CharacterActionCallback
	{
		get { return m_ActionCallback; }
		set { m_ActionCallback = value; }
	}

	/// <summary>
	/// Notifies the action callback chain, which Start has joined with the sound handler.
	/// </summary>
	public void DoAction(eAction lAction)
	{
		if (m_ActionCallback != null)
			m_ActionCallback(lAction);
	}

	/// <summary>
	/// Trolley is used in normal play and OnFoot in the boss.
	/// </summary>
	public eAnimationPrefix GameAnimationPrefix{    get { return eAnimationPrefix.Trolley; }    }

	public eAnimationPrefix BossAnimationPrefix{    get { return eAnimationPrefix.OnFoot; }    }

	public enum eBoostState
	{
		None,
		StartBoost,
		RocketBoost
	}

	public enum eFlyingState
	{
		None,
		TakeOff,
		Flying,
		Landing
	}

	public enum eState
	{
		Stopped,
		Running,
		Boss,
		Respawn,
		Damaged,
		Animation
	}

	/// <summary>
	/// The control states as numbers: off (0), normal (1) and inverted (2), as the base class
	/// orders them.
	/// </summary>
	public static class ControlStates
	{
		public const int Off = (int)eControlState.Off;
		public const int Normal = (int)eControlState.Normal;
		public const int Invert = (int)eControlState.Invert;
		// Controls live again, waiting for the player's swipe.
		public const int Anticipation = Normal;
	}

	/// <summary>
	/// Hides the base property with an int version, so the ControlStates constants can be assigned;
	/// values are cast straight to and from eControlState.
	/// </summary>
	public new int ControlState
	{
		get { return (int)base.ControlState; }
		set { base.ControlState = (eControlState)value; }
	}

	/// <summary>
	/// Sweeps the collision shape (ducking or standing) along this frame's movement and raises
	/// enter and exit events for what it touched; the walkable track (layer 10) only counts as
	/// track contact.
	/// </summary>
	void UpdateCollisionObsticle()
	{
		// The swept shape follows the duck state.
		Transform lShape = GetDuckingState ? m_CC_DuckTransform : m_CC_StandTransform;
		Vector3 lMovement = m_HugoCollisionTransform.position - m_OldCollisionTransform;
		Vector3 lDirection = lMovement.sqrMagnitude > 0.0f ? lMovement.normalized : Vector3.forward;
		// The start is moved back by the movement, so the sweep covers the path from the last
		// physics step to now plus the collision distance ahead. With no movement, the direction
		// is forward.
		Vector3 lOrigin = lShape.position - lMovement;
		// ~(1 << gameObject.layer) leaves out only this object's own layer.
		RaycastHit[] lHits = Physics.SphereCastAll(lOrigin, m_CC_Radius, lDirection, lMovement.magnitude + m_CurrentControlSettings.m_CC_Distance, ~(1 << gameObject.layer));
		UpdateNearMiss(lHits, lOrigin, lDirection, lMovement.magnitude + m_CurrentControlSettings.m_CC_Distance);
		CollisionsSystem(lHits, 10);
	}

	/// <summary>
	/// Near misses: beside the collision sweep, a sphere of the near-miss radius is swept the same
	/// way at the near-miss distance to each side (not toward the lane being changed to). An
	/// obstacle it comes to and the runner does not (a closed lane aside) counts once while it stays
	/// beside: its points go to the score as the distance's do, and the near-miss panel shows.
	/// </summary>
	void UpdateNearMiss(RaycastHit[] lHits, Vector3 lOrigin, Vector3 lDirection, float lLength)
	{
		List<Collider> lBeside = new List<Collider>();
		// Side -1 is to the left and 1 to the right.
		for (int lSide = -1; lSide <= 1; lSide += 2)
		{
			if (m_LaneChanging && !m_CancelLaneChange && lSide == (m_IsChangingLanesLeft ? -1 : 1))
				continue;

			foreach (RaycastHit lHit in Physics.SphereCastAll(lOrigin + Vector3.right * (lSide * m_NearMissDistance), m_NearMissRadius, lDirection, lLength, 2048))
			{
				Collider lObstacle = lHit.collider;
				if (lObstacle.CompareTag("ObstacleLaneClosed") || lBeside.Contains(lObstacle))
					continue;

				lBeside.Add(lObstacle);
				// Counts only obstacles that are newly beside Hugo this frame and not also hit
				// head-on.
				if (!m_NearMissColliders.Contains(lObstacle) && !System.Array.Exists(lHits, h => h.collider == lObstacle))
				{
					++m_NearMisses;
					UISingletonScreen<HUDEndlessPage>.Instance.AddScoreMultiplier(m_NearMissPoints);
					SingletonMonoBehaviour<UI>.Instance.NearMissCallback();
				}
			}
		}
		// Replacing the list means an obstacle that stays beside Hugo counts once, and counts
		// again only after it leaves and returns.
		m_NearMissColliders = lBeside;
	}
}
