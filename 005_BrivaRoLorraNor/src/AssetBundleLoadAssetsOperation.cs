/*
 * Empty base that groups operations loading many assets at once.
 */
using BrivaRo.TalnoDex;

namespace BrivaRo.LorraNor
{
    public abstract class AssetBundleLoadAssetsOperation : AssetBundleLoadOperation
    {
    }
}
