/*
 * Plays a random obstacle sound once the HugoController transform is predicted to reach this
 * object within targetTime seconds, during Endless play only. Distance is measured along world z,
 * and the play is latched until the component is re-enabled. Volume follows the time scale, fades
 * out once the object is behind, and drops to zero while the HugoController is Damaged.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PlaySFX : MonoBehaviour, ValidationUtility.IValidatable
{
	
	public AudioClip[] ObstacleSFX;	//This should technically be one clip, but keeps the system modular if we want to add SFX later.
	private Transform _transform;
	private AudioSource _audioSource;

	public bool loopingAudio = false;

	public float cutOffDistance = 30;
	private bool isHugoInRange = false;
	private float distance;
	
	[Range(0f, 1f)]
	public float chanceToPlay = 1f;

	private float time;
	public float targetTime;

	public PerformanceDetector.PerformanceLevel minimumPerformance = PerformanceDetector.PerformanceLevel.HIGH;

	void Awake()
	{
		// Unity defers Destroy, so the rest of Awake still runs this frame.
		if (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel < minimumPerformance)
		{
			Destroy(this);
		}

		_transform = transform;

		//Unity randomly stops identifying this component right and gets nulls.
		if (gameObject.GetComponent<AudioSource>() == null)
		{
			AudioSource[] audioArray = gameObject.GetComponentsInChildren<AudioSource>(true);

			if(audioArray.Length > 0)
			{
				_audioSource = audioArray[0];
			}
			else
			{
				if (ObstacleSFX.Length == 0)
				{
					enabled = false;
				}
			}
		}
		else
		{
			_audioSource = gameObject.GetComponent<AudioSource>();
		}
	}
	void OnEnable()
	{
		isHugoInRange = false;

		//Shut up the object.
		_audioSource.Stop();	
		_audioSource.volume = 1;
	}

	void Update () 
	{ 
		if (SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.Endless)
			return;

		distance = _transform.position.z - SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransform.position.z;

		// Estimated seconds until arrival; it stops being refreshed once the sound has played.
		if (!isHugoInRange)
			time = distance / SingletonMonoBehaviour<HugoController>.Instance.CurrentVelocity;

		if (distance < 0)
		{
			//Fading cutoff
			_audioSource.volume = Mathf.Lerp(1, 0, distance / -cutOffDistance) * Time.timeScale;
		}

		if (time <= targetTime  && !isHugoInRange)
		{
			PlayObstacleSFX();
			isHugoInRange = true;
		}

		// Runs after the fade, so Damaged overrides it, and at distance zero or above the volume
		// resets to the full time-scaled level.
		if (SingletonMonoBehaviour<HugoController>.Instance.HugoState == HugoController.eState.Damaged)
		{
			_audioSource.volume = 0;
		}
		else if (distance >= 0)
		{
			_audioSource.volume = Time.timeScale;
		}
	}

	void PlayObstacleSFX ()
	{
		float rand = Random.Range(0.0f, 1.0f);

		// Random.Range for floats includes 1, so a chanceToPlay of 1 plays every time; the int
		// overload below excludes its upper bound, so any clip index can be picked.
		if(rand <=  chanceToPlay )
		{
			_audioSource.clip = ObstacleSFX[Random.Range(0, ObstacleSFX.Length)];

			if(!loopingAudio)
			{
				_audioSource.loop = false;
				_audioSource.PlayOneShot(_audioSource.clip);
			}
			else
			{
				_audioSource.loop = true;
				_audioSource.Play();
			}
		}
	}

	public void RunValidation()
	{
		if (ObstacleSFX != null && ObstacleSFX.Length > 0)
		{
			// check for null stuff
			for( int i = 0; i < ObstacleSFX.Length; ++i )
			{
				if( ObstacleSFX[i] == null )
				{
					throw new ValidationException( "Expected non-null SFX in ObstaclesSFX for:" + name, this.gameObject, null );
				}
			}

			//Check for if the script doesn't play because there is no Audio Source attached to the object

			AudioSource[] audioArray = this.gameObject.GetComponentsInChildren<AudioSource>(true);

			if (audioArray.Length == 0)
			{
				throw new ValidationException(this.name + " has sounds but no audio source on CarraigeMesh!", this.gameObject, null);
			}
		}
	}
}
