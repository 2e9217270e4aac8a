/*
 * Checks for broken setup. RunValidationCatchMultiple runs any number of IValidatable checks,
 * collects their ValidationExceptions and logs each one against its source object. The static
 * helpers scan a GameObject hierarchy, inactive children included, for empty meshes or missing
 * components. They throw one ValidationException listing every offender, so they can be used
 * inside RunValidation.
 */
#define MOONBUG
#define MOONBUG_ARTIST
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class ValidationUtility
{
    /// <summary>
    /// An object which can be validated. Could be implemented on a monobevahiour and validtae something in scene
    /// or manager and validate assets.
    /// </summary>
    public interface IValidatable 
    {
        /// <summary>
        /// Run the validation, throwing a ValidationException if it fails.
        /// </summary>
        void RunValidation();
    }
	
	/// <summary>
	/// Run validation, collecting exceptions and logging them.
	/// </summary>
    public static bool RunValidationCatchMultiple ( params IValidatable[] validatable ) 
    {
        // Every check runs before anything is logged, so one failure does not hide later ones;
        // exceptions of other types are not caught and end the loop.
        List<ValidationException> validationExceptions = new List<ValidationException>();
        
        for ( int i = 0; i < validatable.Length; i++ )
        {
            
            try
            {
                validatable[i].RunValidation();
            }
            catch (ValidationException exception)
            {
                validationExceptions.Add(exception);
            }
        }

        for ( int i = 0; i < validationExceptions.Count; i++ )
        {
            Debug.LogError("Validation Exception: " + validationExceptions[i].Message + "\n Source:" + validationExceptions[i].sourceObject.name, validationExceptions[i].sourceObject);
        }

        // True only when every check passed; an empty argument list also gives true.
        return validationExceptions.Count == 0;
    }
		
	public static void CheckMissingMeshes(GameObject pGameObj)
	{
		StringBuilder sb = new StringBuilder();
		int missingMeshCount = 0;
		
		//eg select "Art/Actor/HUD/Powerups/shoes/shoes_prefab" for an example
		
		MeshFilter[] meshFilters = pGameObj.GetComponentsInChildren<MeshFilter>(true);
		for(int i = 0;i < meshFilters.Length; ++i)
		{
			// A mesh with zero vertices counts as missing, just like an unassigned one.
			if(meshFilters[i].sharedMesh == null || meshFilters[i].sharedMesh.vertexCount == 0)
			{
				// Names are joined with a trailing comma and space, e.g. "body, hat, ".
				sb.Append(meshFilters[i].name + ", ");
				missingMeshCount++;
			}
		}
		
		SkinnedMeshRenderer[] skinnedMeshRenderers = pGameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		for(int i = 0;i < skinnedMeshRenderers.Length; ++i)
		{
			if(skinnedMeshRenderers[i].sharedMesh == null || skinnedMeshRenderers[i].sharedMesh.vertexCount == 0)
			{
				sb.Append(skinnedMeshRenderers[i].name + ", ");
				missingMeshCount++;
			}
		}
		
		if(missingMeshCount > 0)
		{
			UnityEngine.Object source = null;
			string displayName = null;
			if(source == null)
				source = pGameObj;
			if(string.IsNullOrEmpty(displayName))
				displayName = pGameObj.name;
			throw new ValidationException(string.Format("[Art] Missing meshes: {0} on model: {1}. This can occur when an FBX is re-exported and the layers in Lightwave have changed or been renamed. Missing Meshes:\n{2}", missingMeshCount, displayName, sb) ,source);
		}
	}
	
		
	//returns true, if pTarget is a descendant of pRoot.
    public static bool IsTransformDescendant(Transform pRoot, Transform pTarget)
    {
        // Depth-first search through children and their children. pRoot is not its own descendant,
        // so passing the same transform twice gives false.
        for(int i = 0; i < pRoot.childCount; ++i)
            {
                if(pRoot.GetChild(i) == pTarget) return true;

                if(IsTransformDescendant(pRoot.GetChild(i), pTarget)) return true;
            }

        return false;
    }

    /// <summary>
    /// Throws only when at least one GameObject in the hierarchy has a missing component.
    /// </summary>
    public static void CheckMissingMonobehvaiours(GameObject pGameObject)
    {
        List<string> missing = new List<string>();
        CalculateMissingMonobehvaiours(pGameObject, ref missing);

        if(missing.Count > 0)
        {
            StringBuilder list = new StringBuilder();

            for(int i = 0; i < missing.Count; ++i)
            {
                // Entries are numbered from zero with three digits, each on its own line, e.g. "
                // 000.Root".
                list.Append(" " + i.ToString("d3") + "." + missing[i] + "\n");
            }

            throw new ValidationException(string.Format("Found {0} missing components in GameObject: {1} All missing:{2}", missing.Count, pGameObject.name, list), pGameObject);
        }
    }

    /// <summary>
    /// Depth-first walk that adds a GameObject's name once if any of its components is null, which
    /// is how Unity reports a script it can no longer load; parents are listed before their
    /// children.
    /// </summary>
    public static void CalculateMissingMonobehvaiours ( GameObject pGameObject, ref List<string> pMissing)
    {
        int missingVal = 0;
        Component[] components = pGameObject.GetComponents<Component>();
        for(int i = 0; i < components.Length; ++i)
        {
            if(components[i] == null)
                missingVal++;
        }

        if(missingVal > 0)
        {
            pMissing.Add(pGameObject.name);
        }

        Transform transform = pGameObject.transform;
        for(int i = 0; i < transform.childCount; ++i)
        {
            CalculateMissingMonobehvaiours(transform.GetChild(i).gameObject, ref pMissing);
        }

    }
	
	
}
