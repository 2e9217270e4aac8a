// Stand-in for NGUI's UIEventTrigger: executes its onDoubleClick list when its object is
// double-clicked, with 'current' pointing at it while the list runs.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
    /// <summary>The trigger whose list is running.</summary>
    public static UIEventTrigger current;

    public List<EventDelegate> onDoubleClick = new List<EventDelegate>();

    /// <summary>Sent by UICamera on a second click of the same object in quick succession.</summary>
    void OnDoubleClick()
    {
        if (current != null)
        {
            return;
        }
        current = this;
        EventDelegate.Execute(onDoubleClick);
        current = null;
    }
}
