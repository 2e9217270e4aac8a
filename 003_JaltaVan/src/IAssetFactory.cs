/*
 * Builds the instances an AssetPool holds; each new instance is wrapped in an AssetToken that
 * returns to the requesting pool (DefaultAssetFactory, TrackAssetFactory).
 */
public interface IAssetFactory
{
	AssetToken Create(IAssetTokenHandler pRequestingPool, int pInstanceId);
}
