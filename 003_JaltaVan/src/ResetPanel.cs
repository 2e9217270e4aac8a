/*
 * Makes the panel this object draws in rebuild itself after its widgets were created, removed or
 * switched on and off, so the change shows at once.
 */
using UnityEngine;

public class ResetPanel : MonoBehaviour
{
    public void DoReset()
    {
        UIPanel lPanel = GetComponentInParent<UIPanel>();
        if (lPanel != null)
        {
            lPanel.Refresh();
            lPanel.SetDirty();
            lPanel.RebuildAllDrawCalls();
        }
    }
}
