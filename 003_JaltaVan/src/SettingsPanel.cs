/*
 * Animates a settings row's on/off slider. SetToggle sets a target of 0 or 1. Update then moves
 * the slider toward that target by toggleSliderSpeed per second, stopping exactly at the target.
 */
using UnityEngine;

public class SettingsPanel : MonoBehaviour
{	
	public UILabel name;
	public UISprite icon;
	public UISprite iconSnug;
	public UISprite mainBG;

	// Toggle button vars
	[Header("-Toggle-")]
	public UIButton toggle;
	public UISlider toggleSlider;
	[SerializeField] private float toggleSliderSpeed;
	
	// Normal button vars
	[Header("-Button-")]
	public UIButton button;
	public UISprite tick;
	public UISprite buttonBG;
	public UILabel buttonText;
	
	private float _toggleTarget;
	private float _toggleValue;

	public void SetToggle(bool pActivated, bool pAnimate)
	{
		float tToggleTarget = pActivated ? 1 : 0;
		// An animated call with the same target is ignored, so a slide already under way is not
		// restarted. A non-animated call always snaps, even to the current state.
		if (tToggleTarget != _toggleTarget || !pAnimate)
		{
			_toggleTarget = tToggleTarget;
			if (pAnimate)
				_toggleValue = toggleSlider.value;
			else
				_toggleValue = toggleSlider.value = (pActivated ? 1 : 0);
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (_toggleValue < _toggleTarget)
		{
			// Unscaled time keeps the slide moving when Time.timeScale is zero. For example, at
			// speed 4 and 60 fps each frame adds about 0.067, so a full slide takes about 15
			// frames.
			_toggleValue += toggleSliderSpeed*Time.unscaledDeltaTime;
			if (_toggleValue > _toggleTarget)
			{
				// Clamping stops the overshoot that would make the next frame step back the other
				// way.
				_toggleValue = _toggleTarget;
			}
			
			toggleSlider.value = _toggleValue;
		}
		else if (_toggleValue > _toggleTarget)
		{
			_toggleValue -= toggleSliderSpeed*Time.unscaledDeltaTime;
			if (_toggleValue < _toggleTarget)
			{
				_toggleValue = _toggleTarget;
			}
			
			toggleSlider.value = _toggleValue;
		}
	}
}
