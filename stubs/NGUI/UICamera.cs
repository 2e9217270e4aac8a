// Stand-in for NGUI's UICamera: the UI's event source. Nothing is raycast; Click delivers a tap
// to an object the way the camera's input would, sending OnPress(true), OnPress(false) and OnClick
// (plus OnDoubleClick for a second tap on the same object within 0.35 s of real time).
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ControlScheme
    {
        Mouse,
        Touch,
        Controller,
    }

    /// <summary>The camera delivering the current event (the first enabled one in the scene).</summary>
    public static UICamera current;

    public static ControlScheme currentScheme = ControlScheme.Mouse;

    static GameObject s_LastClicked;
    static float s_LastClickTime = float.NegativeInfinity;

    /// <summary>Taps the object as a touch would: press, release and click, while it is active.</summary>
    public static void Click(GameObject go)
    {
        if (go == null || !go.activeInHierarchy)
        {
            return;
        }
        current = FindObjectOfType<UICamera>();
        currentScheme = ControlScheme.Touch;
        Notify(go, "OnPress", true);
        Notify(go, "OnPress", false);
        Notify(go, "OnClick", null);
        float lTime = RealTime.time;
        if (s_LastClicked == go && s_LastClickTime + 0.35f > lTime)
        {
            Notify(go, "OnDoubleClick", null);
            s_LastClicked = null;
        }
        else
        {
            s_LastClicked = go;
            s_LastClickTime = lTime;
        }
        current = null;
    }

    static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy)
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }
}
