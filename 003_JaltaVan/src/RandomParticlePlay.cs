/*
 * Plays a particle system, with an optional sound, at random intervals of minPlayTime to
 * maxPlayTime seconds. On each enable, a roll against awakeChance may switch the whole object off
 * instead.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class RandomParticlePlay : MonoBehaviour, ValidationUtility.IValidatable
{
    public AudioPoolRandomClip playSfx;
    public AudioSource audioSource;

    private ParticleSystem particles;

    [Header("- Debug -")]
    [SerializeField]
    private float playTimeCountDown;

    [Range(0, 1)]
    public float awakeChance = 1;
    public float minPlayTime = 1;
    public float maxPlayTime = 5;

    // Use this for initialization
    void Awake()
    {
        particles = GetComponent<ParticleSystem>();
    }

    public void OnEnable()
    {
        // A failed roll deactivates the object, so Update stops until the object is enabled again
        // and rolls anew.
        if (awakeChance < Random.RandomRange(0.0f, 1.0f))
        {
            gameObject.SetActive(false);
        }
        else
        {
            playTimeCountDown = Random.RandomRange(minPlayTime, maxPlayTime);
        }
    }

	void Update ()
    {
        playTimeCountDown -= Time.deltaTime;
        if (playTimeCountDown < 0)
        {
            playTimeCountDown = Random.RandomRange(minPlayTime, maxPlayTime);
            // Plays child particle systems too; RunValidation requires that none of them plays on
            // awake.
            particles.Play(true);

            if (playSfx != null)
            {
                playSfx.PlayClip(audioSource);
            }
        }
	}

    public void RunValidation()
    {
        // The search includes inactive children and this object's own system.
        ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>(true);
        for (int i = 0; i < ps.Length; i++)
        {
            if (ps[i].playOnAwake)
            {
                throw new ValidationException("Expected particle systems to be played manually, not on awake! " + name, gameObject);
            }
        }
    }
}
