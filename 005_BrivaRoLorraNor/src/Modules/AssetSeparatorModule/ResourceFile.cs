/*
 * Database record pairing a resource path with flags; HasFlags is true when any of the given flags
 * is set, not only when all of them are.
 */
using System;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule
{
	[Serializable]
	public class ResourceFile
	{
		[Flags]
		public enum eFlags
		{
			IsGameObject = (1<<0),
			SeparatorExcluded = (1<<1),
		}

		public string m_ResourcePath;
		public eFlags m_Flags;

		public bool HasFlags(eFlags lTargetFlags)
		{
			return (m_Flags & lTargetFlags) != 0;
		}
	}
}
