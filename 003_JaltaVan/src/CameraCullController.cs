/*
 * Widens the camera's field of view to preCullFOV just before culling and restores the cached
 * value and matrices in OnWillRenderObject, only while overdraw is enabled. A flag records whether
 * the restore ran after the last pre-cull.
 */
using UnityEngine;

class CameraCullController : SingletonMonoBehaviour<CameraCullController> {

	public float PreCullFOV
	{
		set { preCullFOV = value; }
	}

	[SerializeField]
	private bool m_EnableOverdraw;
	private Camera m_MainCamera;
	private float _fovCache;

	/* public */
	public float preCullFOV = 179.0f;//179.0 = tgt fov, 110.0 is 100 deg fov
	private bool m_RenderObjectCalledSanity;

	public bool EnableOverdraw
	{
		set { m_EnableOverdraw = value; }
	}

	public void Start()
	{
		m_MainCamera = GetComponent<Camera>();
		// Starting true lets the first OnPreCull cache the camera's field of view unchanged.
		m_RenderObjectCalledSanity = true;
	}
	// Called after camera has finished culling
	public void OnWillRenderObject()
	{
		if (this.m_EnableOverdraw)
		{
			m_RenderObjectCalledSanity = true;
			m_MainCamera.fieldOfView = this._fovCache;
			m_MainCamera.ResetWorldToCameraMatrix();
			m_MainCamera.ResetProjectionMatrix();
		}
	}


	// Called before camera starts culling
	public void OnPreCull()
	{

		if (this.m_EnableOverdraw)
		{
			// If no restore ran since the last pre-cull, the camera still holds the widened value,
			// so the earlier cache is put back before caching again.
			if (!m_RenderObjectCalledSanity && m_MainCamera.fieldOfView == this.preCullFOV)
			{
				m_MainCamera.fieldOfView = this._fovCache;
			}
			this._fovCache = this.m_MainCamera.fieldOfView;
			m_MainCamera.fieldOfView = this.preCullFOV;
			m_RenderObjectCalledSanity = false;
		}
	}
}
