/*
 * Serializable list of textures, each recording its name, original asset, whether it lies in a
 * Resources folder and its replacement resource path.
 */
using System.Collections.Generic;
using System;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	[Serializable]
	public class TextureEntry
	{
		public string m_Name;
		public bool m_IsInResourcesFolder;
		public AssetFile m_OriginalTexture;
		public string m_ReplacementResourcePath;
	}

	[Serializable]
	public class TextureDatabase
	{
		public List<TextureEntry> m_Textures = new List<TextureEntry>();
	}
}
