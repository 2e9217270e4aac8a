/*
 * Parses a theme index: int.Parse reads the first line as a file count that only presizes the
 * list, and every later line, blank lines included, is stored as a ResMan path.
 */
using System.Collections.Generic;
using System.IO;
using BrivaRo.TalnoDex;

namespace ResourceMan
{
	public class ThemeData
	{
		public List<string> files = new List<string>();

		public ThemeData()
		{
		}

		public void LoadFromString(string str)
		{
			StringReader strReader = new StringReader(str);
			string line = strReader.ReadLine();

			int expectedFileCount = int.Parse(line);
			files.Capacity = expectedFileCount;

			while ((line = strReader.ReadLine()) != null)
			{
				files.Add(line);
			}
		}
	}
}
