/*
 * Runs an event delegate assigned in the inspector when the object receives an OnDoubleClick
 * message; nothing happens if none is set.
 */
using UnityEngine;

public class DoubleClick : MonoBehaviour
{
	#region Variables ------------------>>>

    public EventDelegate DoubleClickResponse;

	#endregion <<<------------------- End Variables

	#region Unity Messages ------------------->>>

    void OnDoubleClick()
    {
        if ( DoubleClickResponse != null )
        {
            DoubleClickResponse.Execute();
        }
    }

	#endregion <<<---------------- End Unity Messages
}
