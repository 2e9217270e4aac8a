/*
 * Turns a ResMan path into a Resources-style path by removing any file extension and putting the
 * theme name in front.
 */
namespace ResourceMan
{
	public class FileEntry
	{
		string _extension;

		public FileEntry(string resManPath, string themeName)
		{
			this.resManPath = resManPath;

			//is there an extension on the original resman id?
			int lPeriod = resManPath.LastIndexOf('.');
			// A period before the last '/' belongs to a folder name and is ignored, so "a.b/c"
			// gives "theme/a.b/c", while "ui/btn.prefab" gives "theme/ui/btn".
			if (lPeriod < resManPath.LastIndexOf('/'))
			{
				lPeriod = -1;
			}
			string lPath;
			if (lPeriod == -1)
			{
				lPath = resManPath;
				extension = "";
			}
			else
			{
				lPath = resManPath.Substring(0, lPeriod);
				extension = resManPath.Substring(lPeriod);
			}

			resourcesPath = themeName + '/' + lPath;
		}

		public string resManPath { get; private set; }
		public string resourcesPath { get; private set; }
		string extension { set { _extension = value; } }
	}
}
