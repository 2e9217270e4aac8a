/*
 * Serializable records saying which mesh components of which prefabs take their meshes from
 * separate entries, stored in the database asset. MeshDatabase keeps its prefab records in a
 * dictionary for lookup by resource path and mirrors it into an array around serialization,
 * because Unity does not serialize dictionaries.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	[Serializable]
	public class MeshComponent
	{
		public int m_MeshEntryIndex;
		public string m_ComponentPath;
	}

	[Serializable]
	public class MeshGameObject
	{
		public string m_ResourcePath;
		public AssetFile m_ProjectFile;
		public List<MeshComponent> m_MeshFilterComponents = new List<MeshComponent>();
		public List<MeshComponent> m_SkinnedMeshComponents = new List<MeshComponent>();
	}

	[Serializable]
	public class MeshEntry
	{
		public string m_ReplacementMeshPath;	// resource path
		public string m_OriginalMeshComponentPath;
		public AssetFile m_OriginalFbx;
		public string m_MeshLayerName;
	}

	[Serializable]
	public class MeshDatabase : ISerializationCallbackReceiver
	{
		[SerializeField]
		private MeshGameObject[] m_MeshGameObjectsList;
		public List<MeshEntry> m_MeshEntries = new List<MeshEntry>();

		public Dictionary<string, MeshGameObject> MeshGameObjects { get; private set; }

		public MeshDatabase()
		{
			MeshGameObjects = new Dictionary<string, MeshGameObject>();
		}

		/// <summary>
		/// Rebuilds the lookup from the array after loading; a repeated m_ResourcePath makes
		/// Dictionary.Add throw, so each path may appear only once.
		/// </summary>
		public void OnAfterDeserialize()
		{
			MeshGameObjects = new Dictionary<string, MeshGameObject>();
			if(m_MeshGameObjectsList!=null) {
				for (int i = 0; i < m_MeshGameObjectsList.Length; i++) {
					MeshGameObjects.Add(m_MeshGameObjectsList[i].m_ResourcePath, m_MeshGameObjectsList[i]);
				}
			}
		}

		public void OnBeforeSerialize()
		{
			m_MeshGameObjectsList = MeshGameObjects.Values.ToArray();
		}
	}
}
