using System;

[Serializable]
public class GameThemePackageData
{
	public string				name;
	//Has to be public so that the serializer will on it.
	public ThemeAssetBundleData	themeAssetBundleData;
	//Has to be public so that the serializer will on it.
	public EndlessThemePackageData			endlessThemeData;
	//Has to be public so that the serializer will on it.
	public BossThemePackageData				bossThemeData;
}
