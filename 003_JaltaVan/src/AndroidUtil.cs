/*
 * The Android activity the game runs in, for calls into Java.
 */
using UnityEngine;

public static class AndroidUtil
{
    private static AndroidJavaObject s_Activity;

    public static AndroidJavaObject Activity
    {
        get
        {
            if (s_Activity == null)
            {
                using (AndroidJavaClass lPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    s_Activity = lPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
            }
            return s_Activity;
        }
    }
}
