/*
 * Declares the contract every loader meets: a synchronous load that returns the asset, and an
 * asynchronous load that returns a request the caller polls. A request adds the loaded asset on
 * top of a base operation that carries completion, progress, priority and scene-activation
 * controls.
 */
using System;
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    //NOTE: The type on unity is optional.
    //NOTE: The type on assetbundle should be declared as if loading normally with Resources,
    //      standard types are an issue: if type is not convertible to loaded item, will always
    //      load null - fallback is to cast it yourself to the correct type manually. Try and use
    //      Assetbundle.LoadAsset<GameObject> or Assetbundle.Load<GameObject>
    public interface IResourceAdapter
    {
        /// <summary>
        /// Both adapters return Unity's result as it comes, so null means nothing at that path
        /// matched the type.
        /// </summary>
        UnityEngine.Object Load(string lResourcePath, Type lType);

        IResourceAdapterRequest LoadAsync(string lResourcePath, Type lType);
    }

    public interface IResourceAdapterRequest : IResourceAsyncOperation
    {
        /// <summary>
        /// Read this after IsDone returns true; a null value then means the load found nothing.
        /// </summary>
        UnityEngine.Object Asset { get; }
    }

    public interface IResourceAsyncOperation
    {
        ///<Summary> If true, when loading new scene this bundle is loaded belongs to will immediately activate, else will wait for user input to say it is ok to load </Summary>
        bool AllowSceneActivation { get; set; }
        ///<Summary> Returns true if this Operation is done </Summary>
        bool IsDone();
        ///<Summary> Priority of this request </Summary>
        int Priority { get; set; }
        ///<Summary> What percentage through this op are we </Summary>
        ///<Offset> [0~1] </Offset>
        float Progress();
    }
}
