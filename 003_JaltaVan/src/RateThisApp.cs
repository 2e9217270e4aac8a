/*
 * Asks the player to rate the app until they have answered: each time the main menu opens or the
 * app resumes to it, the prompt callback runs unless the player has already rated (or declined),
 * which is remembered in the player prefs.
 */
using System;
using UnityEngine;

public static class RateThisApp
{
    private const string kRatedKey = "RateThisApp.UserHasRated";

    public static void OpenOrResume(Action lOnPrompt)
    {
        if (!PlayerPrefs.HasKey(kRatedKey) && lOnPrompt != null)
        {
            lOnPrompt();
        }
    }

    public static void UserHasRated()
    {
        PlayerPrefs.SetString(kRatedKey, "1");
        PlayerPrefs.Save();
    }
}
