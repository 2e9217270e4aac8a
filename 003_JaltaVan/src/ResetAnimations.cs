/*
 * Puts the animations under this object back to their start: every tween is rewound and stopped,
 * and every legacy animation is stopped at its first frame. UI calls DoReset on each panel's
 * ResetAnimations before the panel is shown again.
 */
using UnityEngine;

public class ResetAnimations : MonoBehaviour
{
    public void DoReset()
    {
        UITweener[] lTweens = GetComponentsInChildren<UITweener>(true);
        for (int i = 0; i < lTweens.Length; i++)
        {
            lTweens[i].ResetToBeginning();
            lTweens[i].enabled = false;
        }

        Animation[] lAnimations = GetComponentsInChildren<Animation>(true);
        for (int i = 0; i < lAnimations.Length; i++)
        {
            lAnimations[i].Rewind();
            lAnimations[i].Sample();
            lAnimations[i].Stop();
        }
    }
}
