/*
 * Chooses which trolley the TrolleyGame handler shows, using a cloud-saved user setting that falls
 * back to m_DefaultTrolley. BootTrolley and LoadTrolley both go through _ChangeTrolley, which
 * forwards to the handler only when the name differs from m_CurrentTrolley. Start subscribes to
 * cloud-data downloads, which re-run BootTrolley, and to tint changes, which recolour the handler.
 * The class also builds standalone UI trolleys, and MakeMeshWeighted turns a static mesh into a
 * single-bone skinned mesh.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using BrivaRo.LorraNor;


public class TrolleyManager : SingletonMonoBehaviour<TrolleyManager>
{
	/// <summary>
	/// Serialized entry pairing a trolley name and a path string with a per-axis rotation speed. It
	/// is exposed read-only through RotationScriptDetails.
	/// </summary>
	[Serializable]
	public class AddRotation
	{
		public string m_Trolley;
		public string m_Path;
		public Vector3 m_RotateSpeed;
	}
	public Transform m_TrolleyWindowTransform;
	public AnimationCurve m_TrolleyHandleCurve;
	public string m_DefaultTrolley;
	public Transform m_TrolleyFloorTransform;
	public Material m_ShadowMaterial;
	
	[SerializeField]
	private Cubemap m_EnviromentCubemap;
	[SerializeField]
	private AddRotation[] m_AddRotation;
	[SerializeField]
	private TrolleyGame m_TrolleyHandler;

	public string m_TrolleyChassisBone = string.Empty;

	/// <summary>
	/// Starts empty, so the first _ChangeTrolley call with any non-empty name always reaches the
	/// handler.
	/// </summary>
	private string m_CurrentTrolley = string.Empty;
	public TrolleyGame TrolleyHandler 
	{ 
		get { return m_TrolleyHandler; }
	}
	public Cubemap EnviromentCubemap
	{
		get { return m_EnviromentCubemap; }
	}

	public string CurrentTrolleyName
	{
		get { return m_CurrentTrolley; }
	}

	private string SavedTrolleyName
	{
		get
		{
			// Reading this getter can write. If the setting is missing, it saves m_DefaultTrolley
			// to the cloud setting before returning it.
			string lTrolleyName = "Outfit_Trolley";
			string lSettingTrolleyName = string.Empty;
			if (!User.Instance.GetSetting(lTrolleyName, out lSettingTrolleyName))
			{
				lSettingTrolleyName = m_DefaultTrolley;
				User.Instance.SetSettingCloud(lTrolleyName, lSettingTrolleyName);
			}
			return lSettingTrolleyName;
		}
	}

	public AddRotation[] RotationScriptDetails
	{
		get { return m_AddRotation; }
	}

	// Use this for initialization
	void Start()
	{
		User.Instance.OnCloudDataDownloaded += OnCloudDataDownloaded;
		User.Instance.OnResetCloudData += OnResetCloudData;

		TrackTintMgr.Instance.OnTintChanged += TintTrolley;
	}


	//Load The saved Trolley on startup. This is also the default when shop is launched. 

	public void BootTrolley(TrolleyBase.TrolleyCallback lCallback = null)
	{
		string lTrolleyName = SavedTrolleyName;

		// Check if the Trolley to load is loaded to the  bundle, else load default Trolley and save to user
		if (AssetBundleManager.Instance.GetLoadedState(lTrolleyName) == AssetBundleManager.LoadedState.Undownloaded)
		{
			lTrolleyName = m_DefaultTrolley;
			User.Instance.SetSettingCloud("Outfit_Trolley", lTrolleyName);
		}

		_ChangeTrolley(lTrolleyName, lCallback);
	}


	public void LoadTrolley(TrolleyBase.TrolleyCallback lCallback = null)
	{
		_ChangeTrolley(SavedTrolleyName, lCallback);
		// Runs even when _ChangeTrolley skipped the swap because the name was unchanged.
		m_TrolleyHandler.WorldTint();
	}


	private void _ChangeTrolley(string lName, TrolleyBase.TrolleyCallback lCallback)
	{
		// When the name already matches, nothing is reloaded and lCallback is not forwarded.
		if (m_CurrentTrolley != lName)
		{
			m_CurrentTrolley = lName;
			m_TrolleyHandler.ChangeTrolley(lName, lCallback);
		}
	}

	public TrolleyBase InitUITrolley(string lName, TrolleyBase.TrolleyCallback lCallback)
	{
		// Each call makes a new GameObject, and the caller owns the returned trolley.
		GameObject lObj = new GameObject();
		lObj.name = "UI Trolley";
		TrolleyBase lTrolley = lObj.AddComponent<TrolleyBase>();
		lTrolley.ChangeTrolley(lName, lCallback);
		
		return lTrolley;
	}

	public void ChangeTrolleyUpgrade(string lName, bool lUpgrade)
	{
	}

	private void MakeMeshWeighted(GameObject original, Transform lTransform, Material lMaterial, Transform lRootBoneTransform)
	{
		MeshFilter lMeshFilter = original.GetComponent<MeshFilter>();
		MeshRenderer lMeshRenderer = original.GetComponent<MeshRenderer>();

		Mesh lMesh = lMeshFilter.sharedMesh;
		Material lMaterial1 = lMeshRenderer.material;

		// Copies vertices, UVs, colours and triangles into a new mesh. Every vertex gets weight 1
		// on bone 0 with an identity bind pose, so the whole mesh follows lTransform rigidly.
		Mesh lNewMesh = new Mesh();
		lNewMesh.vertices = lMesh.vertices;
		lNewMesh.uv = lMesh.uv;
		lNewMesh.colors = lMesh.colors;
		lNewMesh.bindposes = new Matrix4x4[] { Matrix4x4.identity };

		BoneWeight[] weights = new BoneWeight[lMesh.vertexCount];

		for (int i = 0; i < weights.Length; i++)
		{
			weights[i].boneIndex0 = 0;
			weights[i].weight0 = 1f;
		}

		lNewMesh.boneWeights = weights;
		// Unity checks triangle indices against the current vertex count, so vertices must be
		// assigned first.
		lNewMesh.triangles = lMesh.triangles;
		Object.Destroy(lMeshFilter);
		Object.Destroy(lMeshRenderer);

		SkinnedMeshRenderer lSkinnedRenderer = original.AddComponent<SkinnedMeshRenderer>();
		lSkinnedRenderer.sharedMesh = lNewMesh;
		lSkinnedRenderer.receiveShadows = false;
		lSkinnedRenderer.updateWhenOffscreen = true;
		lSkinnedRenderer.rootBone = lRootBoneTransform;
		lSkinnedRenderer.material = lMaterial;
		lSkinnedRenderer.bones = new Transform[] { lTransform };
	}
	// -------------------------------------
	// Caller functions
	// -------------------------------------

	public void TintTrolley(Color lColor)
	{
		if (TrolleyHandler != null)
		{
			TrolleyHandler.TrolleyTint(lColor);
		}
	}

	public void OnCloudDataDownloaded()
	{
		// Cloud data may hold a different saved trolley, so BootTrolley re-reads it and swaps only
		// if the name changed.
		BootTrolley();
	}
	public void OnResetCloudData()
	{

	}

}
