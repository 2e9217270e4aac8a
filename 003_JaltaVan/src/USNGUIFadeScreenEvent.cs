/*
 * Fades the screen during a cutscene by setting the alpha of a shared flash panel from a curve,
 * tinted with a chosen colour. Setup shows the panel and colours its sprite only when no panel is
 * cached. Fire, process and undo call it first. End and undo hide the panel and drop the
 * reference, so the next call shows it again.
 */
using UnityEngine;
using JaltaVan;

[USequencerFriendlyName("NGUI Fade Screen")]
[USequencerEvent("BrivaRo/NGUI Fade Screen")]
public class USNGUIFadeScreenEvent : USEventBase
{
	public UILayer uiLayer;
	/// <summary>
	/// The default curve reaches full opacity at 1, holds there until 3 and is clear again at 4.
	/// </summary>
	public AnimationCurve fadeCurve = new AnimationCurve(new Keyframe[] { new Keyframe( 0, 0 ), new Keyframe( 1, 1 ), new Keyframe( 3, 1 ), new Keyframe( 4, 0 ) } );
	public Color fadeColour = Color.black;
	
	float 	currentCurveSampleTime;
	
	UIPanel m_FadePanel;
	
	public static	Texture2D		texture	=	null;

	//	Event Methods
	
	public override void FireEvent()
	{
		if ( Application.isPlaying )
		{
			Setup();
		
			m_FadePanel.alpha = 0.0f;
		}
	}
	
	//	We need to interpolate.
	public override void ProcessEvent(float deltaTime)
	{
		if ( Application.isPlaying )
		{
			Setup();
		
			// The argument is used as the position on the curve, not added to a running total.
			currentCurveSampleTime = deltaTime;
			
			float	value	= fadeCurve.Evaluate( currentCurveSampleTime );
			// Clamps to 0..1, so a curve value of 1.3 gives alpha 1 and -0.2 gives alpha 0.
			value	= Mathf.Min( Mathf.Max( 0.0f, value ), 1.0f );
	
			m_FadePanel.alpha = value;
		}
	}
	
	//	Reset the event back to its initial state.
	public override void EndEvent()
	{
		if ( Application.isPlaying )
		{
			UI.Instance.DisplayPanel( "CutsceneFlash", false );
			
			m_FadePanel		=	null;
		}
	}
	
	public override void StopEvent()
	{
		UndoEvent();
	}
	
	public override void UndoEvent()
	{
		if ( Application.isPlaying )
		{
			Setup();
		
			// Alpha is zeroed before the panel is hidden, so it starts clear the next time it is
			// shown.
			currentCurveSampleTime	=	 0;
			m_FadePanel.alpha		=	0.0f;
			
			UI.Instance.DisplayPanel( "CutsceneFlash", false );
			
			m_FadePanel				=	null;
		}
	}
		
	void Setup()
	{
		if ( m_FadePanel == null )
		{
			m_FadePanel = UI.Instance.DisplayPanel( "CutsceneFlash", true );
			
			var fadeSprite = UI.Instance.GetSprite("ManagedSprite CutsceneFlash");
			
			fadeSprite.color	=	fadeColour;
		
		}
	}
}
