/*
 * Lazily builds one shared holder of references to four scene singletons. They are fetched on the
 * first Get and returned unchanged on every later call; any one missing at that moment logs an
 * error but is still stored as null.
 */
using UnityEngine;

public class StaticTrackServiceProvider
{
    static StaticTrackServiceProvider m_Instance;
    public HugoController hugoController { get; private set; }
    public GameController gameController { get; private set; }
	public PickupManager pickupManager { get; private set; }
    public TrackParticleMgr trackParticleMgr { get; private set; }
    
	public static StaticTrackServiceProvider Get()
	{
		if (m_Instance == null)
		{
			m_Instance = new StaticTrackServiceProvider();
            m_Instance.GetServices();
		}
		else
		{
		}
		return m_Instance;
	}

    /// <summary>
    /// Runs once, from the first Get, so these singletons must already exist before anything first
    /// asks for the provider.
    /// </summary>
    void GetServices()
    {
		gameController = SingletonMonoBehaviour<GameController>.Instance;
		hugoController = SingletonMonoBehaviour<HugoController>.Instance;
		pickupManager  = SingletonMonoBehaviour<PickupManager>.Instance;
        trackParticleMgr = SingletonMonoBehaviour<TrackParticleMgr>.Instance;

        {
		  if(gameController == null) Debug.LogError("Expected gameController to be created by now");
		  if(hugoController == null) Debug.LogError("Expected hugoController to be created by now");
		  if(pickupManager == null) Debug.LogError("Expected pickupManager to be created by now");
                if (trackParticleMgr == null) Debug.LogError("Expected trackParticleManager to be created by now");
        }
    }
}
