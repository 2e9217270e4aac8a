/*
 * Represents one loaded theme. It maps each ResMan path in the theme data to a FileEntry that
 * holds the theme-prefixed Resources path, and it loads assets through the adapter it was given.
 * Synchronous and asynchronous loads share this lookup and return false for any path the theme
 * does not list.
 */
using System;
using System.Collections.Generic;
using BrivaRo.TalnoDex;
using UnityEngine;

namespace ResourceMan
{
	public class ThemeView
	{
		public ThemeView(string name, ThemeData data, IResourceAdapter resourcesAdapter)
		{
			this.name = name;
			this.resourcesAdapter = resourcesAdapter;
			this.files = new Dictionary<string, FileEntry>(data.files.Count);

			for (int i = 0; i < data.files.Count; i++)
			{
				FileEntry fileEntry = new FileEntry(data.files[i], name);
				// Dictionary.Add throws on a duplicate, so each line in the index must be a unique
				// path.
				this.files.Add(data.files[i], fileEntry);
			}
		}

		public string name { get; private set; }
		public IResourceAdapter resourcesAdapter { get; private set; }
		public Dictionary<string, FileEntry> files { get; private set; }

		public bool HasFile(string resManPath)
		{
			return files.ContainsKey(resManPath);
		}

		public bool TryLoadFileAsync(string resManPath, Type assetType, out IResourceAdapterRequest lRequest)
		{
			// An empty path makes this index throw IndexOutOfRangeException; the ResMan callers
			// shown filter out null and empty paths before calling.
			if (resManPath[0] == '/')
			{
				throw new Exception("Res man paths cannot start with '/' as it takes too long to sort. Strip folder slashes earlier. Path: " + resManPath);
			}

			FileEntry fileEntry;

			if (files.TryGetValue(resManPath, out fileEntry))
			{
				// The request is returned without checking that the asset exists; only the
				// synchronous load checks for null.
				lRequest = resourcesAdapter.LoadAsync(fileEntry.resourcesPath, assetType);
				return true;
			}

			lRequest = null;
			return false;
		}

		public bool TryLoadFile(string resManPath, Type assetType, out UnityEngine.Object obj)
		{
			if (resManPath[0] == '/')
			{
				throw new Exception("Res man paths cannot start with '/' as it takes too long to sort. Strip folder slashes earlier. Path: " + resManPath);
			}

			FileEntry fileEntry;

			if (files.TryGetValue(resManPath, out fileEntry))
			{
				obj = resourcesAdapter.Load(fileEntry.resourcesPath, assetType);

				// A listed path that loads as null means the index and the assets disagree, or the
				// requested type does not match, so this throws instead of returning false.
				if (obj == null)
				{
					throw new Exception("Asset was in ResMan file list, but returned null when loaded. Try \"ResMan->Refresh Asset Indexes\". \nAsset:" + fileEntry.resManPath + " in theme:" + this.name + ". Possibly expected type:" + assetType + " does not exist on object");
				}

				// Reads the static ResMan.Instance, so these checks follow the current global
				// instance, not the ResMan that holds this view.
				if( ResMan.Instance.debug)
				{
					DebugChecks(this.name, resManPath, obj);
				}

				return true;
			}

			obj = null;
			return false;
		}

		static void DebugChecks(string themeName, string resManPath, UnityEngine.Object obj)
		{
			// Flags an object whose exact runtime type is the base UnityEngine.Object as corrupt.
			if (obj.GetType() == typeof(UnityEngine.Object))
			{
				Debug.LogError(string.Format("[Resman] Corrupt asset found in theme: {0} when loading: {1} ", themeName, resManPath),obj);
			} 

			if (obj is GameObject)
			{
				List<string> lMissing = new List<string>();
				Util.CalculateMissingMonobehvaiours((GameObject)obj, ref lMissing);
				if (lMissing.Count > 0)
				{
					Debug.LogWarning(string.Format("[Resman] Asset has {0} missing MonoBehvaiours in theme: {1} loading asset: {2} ", lMissing.Count, themeName, resManPath),obj);
				}
			}
		}

	}
}
