/*
 * Something that hands out AssetTokens and takes them back when the user is done (AssetPool,
 * UnpooledAssetProvider). AssetToken.Return() passes the token back to the handler it came from.
 */
public interface IAssetTokenHandler
{
	void Return(AssetToken pToken);
}
