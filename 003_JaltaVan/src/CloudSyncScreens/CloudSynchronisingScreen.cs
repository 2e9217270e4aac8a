/*
 * Shows a splash screen while a cloud sync job runs, and hands control back to the game controller
 * when the job has finished. InitialiseWithState sets the job. ShowMenu starts it, stamps the
 * shown time and borrows a splash texture. Update advances the job while this is the top screen.
 * HideMenu returns the texture.
 */
using UnityEngine;
namespace CloudSyncScreens
{
    public class CloudSynchronisingScreen : UISingletonScreen<CloudSynchronisingScreen>
    {
        [SerializeField]
        protected UITexture m_SplashTexture;

        /// <summary>
        /// Real time at ShowMenu; Update keeps the screen up for more than one second from here.
        /// </summary>
        private float m_ShownTime;
        private ISyncJob m_SyncJob;

        protected override string m_ScreenName
        { 
            get { return "CloudSynchronising"; } 
        }

        /// <summary>
        /// Must be called before ShowMenu, which calls GetType and Start on the job.
        /// </summary>
        public void InitialiseWithState(ISyncJob lJob)
        {
            m_SyncJob = lJob;
        }

        public override void ShowMenu()
        {
            base.ShowMenu();
            Debug.Log("Starting cloud sync state:" + m_SyncJob.GetType().Name );
            m_SyncJob.Start();
            m_ShownTime = Time.realtimeSinceStartup;
            // The texture borrowed here is returned in HideMenu.
            m_SplashTexture.mainTexture = SplashTextureManager.Instance.RequestTexture();
        }

        public override void HideMenu()
        {
            SplashTextureManager.Instance.ReturnTexture(m_SplashTexture.mainTexture);
            base.HideMenu();
        }

        private void Update()
        {
            if ( IsScreenActive )
            {
                if ( m_SyncJob != null && UIScreen.TopScreen == this )
                {
                    // A false result from Update means the job is done. Clearing the field stops
                    // further updates and opens the exit check below.
                    if (!m_SyncJob.Update())
                    {
                        m_SyncJob = null;
                    }
                }

                // For example, if the job finishes 0.3 s after showing, EndCloudSync is not called
                // until more than 1.0 s has passed. This check is also made only while this screen
                // is on top.
                if (m_SyncJob == null && UIScreen.TopScreen == this && Time.realtimeSinceStartup - m_ShownTime > 1.0f)
                {
                    SingletonMonoBehaviour<GameController>.Instance.EndCloudSync();
                }
            }
        }

        /// <summary>
        /// The back button is swallowed, so the sync screen cannot be dismissed by the user.
        /// </summary>
        protected override void BackButton()
        {
            MoonBug.Log("Ignored back button in " + ScreenName);
        }
    }
}
