// Stand-in for NGUI's UIButton: when clicked while enabled it executes its onClick list, with
// 'current' pointing at it while the list runs.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    /// <summary>The button whose onClick list is running.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>
    /// Enabled, and its collider (if it has one) enabled too. Turning it off disables the collider,
    /// or the button itself when it has none.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            if (!enabled)
            {
                return false;
            }
            Collider lCollider = GetComponent<Collider>();
            if (lCollider != null)
            {
                return lCollider.enabled;
            }
            Collider2D lCollider2D = GetComponent<Collider2D>();
            if (lCollider2D != null)
            {
                return lCollider2D.enabled;
            }
            return true;
        }
        set
        {
            if (isEnabled == value)
            {
                return;
            }
            Collider lCollider = GetComponent<Collider>();
            Collider2D lCollider2D = GetComponent<Collider2D>();
            if (lCollider != null)
            {
                lCollider.enabled = value;
            }
            else if (lCollider2D != null)
            {
                lCollider2D.enabled = value;
            }
            else
            {
                enabled = value;
            }
        }
    }

    /// <summary>Sent by UICamera when the button is clicked.</summary>
    protected virtual void OnClick()
    {
        if (current == null && isEnabled)
        {
            current = this;
            EventDelegate.Execute(onClick);
            current = null;
        }
    }
}
