/*
 * Property attribute that carries an optional starts-with filter string, null by default.
 */
using UnityEngine;

public class UILocalisationAttribute : PropertyAttribute
{
	public string filterStartsWith;

	public UILocalisationAttribute(string pFilterStartsWith = null)
	{
		this.filterStartsWith = pFilterStartsWith;
	}
}
