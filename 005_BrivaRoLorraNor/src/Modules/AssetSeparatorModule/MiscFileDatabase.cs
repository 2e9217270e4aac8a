/*
 * Serializable list of texture and audio clip files, each recorded against its original project
 * asset with a name and a replacement resource path that may be null.
 */
using System.Collections.Generic;
using System;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	public enum MiscFileType
	{
		Texture,
		AudioClip,
	}

	[Serializable]
	public class MiscFileEntry
	{
		public string m_Name;
		public AssetFile m_OriginalFile;
		public string m_ReplacementResourcePath;	// can be null if its in project yet not to be replaced
		public MiscFileType m_FileType;
	}

	[Serializable]
	public class MiscFileDatabase
	{
		public List<MiscFileEntry> m_Files = new List<MiscFileEntry>();
	}
}
