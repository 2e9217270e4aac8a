/*
 * Connects the UILabel on the same GameObject to the localisation and style systems. Awake swaps
 * the label's bitmap font for LocalisationManager's shared reference font, unless that font is on
 * the do-not-override list. It also records the authored font size and rescales from it. OnEnable
 * then fills in the localised text, unless m_notLocalised is set, and applies the chosen
 * UIStyleManager style. The label is looked up lazily and cached, so SetID and ApplyStyle also
 * work when called before Awake.
 */
using UnityEngine;

public class UILocalisation : MonoBehaviour 
{
	[Header("Use localised font switching only")]
	[Tooltip("If this box is checked then the localisation ID will be ignored but the font in the UILabel for this GameObject will be swapped according to the rules in LocalisationManager")]
	public bool m_notLocalised = false;

	private UILabel m_Label = null;
	/// <summary>
	/// Captured once in Awake, after the font swap, so each rescale starts from the authored size
	/// rather than an already scaled one.
	/// </summary>
	private int m_OriginalSize = 0;

	public string m_Id = string.Empty;
	/// <summary>
	/// A negative index means no style, and ApplyStyle then does nothing.
	/// </summary>
	public int m_StyleIndex = -1;
	
	public void Awake()
	{
		GetLabel();

		if(m_Label != null)
		{
			//if the font is not on the do not override list they should reference the shared material
			if(System.Array.IndexOf(LocalisationManager.Instance.doNotOverride,m_Label.bitmapFont) == -1)
			{
				m_Label.bitmapFont = LocalisationManager.Instance.referenceFont;
			}
			m_OriginalSize = m_Label.fontSize;
			
			ResizeCheck();
		}
	}

	private void ResizeCheck()
	{
		int fontSize = LocalisationManager.Instance.GetScaledFontSize(m_OriginalSize);

        // A scaled size of 0 is treated as no result, and the authored size is kept.
        if (m_Label.fontSize != fontSize && fontSize != 0)
        {
            m_Label.fontSize = fontSize;
        }
	}

	public void SetID(string id)
	{
		m_Id = id;
		GetLabel();
		if(m_Label != null)
		{
			// The text is rebuilt on every call, so calling SetID with the current m_Id refreshes
			// it after a language change.
			m_Label.text = LocalisationManager.Instance.GetLocalisationComponent(id,m_Label);
		}
	}

	//Retrieve the localisation whenever this object is enabled in the hierarchy
	void OnEnable()
	{
		if(!m_notLocalised)
		{
			SetID(m_Id);
		}
		ApplyStyle();
	}

	//Apply a style from the style Manager
	public void ApplyStyle()
	{
		if (m_StyleIndex >= 0 && SingletonMonoBehaviour<UIStyleManager>.Instance != null)
		{
			GetLabel();
			if (m_Label != null)
			{
				UIStyleManager.UILabelStyleSettings style = SingletonMonoBehaviour<UIStyleManager>.Instance.m_LabelStyles[m_StyleIndex];

				m_Label.applyGradient = style.m_Gradient;

				// Only RGB is taken from the style or the debug colour, so the label's authored
				// alpha is kept.
				Color col = m_Label.color;
				if (SingletonMonoBehaviour<UIStyleManager>.Instance.m_Debug == true)
				{
					// In debug mode both gradient ends and the tint become magenta, whatever the
					// style says.
					m_Label.gradientTop = m_Label.gradientBottom = Color.magenta;
					col.r = m_Label.gradientBottom.r;
					col.g = m_Label.gradientBottom.g;
					col.b = m_Label.gradientBottom.b;
				}
				else
				{
					m_Label.gradientTop = style.m_GradientTop;
					m_Label.gradientBottom = style.m_GradientBottom;
					col.r = style.m_Tint.r;
					col.g = style.m_Tint.g;
					col.b = style.m_Tint.b;
				}
				m_Label.color = col;
				m_Label.effectColor = style.m_EffectColor;
			}
		}
	}

	void GetLabel()
	{
		if(m_Label == null)
		{
			m_Label = GetComponent<UILabel>();
		}
	}
}
