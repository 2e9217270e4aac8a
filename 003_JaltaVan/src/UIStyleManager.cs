/*
 * Holds the shared table of label styles that UILocalisation.ApplyStyle reads by index, plus a
 * debug switch that overrides them all with magenta; it runs in edit mode and exposes the style
 * names for an editor drawer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class UIStyleManager : SingletonMonoBehaviour<UIStyleManager> {

	[Serializable]
	public class UILabelStyleSettings
	{
		public bool m_Gradient = false;	//do we want a gradient on this label?
		public string m_StyleName = string.Empty;
		public Color m_GradientTop = Color.white;
		public Color m_GradientBottom = Color.white;
		public Color m_Tint = Color.white;
		public Color m_EffectColor = Color.white;
	}
	public UILabelStyleSettings[] m_LabelStyles = null;

	// a list of strings to be used by the custom property drawer for the styles defined for labels
	public string[] StyleList
	{
		get
		{
			// Entry 0 is "No Style", so the name at position i+1 belongs to m_LabelStyles[i]; a
			// null style array throws here.
			List<string>styleList = new List<string>();
			styleList.Add("No Style");
			for (int i = 0; i < m_LabelStyles.Length; i++) 
			{
				styleList.Add(m_LabelStyles[i].m_StyleName);
			}

			return styleList.ToArray();
		}
	}

	public bool m_Debug = false;
	// Use this for initialization
	void Start () {
		// Start clears the debug switch, so a true set in the Inspector lasts only until Start
		// runs.
		m_Debug = false;
	}
}
