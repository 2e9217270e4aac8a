// Stand-in for the Heyzap ads SDK's entry point: no ad network is reached. It keeps the display
// listeners' reports and hands them over on the next frame, from an object of its own (reports
// still waiting when that object is gone are dropped with it).
using System.Collections.Generic;
using UnityEngine;

namespace Heyzap
{
    public class HeyzapAds : MonoBehaviour
    {
        public delegate void AdDisplayListener(string state, string tag);

        private static HeyzapAds s_Instance;
        private static readonly List<KeyValuePair<AdDisplayListener, string[]>> s_Pending = new List<KeyValuePair<AdDisplayListener, string[]>>();

        public static void Start(string publisherId, int options)
        {
            Dispatcher();
        }

        /// <summary>Reports the state for the tag to the listener on the next frame.</summary>
        internal static void Notify(AdDisplayListener listener, string state, string tag)
        {
            if (listener == null)
            {
                return;
            }
            Dispatcher();
            s_Pending.Add(new KeyValuePair<AdDisplayListener, string[]>(listener, new[] { state, tag }));
        }

        private static HeyzapAds Dispatcher()
        {
            if (s_Instance == null)
            {
                s_Pending.Clear();
                GameObject lObject = new GameObject("HeyzapAds");
                DontDestroyOnLoad(lObject);
                s_Instance = lObject.AddComponent<HeyzapAds>();
            }
            return s_Instance;
        }

        private void Update()
        {
            if (s_Pending.Count == 0)
            {
                return;
            }
            KeyValuePair<AdDisplayListener, string[]>[] lReports = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (KeyValuePair<AdDisplayListener, string[]> lReport in lReports)
            {
                lReport.Key(lReport.Value[0], lReport.Value[1]);
            }
        }
    }
}
