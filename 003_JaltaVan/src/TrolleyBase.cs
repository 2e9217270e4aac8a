/*
 * Loads a trolley prefab from an asset bundle, builds it under this object and animates its wheels
 * and handle. ChangeTrolley starts an async load; OnTrollyLoadComplete keeps the prefab and either
 * builds it at once through CreateTrolley or leaves that to the caller's callback. CreateTrolley
 * instantiates the chassis, finds wheel and handle children and requests the material; only when
 * that material request finishes is Loaded set, which enables the LateUpdate animation. OnDestroy
 * and UnloadTrolley_Invoke release the bundle and the built objects.
 */
using UnityEngine;
using System.Collections.Generic;

using BrivaRo;
using BrivaRo.LorraNor;

public class TrolleyBase : MonoBehaviour 
{
	public delegate void TrolleyCallback(TrolleyBase lCharacter, bool lSuccess);

	protected float m_WheelRadius = 0.5f;
	protected List<Transform> m_Wheels;
	protected Transform m_Transform;
	protected Vector3 m_LastPosition;
	
	protected bool m_TrolleyOn;

	protected Transform m_TrolleyChassisTransform;

	protected Transform m_TrolleyHandleTransform;

	protected GameObject m_Trolley_HandleGO;
	protected GameObject m_Trolley_ChassisGO;
	protected GameObject m_Trolley_TrailGO;

	protected string m_CurrentTrolleyName = string.Empty;
	protected string m_LoadedTrolleyName = string.Empty;
	protected bool m_Loaded;
	/// <summary>
	/// Stays false between CreateTrolley and the material callback, so the trolley is built but not
	/// yet animated in that gap.
	/// </summary>
	public bool Loaded
	{
		get { return m_Loaded; }
	}

	/// <summary>
	/// Returns 1 once loaded, 0 with no pending prefab operation, otherwise that operation's
	/// progress; since CreateTrolley clears the operation, it reads 0 while the material is still
	/// loading.
	/// </summary>
	public float Progress
	{
		get
		{
			if (m_Loaded)
			{
				return 1;
			}

			if (m_AssetBundleLoadAssetOperation == null)
			{
				return 0;
			}

			return m_AssetBundleLoadAssetOperation.Progress();
		}
	}

	protected Vector3 m_FloorPosition;
	protected Vector3 m_FloorOffset;
	protected Vector3 m_UIFloorOffset;

	protected Material m_Material;
	
	/// <summary>
	/// Holds at most one pending callback, cleared after it fires.
	/// </summary>
	TrolleyCallback m_Callback;

	/// <summary>
	/// Holds the loaded prefab from OnTrollyLoadComplete until CreateTrolley instantiates it.
	/// </summary>
	GameObject m_AssetBundle;
	AssetBundleLoadAssetOperation m_AssetBundleLoadAssetOperation;
	
    public virtual void Awake()
    {
        m_Transform = transform;

		m_FloorOffset = Vector3.zero;
		// The UI offset sits 0.2 lower, at -0.9 on Y.
		m_FloorOffset.y = -0.7f;

		m_UIFloorOffset = m_FloorOffset;
		m_UIFloorOffset.y -= 0.2f;
    }

	public virtual void Start()
	{
	}

    protected virtual void LateUpdate()
    {
        if(m_Loaded == true)
        {
			UpdateWheels();

			if(m_TrolleyHandleTransform == null)
			{
				// The curve is sampled on level time and scaled to degrees about X, so a curve
				// value of 0.5 tilts the handle 19 degrees.
				if(m_Trolley_HandleGO != null) m_Trolley_HandleGO.transform.localRotation = Quaternion.Euler(SingletonMonoBehaviour<TrolleyManager>.Instance.m_TrolleyHandleCurve.Evaluate(Time.timeSinceLevelLoad) * 38f, 0, 0);
			}
			else
			{
				m_TrolleyHandleTransform.localRotation = Quaternion.Euler(SingletonMonoBehaviour<TrolleyManager>.Instance.m_TrolleyHandleCurve.Evaluate(Time.timeSinceLevelLoad) * 38f, 0, 0);
			}
        }
    }

    public virtual void OnDestroy()
    {
		Unload();
		UnloadTrolley_Invoke();
    }

	void Unload()
	{
		// Meshes and material are released only when the manager no longer names this trolley as
		// current; the spawned objects below are destroyed either way.
		if(m_LoadedTrolleyName != SingletonMonoBehaviour<TrolleyManager>.Instance.CurrentTrolleyName)
		{
			MeshFilter[] meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
			for (int i = 0; i < meshFilters.Length; i++)
			{
				if (meshFilters[i] != null && meshFilters[i].sharedMesh != null)
				{
					Resources.UnloadAsset(meshFilters[i].sharedMesh);
				}
			}

			if (m_Material != null)
			{
				Resources.UnloadAsset(m_Material.mainTexture);
				Resources.UnloadAsset(m_Material);
				m_Material = null;
			}
		}

 		if(m_Trolley_HandleGO != null)
		{
			Object.Destroy(m_Trolley_HandleGO);
			m_Trolley_HandleGO = null;
		}
		
		if(m_Trolley_ChassisGO != null)
		{
			Object.Destroy(m_Trolley_ChassisGO);
			m_Trolley_ChassisGO = null;
		}

		if (m_Trolley_TrailGO != null)
		{
			Object.Destroy(m_Trolley_TrailGO);
			m_Trolley_TrailGO = null;
		}
	}
	
	protected virtual void UpdateWheels()
	{
		// Rotates every non-null wheel 15 degrees about its local X each frame, whatever the
		// trolley's movement.
		if((m_Wheels == null) || (m_Wheels.Count == 0) || m_WheelRadius == 0)
		{
			return;
		}

        float length = 15f; //moving forward by default
		
		Vector3 vector = Vector3.zero;
		
		for(int i = 0; i < m_Wheels.Count; i++)
		{
			if(m_Wheels[i] != null)
			{
				vector.x = length;

				m_Wheels[i].Rotate(vector); 
			}
		}
		
		m_LastPosition = m_Transform.position;
	}
	
	public virtual void UpdateFloor()
	{
	}
	
	public virtual void ChangeTrolley(string lName, TrolleyCallback lCallback = null)
	{
		// A null callback leaves any earlier one in place, so it still fires on the next
		// completion.
		if (lCallback != null)
		{
			m_Callback = lCallback;
		}

		// Asking for the trolley already current starts no new load.
		if(m_CurrentTrolleyName != lName)
		{
			m_CurrentTrolleyName = lName;

			m_Loaded = false;
			string path = string.Format("Trolley/{0}", lName);
			m_AssetBundleLoadAssetOperation = SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetAsync(m_CurrentTrolleyName, "trolley", typeof(GameObject), 1, OnTrollyLoadComplete);
		}
	}
	
	protected void OnTrollyLoadComplete(AssetBundleLoadedArgs obj)
	{
		bool success = false;
		AssetBundleLoadAssetOperation operation = obj.operation as AssetBundleLoadAssetOperation;
		if (operation != null)
		{
			// A missing bundle logs the download error and releases the bundle; success stays
			// false.
			if (obj.loadedBundle == null)
			{
				string erZm = SingletonMonoBehaviour<AssetBundleManager>.Instance.GetDownloadError(obj.bundleName);
				Debug.LogError("OnTrollyLoadComplete = " + erZm);

				SingletonMonoBehaviour<AssetBundleManager>.Instance.UnloadAssetBundle(m_CurrentTrolleyName);
			}
			else
			{
				success = true;
				m_AssetBundle = operation.GetAsset<GameObject>();
				// With a callback set, building is left to the caller, who calls CreateTrolley
				// after a successful result.
				if (m_Callback == null)
				{
					CreateTrolley();
				}
			}
		}

		// Runs on every completion, success or not.
		DoCallback(success);
	}

	void DoCallback(bool lSuccess)
	{
		if (m_Callback != null)
		{
			m_Callback(this, lSuccess);

			m_Callback = null;
		}
	}
	
	public void CreateTrolley()
	{
		if(m_AssetBundle != null)
        {
			// Clears the previous trolley before building the new one.
			Unload();
		
            m_Trolley_ChassisGO = UnityEngine.Object.Instantiate(m_AssetBundle) as GameObject;
            // m_Transform now points at the chassis, so wheel updates record the chassis position.
            m_Transform = m_TrolleyChassisTransform = m_Trolley_ChassisGO.transform;

			SingletonMonoBehaviour<AssetBundleManager>.Instance.LoadAssetAsync(m_CurrentTrolleyName, "trolley", typeof(Material), -1, OnTrollyMaterialComplete);

            // InitTrolley and AddRotationScripts run before the material callback, which may clear
            // m_CurrentTrolleyName through UnloadTrolley_Invoke.
            InitTrolley();
			
			AddRotationScripts();

			m_AssetBundle = null;
			m_AssetBundleLoadAssetOperation = null;
		}
	}

	protected virtual void OnTrollyMaterialComplete(AssetBundleLoadedArgs obj)
	{
		AssetBundleLoadAssetOperation operation = obj.operation as AssetBundleLoadAssetOperation;
		if (operation != null)
		{
			if (obj.loadedBundle == null)
			{
				string erZm = SingletonMonoBehaviour<AssetBundleManager>.Instance.GetDownloadError(obj.bundleName);
				Debug.LogError("OnTrollyMaterialComplete = " + erZm);
				// Returning here leaves m_Loaded false, so the built trolley is never animated.
				return;
			}

			m_Material = operation.GetAsset<Material>();
			if (m_Material != null)
			{
				// Appending the time since startup gives each loaded material its own name.
				m_Material.name += " " + Time.realtimeSinceStartup.ToString();

				m_Material.SetTexture("_Cube", SingletonMonoBehaviour<TrolleyManager>.Instance.EnviromentCubemap);

				// Resets any earlier tint to white.
				m_Material.color = Color.white;
			}

			// Set even when no material asset was found.
			m_Loaded = true;
			
			m_LoadedTrolleyName = m_CurrentTrolleyName;

			this.InvokeFrameFF("UnloadTrolley_Invoke", 1);
		}
	}
	
	#region bundle
	public void UnloadTrolley_Invoke()
    {
		if (!string.IsNullOrEmpty(m_CurrentTrolleyName))
		{
			SingletonMonoBehaviour<AssetBundleManager>.Instance.UnloadAssetBundle(m_CurrentTrolleyName);
			// Clearing the name means a later ChangeTrolley with the same name starts a fresh
			// load.
			m_CurrentTrolleyName = string.Empty;
		}
	}
	#endregion
	
	public void TrolleyTint(Color lColor)
	{
		// Has no effect until the material has arrived.
		if (m_Material != null)
		{
			m_Material.color = lColor;
		}
	}

	protected void InitTrolley()
    {
		if (m_Trolley_ChassisGO != null)
		{
			Transform bone = m_Trolley_ChassisGO.transform;
			Generic.ObjectAttach(bone, transform);

			Generic.ForceLayer(m_Trolley_ChassisGO, gameObject.layer);

			Transform childTransform = null;
			m_Wheels = new List<Transform>();
			// Scans direct children only; "wheel" is matched case-sensitively, "handle" in any
			// case, and the last handle found wins.
			for(int i=0; i<bone.childCount; i++)
			{
				childTransform = bone.GetChild(i);
				if(childTransform != null)
				{
					if(childTransform.name.Contains("wheel"))
					{
						m_Wheels.Add(childTransform);
					}
					else if(childTransform.name.ToLower().Contains("handle"))
                    {
						m_Trolley_HandleGO = childTransform.gameObject;
                        m_TrolleyHandleTransform = m_Trolley_HandleGO.transform;
                    }
                }
            }

			if(m_Trolley_HandleGO != null && m_TrolleyHandleTransform != null)
			{
				Generic.ObjectAttach(m_TrolleyHandleTransform, transform);
				// The handle is attached to this transform like the chassis and placed at a fixed
				// local position.
				m_Trolley_HandleGO.transform.localPosition = new Vector3(0f, 0.4039968f, 0.09796799f);
			}

		}
	}


	void AddRotationScripts()
	{
        if (m_Trolley_ChassisGO != null)
        {
			Transform childTransform = null;
			Rotate rotate = null;
			for (int i = 0; i < SingletonMonoBehaviour<TrolleyManager>.Instance.RotationScriptDetails.Length; i++)
			{
				// Adds a Rotate component for each entry listed for this trolley, using the
				// entry's child path and speed; paths that are not found are skipped.
				if (SingletonMonoBehaviour<TrolleyManager>.Instance.RotationScriptDetails[i].m_Trolley == m_CurrentTrolleyName) {

					childTransform = m_Trolley_ChassisGO.transform.FindChild(SingletonMonoBehaviour<TrolleyManager>.Instance.RotationScriptDetails[i].m_Path);
					if (childTransform != null)
					{
						rotate = childTransform.gameObject.AddComponent<Rotate>() as Rotate;
						rotate.rotateSpeed = SingletonMonoBehaviour<TrolleyManager>.Instance.RotationScriptDetails[i].m_RotateSpeed;
					}
				}
			}
		}
	}

	public void FollowTransform(Transform lObject, Transform lBone)
    {
        if (lObject != null && lBone != null)
        {
			lObject.position = lBone.position;
			lObject.rotation = lBone.rotation;
			// Position and rotation are copied in world space, but scale is copied from the bone's
			// local scale.
			lObject.localScale = lBone.localScale;
        }
    }
}
