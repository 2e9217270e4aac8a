/*
 * Returns the localized text of one randomly chosen hint identifier; an empty list makes the index
 * throw.
 */
using UnityEngine;

public class HintManager : SingletonMonoBehaviour<HintManager>
{
    [SerializeField]
    [UILocalisation]
    string[] hintIdentifiers;

    public string GetHint()
    {
        return SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(hintIdentifiers[Random.Range(0, hintIdentifiers.Length)]);
    }
}
