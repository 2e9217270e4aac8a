/*
 * Pins a legacy Animation clip to a time worked out from the z distance between this object and
 * the HugoController's collision front, so the clip reaches a chosen time when Hugo reaches the
 * obstacle. Awake caches the clip and builds an EventTimeline from the serialized events. Start
 * looks up the HugoController singleton and turns debug mode off when one exists. OnEnable stops
 * the clip, resets the timeline and picks the intersect time. Each frame, Update turns distance
 * and velocity into a normalised time, locks the clip there and moves the event timeline to the
 * matching clip time.
 */
using UnityEngine;
using UnityEngine.Events;
using EventTimelines;

public class AnimatedTrackObstacle : MonoBehaviour, ValidationUtility.IValidatable
{
    //-------------------------------------------------
    [SerializeField][Header("Setup")] private Animation m_TargetAnimation;
    [SerializeField]private string m_ClipName;
    /// <summary>
    /// When set, OnEnable replaces m_ClipIntersectHugoTime with a random time between zero and the
    /// clip length.
    /// </summary>
    [SerializeField] [Tooltip("Overrides Clip Intersect Hugo Time.")][Header("Hugo Intersection")]bool m_RandomizeIntersect;
    /// <summary>
    /// Clip time, in seconds, that lines up with Hugo reaching the intersection point; OnEnable
    /// wraps it by the clip length.
    /// </summary>
    [SerializeField][Tooltip("Overridden by Randomize Intersect.")]private float m_ClipIntersectHugoTime;
    
    
    /// <summary>
    /// Added to this transform's z to give the point Hugo's distance is measured from.
    /// </summary>
    [SerializeField] private float m_IntersectHugoOffset;
    /// <summary>
    /// These events are handed to the EventTimeline in Awake; FormerlySerializedAs keeps data saved
    /// under the name m_Events.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("m_Events")][SerializeField]private EventData[] m_AnimationEvents;
    [Tooltip("At hugo's minimum speed, how fast should the animation play.")]
    [SerializeField] private float m_AnimationSpeedScaleMin = 1.0f;
    [Tooltip("At hugo's max speed - at what speed should the animation play")]
    [SerializeField] private float m_AnimationSpeedScaleMax = 1.5f;
    [Tooltip("If 0 it will always animate")]
    [SerializeField] private float m_AnimateRange = 120f;


    /// <summary>
    /// Start clears this whenever a HugoController instance exists, so the debug fields below are
    /// only read without one.
    /// </summary>
    [SerializeField][Header("Debug - Used if no HugoController")]private bool m_DebugMode;
    [SerializeField] private Transform m_DebugDummyHugoTransform;
    [SerializeField] private float m_DebugMinSpeed = 16.0f;
    [SerializeField] private float m_DebugMaxSpeed = 34.0f;
    [SerializeField] private float m_DebugTargetSpeed = 16.0f;
 
  
    //-------------------------------------------------
    private Transform m_Transform;
    private AnimationClip m_Clip;
    private HugoController m_Hugo;
    private EventTimeline m_EventTimeline;


    //-------------------------------------------------
    public void Awake()
    {
        m_Transform=this.transform;
        // RunValidation reports a missing clip ahead of time; Awake uses the result straight away
        // for its wrap mode and length.
        m_Clip = m_TargetAnimation.GetClip(m_ClipName);
        // The timeline gets the clip's wrap mode and length, so event times share the clip-time
        // seconds passed to UpdateTime.
        m_EventTimeline = new EventTimeline(m_AnimationEvents, m_Clip.wrapMode, m_Clip.length);
    }

    //-------------------------------------------------
    public void Start()
    {
        m_Hugo = SingletonMonoBehaviour<HugoController>.Instance;
        if(m_Hugo != null)
            m_DebugMode = false;
    }

    //-------------------------------------------------
    public void OnEnable()
    {
        // Stopping and resetting makes a re-enabled obstacle start with no running clip and an
        // unfired event timeline.
        m_TargetAnimation.Stop();
        m_EventTimeline.Reset();
        if(m_RandomizeIntersect){
            m_ClipIntersectHugoTime = Random.Range(0f,m_Clip.length);
        }
        // Wraps long values into the clip, e.g. 5 s on a 2 s clip becomes 1 s; C# % keeps the
        // sign, so negative values stay negative.
        m_ClipIntersectHugoTime = m_ClipIntersectHugoTime % m_Clip.length;
    }

    //-------------------------------------------------
    public void OnDisable()
    {

    }

    //-------------------------------------------------
    private void Update()
    {
        // Dont rely just on the m_DebugMode value as we created the hugo controller on awake and if that's run after this component
        // we should not be in m_DebugMode
        if(m_DebugMode || (m_Hugo != null && SingletonMonoBehaviour<GameController>.Instance.isTrackIntitialised)) {
            // How far away are we?
            var distance = GetHugoPosZ()-(m_Transform.position.z + m_IntersectHugoOffset);
			// Distance is positive once Hugo's front is past the intersection point; a range of 0
			// skips the range test entirely.
			if( m_AnimateRange == 0.0f || Mathf.Abs( distance ) < m_AnimateRange )
			{
	            var velocity = GetHugoVelocity();
	            // What is our velocity based animation speed offset - 0.0 ... 1.0f
	            var animSpeedPercentage = (velocity-GetHugoMinVelocity())/(GetHugoMaxVelocity()-GetHugoMinVelocity());
	            // LerpUnclamped lets speeds outside min..max extrapolate: with the debug speeds 16
	            // and 34, velocity 25 gives percentage 0.5 and scale 1.25 from 1.0 and 1.5.
	            var animSpeedScale = Mathf.LerpUnclamped(m_AnimationSpeedScaleMin, m_AnimationSpeedScaleMax, animSpeedPercentage);
	
	            // Both values end up as divisors below, so near-zero values skip the frame and
	            // leave the clip at its last time.
	            if(!Mathf.Approximately(velocity, 0.0f) && !Mathf.Approximately(animSpeedScale, 0.0f)) {
					// Our distance to hugo is modified by our speed - faster animations make less distance per second and
					// slower ones more
	                var animTimeToHugoDistance = velocity * (m_ClipIntersectHugoTime / animSpeedScale);
	
	                // How far away from hugo will we travel during one clip playback
	                var animLengthToHugoDistance = velocity * (m_Clip.length / animSpeedScale);
	
	                // With velocity 20, scale 1, clip length 2 and intersect time 0.5: offset 10,
	                // span 40, so distance -10 gives 0 and distance 0 gives 0.25, which is 0.5 s
	                // into the clip as Hugo arrives. Results outside 0..1 are passed on unchanged.
	                var animNormalisedTime = (distance+animTimeToHugoDistance)/animLengthToHugoDistance;
	                SetAnimationNormalisedTime(m_TargetAnimation, m_ClipName, animNormalisedTime);
	                // Converts the normalised time back to seconds so events fire at the same
	                // point the clip is showing.
	                m_EventTimeline.UpdateTime(m_Clip.length * animNormalisedTime);
	            }
	        }
	        else
	        {
	        	// Out of range, the timeline is reset so its events can fire again on the next
	        	// approach.
	        	m_EventTimeline.Reset();
	        }
        }
    }

    //-------------------------------------------------
    public float GetHugoPosZ()
    {
        // Every getter here switches on the same m_DebugMode flag, so position and speeds always
        // come from one source.
        return m_DebugMode ? m_DebugDummyHugoTransform.position.z : m_Hugo.GetHugoCollisionFront().z;
    }

    //-------------------------------------------------
    public float GetHugoVelocity()
    {
        return m_DebugMode ? m_DebugTargetSpeed : m_Hugo.TargetVelocity;
    }

    //-------------------------------------------------
    public float GetHugoMinVelocity()
    {
        return m_DebugMode ? m_DebugMinSpeed : m_Hugo.MinVelocity;
    }

    //-------------------------------------------------
    public float GetHugoMaxVelocity()
    {
        return m_DebugMode ? m_DebugMaxSpeed : m_Hugo.MaxVelocity;
    }

    //-------------------------------------------------
    private void SetAnimationNormalisedTime(Animation lAnimation, string lClipName, float lNormalisedTime)
    {
        // Lock the animation on this time - if its free running then some collisions can
        // disrupt this lock animation forcing it to free run again
        m_TargetAnimation[m_ClipName].normalizedTime = lNormalisedTime;
        // Speed 0 holds the clip at the set normalised time, and Play makes sure the state is
        // sampled at it.
        m_TargetAnimation[m_ClipName].speed = 0;
        m_TargetAnimation.Play(m_ClipName);
    }

    //--------------------------------------------------
    public void RunValidation()
    {
        // A ValidationException is thrown only when an animation is assigned but lacks the named
        // clip; a missing animation passes this check.
        if( m_TargetAnimation != null && m_TargetAnimation.GetClip(m_ClipName)==null ) {
            throw new ValidationException("AnimatedTrackObstacle component expected LoopingAnimation: "+m_ClipName+" on animation:" + m_TargetAnimation.name, gameObject );
        }
    }

}
