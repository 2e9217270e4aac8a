/*
 * Wraps a theme's data and builds a boss package and an endless package once in the constructor.
 * Every lookup asks the boss package first and only falls back to the endless one, and the merged
 * lists keep that same order.
 */
using System.Collections.Generic;
using ResourceMan;

public class GameThemePackage
{
	private GameThemePackageData data;

	public GameThemePackage(GameThemePackageData pData)
	{
		data 				= pData;
		themeAssetBundleData	= pData.themeAssetBundleData;
		bossThemePackage 	= new BossThemePackage(pData.bossThemeData);
		endlessThemePackage	= new EndlessThemePackage(pData.endlessThemeData);
	}

	public string 					name					{ get { return data.name;} }
	public ThemeAssetBundleData		themeAssetBundleData	{ get; private set; }
	public BossThemePackage 		bossThemePackage		{ get; private set; }
	public EndlessThemePackage 		endlessThemePackage		{ get; private set; }

	public Context FindTrackLayerVisualisation(string pIdentifier)
	{
		// Boss contexts win: the endless package is searched only when the boss package returns
		// null, so an identifier present in both resolves to the boss version.
		Context context = bossThemePackage.FindTrackLayerVisualisation(pIdentifier);
		if(context == null)
			context = endlessThemePackage.FindTrackLayerVisualisation(pIdentifier);
		return context;
	}

	public List<Context> GetAllContexts()
	{
		List<Context> list = new List<Context>();
		list.AddRange(bossThemePackage.GetAllContexts());
		list.AddRange(endlessThemePackage.GetAllContexts());
		return list;
	}
	
	public List<string> GetAllThemes()
	{
		List<string> list = new List<string>();
		List<Context> contexts = GetAllContexts();
		for(int i = 0; i < contexts.Count; i++)
		{
			Context c = contexts[i];
			for(int j=0;j<c.count;j++)
			{
				string iden = c[j];
				// Skips identifiers already collected, so each appears once in first-seen order;
				// Contains is a linear scan of the list.
				if(list.Contains(iden))
					continue;
				list.Add(iden);
			}
		}
		return list;
	}
}
