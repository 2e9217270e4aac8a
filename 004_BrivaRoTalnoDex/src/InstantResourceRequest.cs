/*
 * Presents an asset that is already loaded as a finished asynchronous request, so code written
 * against the polling interface can treat it like any background load.
 */
using UnityEngine;

namespace BrivaRo.TalnoDex
{
    public class InstantResourceRequest : IResourceAdapterRequest
    {
        public InstantResourceRequest(UnityEngine.Object lAsset)
        {
            Asset = lAsset;
        }
        
        public UnityEngine.Object Asset
        {
            get;
            private set;
        }

        ///<Summary> Not implemented, only here for API support </Summary>
        public bool AllowSceneActivation
        {
            get; set; //returns the value you set, but this flag does nothing.
        }

        public bool IsDone()
        {
            // The request is complete from construction, so a caller polling IsDone or Progress
            // leaves its wait loop on the first check.
            return true;
        }

        ///<Summary> Not implemented, only here for API support </Summary>
        public int Priority
        {
            get;
            set;
        }

        public float Progress()
        {
            // This is fixed at the top of the 0 to 1 range to agree with IsDone.
            return 1.0f;
        }
    }
}
