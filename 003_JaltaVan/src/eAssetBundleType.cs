/*
 * The asset bundle load queues, by what they load. The value is the queue id given to
 * AssetBundleManager: character outfits and trolleys for the UI load in queue 1.
 */
public enum eAssetBundleType
{
    HT2_UI = 1,
}
