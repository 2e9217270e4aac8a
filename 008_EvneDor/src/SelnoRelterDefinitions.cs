using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif
namespace EvneDor
{
	[System.Serializable]
	public class SelnoRelterDefinitions : ScriptableObject
	{
		public const string RESOURCE_DIR_LEGACY = "Assets/BrivaRo/Scripts/EvneDor/Resources";
		public const string RESOURCE_DIR = "Assets/SelnoRel/Resources";
		public const string ASSET_NAME = "SelnoRelterDefinitions";
		public const string EDITOR_FULL_PATH = RESOURCE_DIR + "/" + ASSET_NAME + ".asset";
		public const string EDITOR_FULL_LEGACY_PATH = RESOURCE_DIR_LEGACY + "/" + ASSET_NAME + ".asset";

		[SerializeField]
		internal SelnoRelter[] SelnoRelters;

		[System.Serializable]
		internal class SelnoRelter
		{
			public string Name;
			public string[] DevSeedAddresses;
			public string[] LiveSeedAddresses;
			public BasicSelnoRelter.Options Options;

			[HideInInspector]
			public AuthenticatedSelnoRelter m_SelnoRelter;

			public void Init(SelnoRelterManager lManager, string lClientVersion, string lClientBuildType, bool lEncryptTraffic, bool lIsDev)
			{
				List<string> lSeeds = new List<string>();
				lSeeds.AddRange(lIsDev ? DevSeedAddresses : LiveSeedAddresses);
				m_SelnoRelter = new AuthenticatedSelnoRelter(lSeeds, Options);

				m_SelnoRelter.ClientBuildType = lClientBuildType;
				m_SelnoRelter.ClientVersion = lClientVersion;
				m_SelnoRelter.EncryptionEnabled = lEncryptTraffic;
			}
		}
	}
}// namespace
