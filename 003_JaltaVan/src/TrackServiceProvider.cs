/// <summary>
/// Provides access to track services const over multiple tracks
/// e.g. object pooling, music, etc.
/// </summary>
public class TrackServiceProvider
{
    //------------------------------------------
    // Public Properties
    //------------------------------------------
    public IThemedAssetProvider     themedAssetProvider { get; set; }
    
    // Pools
    public ObjectPoolGroup          objectPools         { get; set; }
}
