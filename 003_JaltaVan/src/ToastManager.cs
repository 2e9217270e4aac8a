/*
 * Shows queued toast messages one at a time through a single toast panel. QueueToast appends to a
 * list. Update takes the oldest entry only in the main menu, Endless or Result states, at least a
 * second after the state began, and only when nothing is loading, paused or already showing.
 * ShowToast marks the toast active and starts its tween; when the tween finishes, ToastInstance
 * calls ToastAnimFinished, which hides the panel, clears the active state and runs the message's
 * callback.
 */
using System.Collections.Generic;

using UnityEngine;

public class ToastManager : SingletonMonoBehaviour<ToastManager> 
{
    [Header("~Setup~")]
    public GameObject m_gameToastPrefab;
    public float m_visibleTime = 3.0f; // Now managed by UI cor, here for reference

    [Header("~Sound~")]
    public AudioPoolClip m_toastIn;
    public AudioPoolClip m_toastOut;

    [Header("~Internal~")]
    [SerializeField] List<ToastMessageData> m_messageQueue;
    [SerializeField]
    private eToastType m_activeType;
    private ToastMessageData m_activeData;
    private System.Action m_activeCallback;

    [HideInInspector] public ToastInstance m_ToastInstance;


    // Use this for initialization
    public void Start () 
    {
        // Builds the single toast instance from the ToastMessage panel and recreates the queue,
        // dropping anything serialised into it.
        var Frontend = UI.Instance.GetPanel("ToastMessage");

        m_ToastInstance = new ToastInstance(Frontend.gameObject, ToastAnimFinished);
        m_messageQueue = new List<ToastMessageData>();
        m_activeType = eToastType.None;
    }

    public void QueueToast(ToastMessageData pData)
    {
        m_messageQueue.Add(pData);
    }

	// Update is called once per frame
	public void Update () 
    {
        if (SingletonMonoBehaviour<GameController>.Instance.isLoading)
        {
            return;
        }
        if (UISingletonScreen<PauseMenu>.Instance != null && UISingletonScreen<PauseMenu>.Instance.IsScreenActive)
        {
            return;
        }

        switch (SingletonMonoBehaviour<GameController>.Instance.state)
        {
            case GameController.State.MainMenu:
            case GameController.State.Endless:
            case GameController.State.Result:
                // Returns until the current state is at least a second old.
                if (SingletonMonoBehaviour<GameController>.Instance.gameStateAge < 1f) //wait a tad longer
                {
                    return;
                }
                break;
            default:
                return;
        }

        // Only one toast shows at a time; the next waits until ToastAnimFinished sets the type
        // back to None.
        if( m_activeType != eToastType.None  )
        {
            return;
        }

        if( m_messageQueue.Count > 0 )
        {
            var data = m_messageQueue[0];
            m_messageQueue.RemoveAt(0);
            ShowToast(data);
        }
	}


    private void ShowToast(ToastMessageData data)
    {
        // Every toast uses the Frontend type; any value other than None blocks the queue.
        var activeType = eToastType.Frontend;

        var activeToast = m_ToastInstance;
        activeToast.m_Toast.Set(data);

        m_activeCallback = data.onComplete;
        m_activeType = activeType;
        m_activeData = data;

        activeToast.m_Toast.Show();
        activeToast.m_Tween.PlayForward();
        activeToast.m_Tween.ResetToBeginning(); 
        activeToast.m_Root.SetActive(true);    //force ui on
    }

    //track the manager - don't trust the passed in object
    private ToastInstance GetActiveToast()
    {
        return m_ToastInstance;
    }

    void ToastAnimFinished()
    {
        //sometimes the out even comes after the game has activated/deactivated it preventing us from getting into this bit of code
        if (GetActiveToast().m_Toast.isAnimatingOut() == false)
        {
            //don't believe you - you haven't really animated out
            return;
        }

        GetActiveToast().m_Root.SetActive(false); //force ui off
        m_activeType = eToastType.None;

        // The active type is cleared before the callback runs, so a callback can queue another
        // toast, which shows on a later frame.
        if (m_activeCallback != null)
        {
            m_activeCallback();
        }
        m_activeCallback = null;
        m_activeData = null;
    }

    public void ClearAllToasts()
    {
        if( m_messageQueue != null )
        {
            m_messageQueue.Clear();
        }
    }

    /// <summary>
    /// Wraps the panel root, its first Toaster child (inactive ones included) and the first
    /// UITweener on that Toaster's first child; when the tween finishes it unloads textures and
    /// calls the manager's callback.
    /// </summary>
    public class ToastInstance
    {
        public GameObject m_Root;
        public Toaster m_Toast;
        public UITweener m_Tween;

        private EventDelegate.Callback m_FinishedCallback;
        public ToastInstance(GameObject pRoot, EventDelegate.Callback pFinishedCallback)
        {
            m_Root = pRoot;
            m_Toast = pRoot.GetComponentsInChildren<Toaster>(true)[0];
            pRoot.SetActive(false);  //hide the ui

            var tweeners = m_Toast.transform.GetChild(0).GetComponents<UITweener>();
            m_Tween = tweeners[0];
            m_Tween.AddOnFinished(OnFinished);

            m_FinishedCallback = pFinishedCallback;
        }

        private void OnFinished()
        {
            m_Toast.UnloadTextures();
            m_FinishedCallback();
        }
    }    

    public enum eToastType
    {
        /// <summary>
        /// None means no toast is showing.
        /// </summary>
        None = -1,

        Game,
        Frontend,
    }

}
