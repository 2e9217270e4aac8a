/*
 * Tracks two readiness signals: each handler sets its own flag and calls TryInitialise, which
 * returns early until both are set. Start destroys the component. Initialise adds a disabled
 * FuzzEveryplayTest and a debug-menu entry that toggles its enabled flag.
 */
using UnityEngine;

public class FuzzyEveryplayHelper : MonoBehaviour
{
	// LOGIN
	bool m_EveryplayReady;
	bool m_PerformanceDetectorReady;

	FuzzEveryplayTest m_TestGUI;

	void Start()
	{
		Destroy(this);
	}

	void OnPerformanceDetectionComplete ()
	{
		Debug.Log("[Everyplay] Performance Detection complete ");
		m_PerformanceDetectorReady = true;
		TryInitialise();

	}

	void OnEveryplayReady (bool enabled)
	{
		Debug.Log("[Everyplay] Everyplay Ready");
		m_EveryplayReady = enabled;
		TryInitialise();
	}
	

	void TryInitialise()
	{
		if(m_EveryplayReady == false || m_PerformanceDetectorReady == false)
		{
			return;
		}
	}

	void Initialise()
	{
		// create the test GUI. 
		m_TestGUI = gameObject.AddComponent<FuzzEveryplayTest>();
		m_TestGUI.enabled = false;

		MoonBug.AddFunction(-1, "Everyplay HUD", ToggleEveryplayHud);
	}

	void ToggleEveryplayHud()
	{
		m_TestGUI.enabled = !m_TestGUI.enabled;
	}
}
