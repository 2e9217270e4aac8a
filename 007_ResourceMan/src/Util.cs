/*
 * Walks a GameObject and all its descendants depth-first and adds the name of every object that
 * has a null component to the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ResourceMan
{
	class Util  
	{
		public static void CalculateMissingMonobehvaiours(GameObject pGameObject, ref List<string> pMissing)
		{
			int lMissingCount = 0;

			Component[] lComponents = pGameObject.GetComponents<Component>();

			foreach (Component lComponent in lComponents)
			{
				// A component whose script cannot be found comes back as null; each object's name
				// is added once, however many of its components are missing.
				if (lComponent == null)
				{
					lMissingCount++;
				}
			}

			if (lMissingCount > 0)
			{
				pMissing.Add(pGameObject.name);
			}
			
			//CALL RECURSIVELY ON CHILDREN
			Transform lTransform = pGameObject.transform;
			for (int i = 0; i < lTransform.childCount; i++)
			{
				CalculateMissingMonobehvaiours(lTransform.GetChild(i).gameObject, ref pMissing);
			}
		}
	}
}
