/// <summary>
/// Supplies asset tokens by path and resource context, with a boolean-returning try form and a
/// plain form.
/// </summary>
public interface IThemedAssetProvider
{
	bool TryTakeAsset(string pAssetPath, ResourceMan.Context pContext, out AssetToken pAssetToken);

	void TakeAsset(string pAssetPath, ResourceMan.Context pContext, out AssetToken pAssetToken);
}
