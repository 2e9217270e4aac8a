// The player's hand: an actions file holds one action a line, "<frame> <action>", done before
// that frame runs ('#' starts a comment):
//   click <object name or path>   presses a button as a touch would ("[N]" after it: the N-th
//                                 of several of that name)
//   call <Class>.<Method> [arg]   what a button's onClick set in the scene does: that method of
//                                 the scene's instance of the class, with UIButton.current set
//   swipe left|right|up|down, tap, doubletap   touches on the screen, over the next frames
//   back                          the device's back key
//   pause, resume                 the app losing and regaining focus
//   screens                       prints each visible screen with the texts of its labels
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Host;

public class Actions
{
    readonly List<KeyValuePair<int, string>> m_Lines = new List<KeyValuePair<int, string>>();
    readonly Dictionary<int, List<Touch>> m_Touches = new Dictionary<int, List<Touch>>();

    public static Actions Read(string lPath)
    {
        Actions lActions = new Actions();
        foreach (string lLine in File.ReadAllLines(lPath))
        {
            string lText = lLine.Split('#')[0].Trim();
            if (lText.Length > 0)
            {
                string[] lParts = lText.Split(new[] { ' ' }, 2);
                lActions.m_Lines.Add(new KeyValuePair<int, string>(int.Parse(lParts[0]), lParts[1].Trim()));
            }
        }
        return lActions;
    }

    /// <summary>Does the actions due at the frame about to run, and sets its touches.</summary>
    public void BeforeFrame(int lFrame)
    {
        foreach (KeyValuePair<int, string> lLine in m_Lines.Where(l => l.Key == lFrame))
        {
            Console.WriteLine("[Start] Frame " + lFrame + ": " + lLine.Value);
            try
            {
                Do(lFrame, lLine.Value);
            }
            catch (Exception lException)
            {
                Debug.LogException(lException);
            }
        }
        List<Touch> lTouches;
        Engine.SetTouches(m_Touches.TryGetValue(lFrame, out lTouches) ? lTouches.ToArray() : new Touch[0]);
    }

    void Do(int lFrame, string lAction)
    {
        string[] lWords = lAction.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Vector2 lCentre = new Vector2(Screen.width / 2, Screen.height / 2);
        switch (lWords[0])
        {
            case "click":
                UICamera.Click(Find(lAction.Substring(6).Trim()));
                break;
            case "call":
                Call(lWords[1], lWords.Length > 2 ? lWords[2] : null);
                break;
            case "swipe":
                float lLength = Screen.height * 0.15f;
                Vector2 lEnd = lCentre + (lWords[1] == "left" ? new Vector2(-lLength, 0f) : lWords[1] == "right" ? new Vector2(lLength, 0f)
                    : lWords[1] == "up" ? new Vector2(0f, lLength) : new Vector2(0f, -lLength));
                Touch(lFrame, TouchPhase.Began, lCentre);
                Touch(lFrame + 1, TouchPhase.Moved, lEnd);
                Touch(lFrame + 2, TouchPhase.Ended, lEnd);
                break;
            case "tap":
                Touch(lFrame, TouchPhase.Began, lCentre);
                Touch(lFrame + 1, TouchPhase.Ended, lCentre);
                break;
            case "doubletap":
                Touch(lFrame, TouchPhase.Began, lCentre);
                Touch(lFrame + 1, TouchPhase.Ended, lCentre);
                Touch(lFrame + 2, TouchPhase.Began, lCentre);
                Touch(lFrame + 3, TouchPhase.Ended, lCentre);
                break;
            case "back":
                Engine.PressKey(KeyCode.Escape);
                break;
            case "pause":
                Engine.Focus(false);
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                Engine.Focus(true);
                break;
            case "screens":
                Report.PrintScreens();
                break;
            default:
                Debug.LogError("Unknown action: " + lAction);
                break;
        }
    }

    void Touch(int lFrame, TouchPhase lPhase, Vector2 lPosition)
    {
        if (!m_Touches.ContainsKey(lFrame))
        {
            m_Touches[lFrame] = new List<Touch>();
        }
        m_Touches[lFrame].Add(new Touch() { phase = lPhase, position = lPosition });
    }

    /// <summary>The active object of the scene with that name, or at that path below a root; "[N]"
    /// after it picks the N-th of several (rows made from one prefab), in the order they were made.</summary>
    static GameObject Find(string lName)
    {
        int lIndex = lName.EndsWith("]") ? lName.LastIndexOf('[') : -1;
        int lSkip = lIndex > 0 ? int.Parse(lName.Substring(lIndex + 1, lName.Length - lIndex - 2)) - 1 : 0;
        lName = lIndex > 0 ? lName.Substring(0, lIndex) : lName;
        foreach (Transform lTransform in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            string lPath = lTransform.name;
            for (Transform lParent = lTransform.parent; lParent != null; lParent = lParent.parent)
            {
                lPath = lParent.name + "/" + lPath;
            }
            if ((lTransform.name == lName || lPath == lName || lPath.EndsWith("/" + lName)) && lSkip-- == 0)
            {
                return lTransform.gameObject;
            }
        }
        Debug.LogError("No active object " + lName);
        return null;
    }

    /// <summary>Runs Class.Method on the scene's instance of the class as a button's onClick would.</summary>
    public static void Call(string lTarget, string lArgument)
    {
        int lDot = lTarget.LastIndexOf('.');
        string lClass = lTarget.Substring(0, lDot);
        MonoBehaviour lInstance = GameObject.Find("UI Root").GetComponentsInChildren<MonoBehaviour>(true).Concat(UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            .FirstOrDefault(b => b.GetType().Name == lClass);
        if (lInstance == null)
        {
            Debug.LogError("No scene instance of " + lClass);
            return;
        }
        EventDelegate lDelegate = new EventDelegate(lInstance, lTarget.Substring(lDot + 1));
        if (lArgument != null)
        {
            MethodInfo lMethod = lInstance.GetType().GetMethod(lDelegate.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Type lParameter = lMethod.GetParameters()[0].ParameterType;
            lDelegate.parameters[0].value = lParameter.IsEnum ? Enum.Parse(lParameter, lArgument) : Convert.ChangeType(lArgument, lParameter, System.Globalization.CultureInfo.InvariantCulture);
        }
        UIButton.current = lInstance.GetComponent<UIButton>() ?? lInstance.GetComponentInChildren<UIButton>(true);
        try
        {
            lDelegate.Execute();
        }
        finally
        {
            UIButton.current = null;
        }
    }
}
