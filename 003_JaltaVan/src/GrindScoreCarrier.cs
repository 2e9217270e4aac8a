/*
 * Flying score label that starts at m_clone's position, gets one random push on its 2D rigidbody,
 * and after m_physicsTime seconds turns kinematic and stops responding to forces. SpotScore waits
 * one second, then tweens the label from where it is while scaling it and reversing its spin.
 * AnimCompleteCallback hands the object to the HUD's DestroyCarrier and rewinds the tweens;
 * ResetPhysics launches it again.
 */
using UnityEngine;

public class GrindScoreCarrier : MonoBehaviour
{
    public Vector2 m_minVelocity;
    public Vector2 m_maxVelocity;
    public float m_physicsTime;
    public Transform m_clone;
    public Transform m_target;
    public int m_score;

    private Vector2 _scratchVector;
    private float _rotationToZ;

    private Rigidbody2D _rigidBody;
    private TweenPosition _tweenPos;
    private TweenScale _tweenScale;
    private TweenRotation _tweenRotation;

    private float _timer;
    private UILabel _text;
    private bool _isReady;
    private bool _SpotScore;

    public void Awake()
    {
        // All of these components must sit on the same object, or Awake throws.
        _rigidBody = transform.GetComponent<Rigidbody2D>();
        _text = transform.GetComponent<UILabel>();

        _tweenPos = transform.GetComponent<TweenPosition>();
        _tweenPos.ResetToBeginning();
        _tweenPos.enabled = false;

        _tweenScale = transform.GetComponent<TweenScale>();
        _tweenScale.ResetToBeginning();
        _tweenScale.enabled = false;

        _tweenRotation = transform.GetComponent<TweenRotation>();
        _rotationToZ = _tweenRotation.to.z;
    }

    public void Start()
    {
        ResetPhysics();   
    }

    public void ResetPhysics()
    {
        _rigidBody.isKinematic = false;
        _rigidBody.velocity = Vector2.zero;
        _rigidBody.angularVelocity = 0f;
        _timer = m_physicsTime;

        ResetAnimations();
        // The position is copied from m_clone on every reset, so a reused carrier starts from the
        // clone's current spot.
        transform.localPosition = new Vector3(m_clone.transform.localPosition.x, m_clone.transform.localPosition.y, m_clone.transform.localPosition.z);
        ApplyForce();
        _isReady = true; 
    }

    private void ApplyForce()
    {
        _scratchVector.Set(Random.Range(m_minVelocity.x,m_maxVelocity.x),Random.Range(m_minVelocity.y,m_maxVelocity.y));
        _tweenRotation.to.z = _rotationToZ;
        if (_scratchVector.x > 0)
        {
            // The original rotation target is negated for a rightward launch, so the sign is
            // set from the direction.
            _tweenRotation.to.z = -_rotationToZ;
        }
        _rigidBody.AddForce(_scratchVector); 
    }

    public void Update()
    {
        if (_rigidBody != null && _isReady)
        {
            _timer -= Time.deltaTime;
            // The countdown uses scaled time.
            if (_timer < 0)
                _rigidBody.isKinematic = true;
        }
    }

    public void SpotScore()
    {
        _SpotScore = true;
        // Invoke uses scaled time, so the one-second wait stretches while the game is slowed.
        Invoke("FinishAnimation",1f);
    }

    public void ResetAnimations()
    {
        foreach (var t in gameObject.GetComponents<UITweener>())
        {
            t.ResetToBeginning();
            t.enabled = false;
        }
        var rotation = gameObject.GetComponent<TweenRotation>();
        // Rotation is enabled again after the rewind so that the label spins while it flies.
        rotation.enabled = true; 
    }

    public void FinishAnimation()
    {
        // The position tween starts from where the flight left the label.
        _tweenPos.SetStartToCurrentValue();
        _tweenPos.PlayForward();

        _tweenScale.PlayForward();

        _tweenRotation.PlayReverse();
    }

    public void AnimCompleteCallback()
    {
        HUDEndlessPage hud = UI.Instance.GetHUDEndlessPage;
        // The tweens are rewound after the handover, so a reused carrier starts from their
        // beginning.
        hud.DestroyCarrier(gameObject);
        ResetAnimations();
    }
}
