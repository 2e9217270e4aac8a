/// <summary>
/// Gives the resource manager its track resources root path and defines the names of three themes.
/// </summary>
public class ResManSettings : ResourceMan.IResManSettings
{
	public const string kTrackResourcesRoot = "Assets/Game/Track/Resources";

	public const string kCoreTheme		= "Core";
	public const string kBossTheme		= "Boss";
	public const string kBlockworldTheme = "Blockworld";

	public string GetResourcesRoot()
	{
		return kTrackResourcesRoot;
	}

}
