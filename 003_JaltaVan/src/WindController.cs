/*
 * Drives a periodic wind displacement. Each frame it samples the strength curve at a scaled
 * running time and multiplies the result by a direction that blends between two vectors.
 * Game-state changes choose that direction: entering Endless blends from the current direction to
 * the game direction over one second, while MainMenu or Intro snaps to the menu direction at once.
 * Start subscribes through GameController.Instance, so that instance must already exist.
 */
using UnityEngine;

public class WindController : MonoBehaviour
{
	[SerializeField]
	private float windTimeScale = 0.4f;
	[SerializeField]
	private AnimationCurve windStrength = new AnimationCurve();
	[UnityEngine.Serialization.FormerlySerializedAs("windDirection")]
	[SerializeField]
	private Vector3 windDirectionGame = new Vector3(1.0f, -0.1f, 0.0f);
	[SerializeField]
	private Vector3 windDirectionMainMenu = new Vector3(-1.0f, 0.0f, 0.0f);
	
	private Vector3 startWindDirection;
	private Vector3 targetWindDirection;
	/// <summary>
	/// Blend factor from start to target direction, where 1 means fully at the target; Update adds
	/// one per second, so an animated change takes one second.
	/// </summary>
	private float windDirectionAnim = 1.0f;
	
	private float windTime;

	private Vector3 activeWindDirection
	{
		get
		{
			return Vector3.Lerp(this.startWindDirection, this.targetWindDirection, this.windDirectionAnim);
		}
	}

	private void Start()
	{
		GameController.Instance.OnDidBeginState += OnGameControllerBeginState;
	}
	
	private void OnGameControllerBeginState(GameController.State pOldState, GameController.State pNewState)
	{
		if (pNewState == GameController.State.Endless)
		{
			this.SetActiveWindDirection(this.windDirectionGame, true);
		}
		if (pNewState == GameController.State.MainMenu || pNewState == GameController.State.Intro)
		{
			this.SetActiveWindDirection(this.windDirectionMainMenu, false);
		}
	}
	
	private void SetActiveWindDirection(Vector3 pWindDirection, bool pAnimate)
	{
		if (pAnimate)
		{
			// Starting from the currently blended direction rather than the old target keeps the
			// wind continuous when a new change interrupts one still in progress.
			this.startWindDirection = this.activeWindDirection;
			this.targetWindDirection = pWindDirection;
			this.windDirectionAnim = 0.0f;
		}
		else
		{
			// With both ends equal, the blend factor no longer matters and the direction jumps
			// with no transition.
			this.startWindDirection = (this.targetWindDirection = pWindDirection);
			this.windDirectionAnim = 1.0f;
		}
	}
	
	private void Update()
	{
		// Clamped at 1 so the blend stops at the target instead of running past it.
		this.windDirectionAnim = Mathf.Clamp01(this.windDirectionAnim + Time.deltaTime);
		// windTime grows without limit, and the curve's wrap modes decide what Evaluate returns
		// past its last key; with a scale of 0.4, ten seconds of play samples the curve at time 4.
		this.windTime += Time.deltaTime * this.windTimeScale;
		float lStrength = this.windStrength.Evaluate(this.windTime);
		HugoCurvedWorldController.get.WindDisplacement = lStrength * this.activeWindDirection;
	}
}
