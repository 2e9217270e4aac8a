/*
 * Keeps a registry of loaded themes and resolves ResMan paths to Unity assets through them. When a
 * lookup uses a context, it searches the context's themes from last to first, so later themes
 * override earlier ones. Each theme is registered once, either by LoadThemeIndex, which reads an
 * index text asset through an adapter, or by LoadThemeFromData; either way it becomes a ThemeView
 * stored under its name. A lookup can name one theme, pass a Context, or use the Context on top of
 * a push/pop stack, which LoadObject needs to be non-empty. One static instance is kept, and in
 * the editor outside play mode the Instance getter creates it through an editor utility found by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BrivaRo.TalnoDex;

namespace ResourceMan
{
	public class ResMan
	{
		private static ResMan _Instance;

		public const string kThemeDataFileName = "index.txt";

		public bool debug { get; private set; }

		public static bool hasInstance
		{
			get { return _Instance != null; }
		}
		public static ResMan Instance
		{
			get
			{
				// In the editor outside play mode, the getter creates the instance on demand, and
				// it discards and recreates one made during a play session; in play mode or in a
				// player build it only returns the instance, which may be null.
				if (Application.isEditor)
				{
					if (!Application.isPlaying)
					{
						//in edit scene
						if (_Instance == null)
						{
							_EditorCreate();
						}
						else if (_Instance.initialisedByGame && !Application.isPlaying)
						{
							//_Instance was created in playMode but we are no longer in playmode
							//unset here ready for it to get set again below
							_Instance = null;
							_EditorCreate();
						}
					}
					else
					{
						//in play scene
						if (_Instance == null)
						{
							Debug.LogError("[ResMan] Attempting to access ResMan in game before it has been initialised by your game code.");
						}
					}
				}

				return _Instance;
			}
			set
			{
				_Instance = value;
			}
		}

		readonly Dictionary<string, ThemeView> loadedThemes = new Dictionary<string, ThemeView>();
		readonly Stack<Context> contextStack = new Stack<Context>();
		/// <summary>
		/// Records whether the constructor ran in play mode, so the Instance getter can detect an
		/// instance that outlived a play session.
		/// </summary>
		readonly bool initialisedByGame;

		public ResMan(bool pDebug)
		{
			Debug.Log("[ResMan] Initialised");
			initialisedByGame = Application.isPlaying;
			debug = pDebug;
		}

		/// <summary>
		/// Editor only RESMAN INITIALISATION.
		/// Create ResMan settings in your Editor folder. 
		/// e.g. MyResManHelper.cs
		/// [InitializeOnLoad]
		/// public class MyResManHelper
		/// {
		/// 	static MyResManHelper()
		/// 	{
		/// 		ResMan.Instance = new ResMan(false); // Sets the Instance property which is then accessible to the game.
		/// 	}
		/// }
		/// </summary>
		public static void _EditorCreate()
		{
			if (hasInstance)
			{
				// Throws instead of replacing, so any code clearing a stale instance must null it
				// first, as the Instance getter does.
				throw new Exception("[ResMan] Expected previous ResMan instance to be destroyed first");
			}

			_EditorInvokeUtillityMethod("_CreateFromResMan");
		}

		static void _EditorInvokeUtillityMethod(string pMethodName)
		{
			if(Application.isPlaying)
			{
				throw new Exception("[ResMan] Cannot run editor only functions while playing the game. They are not available on device");
			}
			
			// First throws InvalidOperationException when no loaded assembly name starts with
			// "BelriVoEditor"; if the utility type is not found, nothing is invoked.
			Assembly lResManEditorAssembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.FullName.StartsWith("BelriVoEditor"));

			Type util = lResManEditorAssembly.GetTypes().FirstOrDefault(t => t.FullName.Contains("ResManEditorUtility"));
			if (util != null)
			{
				MethodInfo lCreateFromResManExisting =
					util.GetMethod(pMethodName, BindingFlags.Static | BindingFlags.NonPublic);
				// The method is static, so it is invoked with no target and no arguments.
				lCreateFromResManExisting.Invoke(null, null);
			}
		}

		/// <summary>
		/// Pushes and pops must be paired; calling PopThemeContext on an empty stack throws, as
		/// Stack.Pop does.
		/// </summary>
		public void PushThemeContext(Context context)
		{
			contextStack.Push(context);
		}

		public void PopThemeContext()
		{
			contextStack.Pop();
		}

		public void LoadThemeIndex(string themeName, IResourceAdapter resourcesAdapter = null)
		{
			if (resourcesAdapter == null)
			{
				resourcesAdapter = new DefaultResourcesAdapter();
			}

			// Reuses FileEntry to build the index path, so "index.txt" becomes themeName +
			// "/index", without the extension.
			FileEntry fileEntry = new FileEntry(kThemeDataFileName, themeName);
			TextAsset index = (TextAsset)resourcesAdapter.Load(fileEntry.resourcesPath, typeof(TextAsset));
			if (index == null)
			{
				throw new Exception("[ResMan] Theme index not found:" + themeName + " at:" + fileEntry.resourcesPath);
			}

			ThemeData data = new ThemeData();

			data.LoadFromString(index.text);

			LoadThemeFromData(themeName, data, resourcesAdapter);
		}

		public void LoadThemeFromData(string themeName, ThemeData data, IResourceAdapter resourcesAdapter = null)
		{
			if (resourcesAdapter == null)
			{
				resourcesAdapter = new DefaultResourcesAdapter();
			}

			// A theme name can be loaded only once, and nothing here unloads it, so a second load
			// of the same name throws.
			if (loadedThemes.ContainsKey(themeName))
			{
				throw new Exception("[ResMan] ThemeData already loaded for theme: " + themeName);
			}

			ThemeView themeView = new ThemeView(themeName, data, resourcesAdapter);

			loadedThemes.Add(themeName, themeView);
		}

		public string[] GetListOfLoadedThemes()
		{
			string[] themes = new string[loadedThemes.Count];

			int index = 0;
			foreach (string t in loadedThemes.Keys)
			{
				themes[index++] = t;
			}

			return themes;
		}

		public bool TryGetLoadedThemeFiles(string pThemeName, out string[] pFileList)
		{
			ThemeView themeView;
			if (!loadedThemes.TryGetValue(pThemeName, out themeView))
			{
				pFileList = null;
				return false;
			}

			// Returns the original ResMan paths with their extensions, not the theme-prefixed
			// Resources paths.
			pFileList = themeView.files.Values.Select(fileEntry => fileEntry.resManPath).ToArray();
			return true;
		}

		public bool IsThemeLoaded(string theme)
		{
			return loadedThemes.ContainsKey(theme);
		}

		public bool HasFile(Context themeContext, string resManPath)
		{
			// Searches from the last theme to the first, so for "base.gold" the gold theme is
			// checked before base; a theme that is not loaded logs an error and the search
			// continues.
			for (int i = themeContext.count - 1; i >= 0; i--)
			{
				string themeName = themeContext[i];
				ThemeView themeView;

				if (loadedThemes.TryGetValue(themeName, out themeView))
				{
					if (themeView.HasFile(resManPath))
					{
						return true;
					}
				}
				else
				{
					Debug.LogError("[ResMan] Theme: " + themeName + " has not been loaded when checking for file at path: " + resManPath);
				}
			}

			return false;
		}

		public bool HasFile(string themeName, string resManPath)
		{
			ThemeView themeView;

			if (!loadedThemes.TryGetValue(themeName, out themeView))
			{
				Debug.LogError("[ResMan] Theme: " + themeName + " has not been loaded when checking for file at path: " + resManPath);
				return false;
			}

			return themeView.HasFile(resManPath);
		}

		public bool TryLoadObjectWithTheme(string themeName, string resManPath, Type assetType, out UnityEngine.Object obj)
		{
			// A null or empty path fails quietly; a theme that is not loaded is logged rather than
			// thrown, unlike LoadObjectWithTheme.
			if (!string.IsNullOrEmpty(resManPath))
			{
				ThemeView themeView;
				if (loadedThemes.TryGetValue(themeName, out themeView))
				{
					if (themeView.TryLoadFile(resManPath, assetType, out obj))
					{
						return true;
					}
				}
				else
				{
					Debug.LogError("[ResMan] Theme: " + themeName + " has not been loaded when checking for file at path: " + resManPath);
				}
			}

			obj = null;
			return false;
		}

		public bool TryLoadObjectWithTheme<T>(string themeName, string resManPath, out T obj) where T : UnityEngine.Object
		{
			UnityEngine.Object theObj;
			bool result = TryLoadObjectWithTheme(themeName, resManPath, typeof(T), out theObj);
			// The cast runs even on failure and gives null then; a loaded object that is not a T
			// makes this cast throw.
			obj = (T)theObj;
			return result;
		}

		public bool TryLoadObjectWithContext<T>(Context themeContext, string resManPath, out T asset) where T : UnityEngine.Object
		{
			// Uses the same last-to-first order, so the first theme that lists the path wins even
			// when an earlier theme lists it too.
			for (int i = themeContext.count - 1; i >= 0; i--)
			{
				string themeName = themeContext[i];
				if (TryLoadObjectWithTheme(themeName, resManPath, out asset))
				{
					return true;
				}
			}

			asset = null;
			return false;
		}

		public T LoadObject<T>(string resManPath) where T : UnityEngine.Object
		{
			// Only the top of the stack is used; with no context pushed, this throws instead of
			// picking a theme.
			if (contextStack == null || contextStack.Count == 0)
			{
				throw new Exception("[ResMan] No ResMan context specified to decide what to load. Call PushThemeContext first");
			}

			Context context = contextStack.Peek();

			T asset;

			for (int i = context.count - 1; i >= 0; i--)
			{
				string themeName = context[i];
				// A theme that is not loaded is logged by TryLoadObjectWithTheme and skipped; the
				// method returns null when no theme in the context lists the path.
				if (TryLoadObjectWithTheme(themeName, resManPath, out asset))
				{
					return asset;
				}
			}

			return null;
		}

		public T LoadObjectWithContext<T>(Context context, string resManPath) where T : UnityEngine.Object
		{
			// Pushing makes this context the top one that LoadObject reads, and popping afterwards
			// restores the previous top.
			PushThemeContext(context);
			T asset = LoadObject<T>(resManPath);
			PopThemeContext();

			return asset;
		}

		public T LoadObjectWithTheme<T>(string themeName, string resManPath) where T : UnityEngine.Object
		{
			return (T)LoadObjectWithTheme(themeName, resManPath, typeof(T));
		}

		public UnityEngine.Object LoadObjectWithTheme(string themeName, string resManPath, Type assetType)
		{
			if (!string.IsNullOrEmpty(resManPath))
			{
				ThemeView themeView;

				if (loadedThemes.TryGetValue(themeName, out themeView))
				{
					UnityEngine.Object obj;
					if (themeView.TryLoadFile(resManPath, assetType, out obj))
					{
						return obj;
					}
				}
				else
				{
					// Unlike the Try variants, a theme that is not loaded throws here, while a
					// path the theme does not list still returns null.
					throw new Exception("[ResMan] Theme: \"" + themeName + "\" has not been loaded before attempting to load files.");
				}
			}

			//no exception as we take the contract that file request may not exist in resman ini file. This allows us to not create a file for "Gold reel" in silver theme.
			return null;
		}

		public bool TryLoadObjectWithThemeAsync(string themeName, string resManPath, Type assetType, out IResourceAdapterRequest lRequest)
		{
			if (!string.IsNullOrEmpty(resManPath))
			{
				ThemeView themeView;
				if (loadedThemes.TryGetValue(themeName, out themeView))
				{
					if (themeView.TryLoadFileAsync(resManPath, assetType, out lRequest))
					{
						return true;
					}
				}
				else
				{
					Debug.LogError("[ResMan] Theme: " + themeName + " has not been loaded when checking for file at path: " + resManPath);
				}
			}

			lRequest = null;
			return false;
		}

		public bool TryLoadObjectWithContextAsync(Context themeContext, string resManPath, Type assetType, out IResourceAdapterRequest lRequest)
		{
			for (int i = themeContext.count - 1; i >= 0; i--)
			{
				string themeName = themeContext[i];
				if (TryLoadObjectWithThemeAsync(themeName, resManPath, assetType, out lRequest))
				{
					return true;
				}
			}

			lRequest = null;
			return false;
		}

		public IResourceAdapterRequest LoadObjectWithThemeAsync(string themeName, string resManPath, System.Type assetType)
		{
			IResourceAdapterRequest lRequest;
			if (TryLoadObjectWithThemeAsync(themeName, resManPath, assetType, out lRequest))
			{
				return lRequest;
			}
			// On failure this returns an InstantResourceRequest built with null, not a null
			// reference.
			return new InstantResourceRequest(null);
		}

		public static string PrettyAssetName(string assetPath)
		{
			// e.g.
			// "Shared/Symbols/S_01.prefab" => "S_01"
			if (string.IsNullOrEmpty(assetPath))
			{
				return assetPath;
			}

			int lo = assetPath.LastIndexOf('/');

			if (lo == -1)
			{
				lo = 0;
			}
			else
			{
				lo++; //skip the '/'
			}

			// A period before the last '/' belongs to a folder, so "a.b/c" gives "c", and a name
			// with no period, such as "c", is returned whole.
			int lp = assetPath.LastIndexOf("."); //extension

			if (lp == -1 || lp < lo)
			{
				lp = assetPath.Length;
			}

			return assetPath.Substring(lo, lp - lo);
		}
	}
}
