/*
 * Keeps the listed materials coloured with the track tint. It applies the current tint when it
 * registers and subscribes to OnTintChanged, then unsubscribes on disable. Because Material
 * references are assets, the colour changes for every renderer that shares them.
 */
using UnityEngine;

public class TrackTintMaterialUpdater : MonoBehaviour
{
	private bool m_IsRegistered = false;
	
	[SerializeField]
	private Material[] m_Materials = new Material[0];
	
	public void OnEnable()
	{
		// Both OnEnable and Start try to register, in case the tint manager did not exist yet at
		// OnEnable. m_IsRegistered stops a second subscription.
		TryRegister();
	}
	
	public void Start()
	{
		TryRegister();
	}
	
	private void TryRegister()
	{
		if(m_IsRegistered == false && SingletonMonoBehaviour<TrackTintMgr>.Instance != null)
		{			
			SetColour( SingletonMonoBehaviour<TrackTintMgr>.Instance.CurrentTint );
			SingletonMonoBehaviour<TrackTintMgr>.Instance.OnTintChanged += SetColour;
			m_IsRegistered = true;
		}
	}
	
	public void OnDisable()
	{
		if(m_IsRegistered == true)
		{
			SingletonMonoBehaviour<TrackTintMgr>.Instance.OnTintChanged -= SetColour;
			m_IsRegistered = false;
		}
	}
	
	private void SetColour(Color lCol)
	{
		for(int i = 0; i < m_Materials.Length; ++i)
		{
			m_Materials[i].color = lCol;
		}
	}
}
