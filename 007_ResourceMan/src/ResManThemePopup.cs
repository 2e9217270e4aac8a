using UnityEngine;

namespace ResourceMan
{
	/// <summary> Specialised Property attribute that stores the name of a theme.</summary>
	public class ResManThemePopup : PropertyAttribute
	{
		public ResManThemePopup()
		{
		}
	}
}
