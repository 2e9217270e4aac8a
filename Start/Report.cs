// What the start prints as it happens: the sign-in to the server, each change of the game's
// state, each screen shown or hidden, the download screen's progress as it changes (at most once a
// second until it is done), and the run's distance, score and coins once a second.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Report
{
    string m_Session;
    GameController m_Game;
    readonly Dictionary<UIScreen, bool> m_Shown = new Dictionary<UIScreen, bool>();
    float m_NextFigures;
    string m_Download;

    static void Print(string lText)
    {
        Console.WriteLine("[Start] Frame " + Time.frameCount + ": " + lText);
    }

    public void AfterFrame()
    {
        EvneDor.AuthenticatedSelnoRelter lClient = EvneDor.SelnoRelterManager.Instance == null ? null : EvneDor.SelnoRelterManager.Instance.GetSelnoRelter();
        if (lClient != null && lClient.Session != null && lClient.Session.SessionId != m_Session)
        {
            m_Session = lClient.Session.SessionId;
            Print("signed in to the server, session " + m_Session);
        }

        if (m_Game == null && GameController.Instance != null)
        {
            m_Game = GameController.Instance;
            Print("state " + m_Game.state);
            m_Game.OnDidBeginState += (pOld, pNew) => Print("state " + pOld + " -> " + pNew);
        }

        foreach (UIScreen lScreen in Screens())
        {
            bool lWasShown;
            m_Shown.TryGetValue(lScreen, out lWasShown);
            if (lScreen.IsScreenActive != lWasShown)
            {
                m_Shown[lScreen] = lScreen.IsScreenActive;
                Print((lScreen.IsScreenActive ? "shown " : "hidden ") + lScreen.GetType().Name);
            }
        }

        DownloadScreen lDownloadScreen = DownloadScreen.Instance;
        if (lDownloadScreen != null && lDownloadScreen.IsScreenActive)
        {
            float lProgress = lDownloadScreen.GetComponentInChildren<ClippedProgressBar>(true).value;
            string lDownload = "download " + (lProgress * 100).ToString("f0") + "%";
            if (lDownload != m_Download && (Time.time >= m_NextFigures || lProgress >= 1f))
            {
                m_Download = lDownload;
                m_NextFigures = Time.time + 1f;
                Print(lDownload);
            }
        }

        if (m_Game != null && (m_Game.state == GameController.State.Endless || m_Game.state == GameController.State.Boss) && Time.time >= m_NextFigures)
        {
            m_NextFigures = Time.time + 1f;
            HUDEndlessPage lHud = HUDEndlessPage.Instance;
            Print(string.Format("distance {0:f0}, score {1}, coins {2}", HugoController.Instance.Distance, lHud.Score, lHud.Coins));
        }
    }

    static IEnumerable<UIScreen> Screens()
    {
        GameObject lRoot = GameObject.Find("UI Root");
        return lRoot == null ? new UIScreen[0] : lRoot.GetComponentsInChildren<UIScreen>(true);
    }

    /// <summary>Each visible screen with the texts of its active labels and text meshes.</summary>
    public static void PrintScreens()
    {
        foreach (UIScreen lScreen in Screens().Where(s => s.IsScreenActive))
        {
            Console.WriteLine("[Start]   " + lScreen.GetType().Name + ": " + string.Join(" | ", Texts(lScreen).Where(t => !string.IsNullOrEmpty(t))));
        }
    }

    /// <summary>The texts a screen shows: its active labels and text meshes.</summary>
    public static IEnumerable<string> Texts(UIScreen lScreen)
    {
        return lScreen.GetComponentsInChildren<UILabel>().Select(l => l.text).Concat(lScreen.GetComponentsInChildren<TextMesh>().Select(m => m.text));
    }
}
