using UnityEngine;

using BrivaRo.LorraNor;

public class AssetBundleController : MonoBehaviour 
{
	// Hookup for inpsector testing later
	public bool m_LocalManifest = false;
	public int m_BundleVersion = 1;

	// DO NOT CALL AWAKE IN MONOBEHAVIOUR DURING MULTI SCENE TESTING
	public void Start () 
	{
		this.InvokeFrameFF("DelayInvoke",1);
	}

	/// Saves holding this worker until Netter is in it's new state
	private void DelayInvoke()
	{
		var op = SingletonMonoBehaviour<AssetBundleManager>.Instance.Initialize(AssetBundleManager.ServerType.testingAndDev,m_LocalManifest);
		if(op != null)
			StartCoroutine(op);
	}
}
