using System.Text;
using UnityEngine;

namespace ResourceMan
{
	/// <summary> Specialised Property attribute that stores an asset in the inspector by ResMan path </summary>
	public class ResManAsset : PropertyAttribute
	{
		/// <summary>
		/// resManAsset("prefix", ".prefab","contains", new[] {"themeName1","themeName2"}, new[] {"themeNme1"})
		/// </summary>
		/// <param name="prefix">String with which the resman path must begin</param>
		/// <param name="suffix">String with which the resman path must end</param>
		/// <param name="contains">String the resman path must contain</param>
		/// <param name="includeThemes">If no null, the asset must exist in the themes listed within this list</param>
		/// <param name="excludeThemes">If not null, the assets must not exist within the themes listed within this list</param>
		public ResManAsset(
			string prefix = null,
			string suffix = ".prefab",
			string contains = null,
			string[] includeThemes = null,
			string[] excludeThemes = null)
		{
			this.prefix = prefix;
			this.suffix = suffix;
			this.contains = contains;
			this.includeThemes = includeThemes;
			this.excludeThemes = excludeThemes;
		}

		public string prefix { get; private set; }
		public string suffix { get; private set; }
		public string extension { get { return suffix; } set { suffix = value; } }
		public string contains { get; private set; }
		public string[] includeThemes { get; private set; }
		public string[] excludeThemes { get; private set; }

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("{");
			sb.Append("prefix: ");
			sb.Append(prefix);
			sb.Append(" suffix: ");
			sb.Append(suffix);
			sb.Append(" contains: ");
			sb.Append(contains);
			sb.Append(" includeThemes: ");

			if (includeThemes != null)
			{
				for (int i = 0; i < includeThemes.Length; i++)
				{
					sb.Append(includeThemes[i]);

					if (i < includeThemes.Length - 1)
					{
						sb.Append(", ");
					}
				}
			}

			sb.Append(" excludeThemes: ");

			if (excludeThemes != null)
			{
				for (int i = 0; i < excludeThemes.Length; i++)
				{
					sb.Append(excludeThemes[i]);

					if (i < excludeThemes.Length - 1)
					{
						sb.Append(", ");
					}
				}
			}

			sb.Append("}");

			return sb.ToString();
		}
	}
}
