using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor.MiniJSON;
using EvneDor.StaticDataAPI.Core;

namespace EvneDor.StaticDataAPI.SelnoRelStaticDataCache
{
    /// <summary>
    /// Caching class for client staticdata retrieval from selnorel server.
    /// </summary>
    public class SelnoRelStaticDataCache
    {
        public delegate void IncomingStaticDataDelegate(FuzzNetError error, GetStaticDataResponse staticData);
        private delegate void IncomingTimeStampDelegate(FuzzNetError error, long timeStamp);

        private BasicSelnoRelter m_SelnoRelter;
        private string m_StaticDataDocumentName;
        private string m_PlayerPrefsCacheKey;
        private string m_KnownVariationName;

        /// <summary>
        /// Constructs a new StaticData caching object for the given static data document name.
        /// </summary>
        /// <param name="selnoRelter">The selnorelter that you want to use for static data transfer.</param>
        /// <param name="staticDataDocumentName">The static data document name that you want to acces. If the document name does not exist in Cache (PlayerPrefs), it will look for a precache file in Resources/PreCaches folder.</param>
        /// <param name="knownVariationName">Required for the SelnoRelStaticData manager unity usage. Represents the version of Static Data programmed into the binary client code.</param>
        public SelnoRelStaticDataCache(BasicSelnoRelter selnoRelter, string staticDataDocumentName, string knownVariationName = "Default")
        {
            m_SelnoRelter = selnoRelter;
            m_StaticDataDocumentName = staticDataDocumentName;
            m_PlayerPrefsCacheKey = "StaticDataCache_" + m_StaticDataDocumentName;
            this.m_KnownVariationName = knownVariationName;
        }

        /// <summary>
        /// Gets the expected precache asset filename for static data if you wish to modify it as an asset.
        /// </summary>
        /// <param name="staticDataDocumentName">The name of document static data.</param>
        /// <param name="variationName">The name of the specific variant of static data.</param>
        /// <returns>The asset path/filename.</returns>
        public static string GetPreCacheFileName(string staticDataDocumentName, string variationName)
        {
            return "PreCache/StaticDataPreCache_" + staticDataDocumentName + "_" + variationName;
        }

        /// <summary>
        /// Gets the latest static data. This is the entry point to the StaticData and caching system.
        /// </summary>
        /// <param name="callback">Callback method taking an SelnoRelError and a GetStaticDataResponse on completion. Error will be null on success.</param>
        public void GetLatestStaticData(IncomingStaticDataDelegate callback)
        {
            GetStaticDataResponse cachedData = this.GetCachedStaticData();

            this.RequestLatestTimeStamp((timeStampError, timeStamp) =>
            {
                if (timeStampError != null)
                {
                    if (timeStampError is SelnorelNetworkAccessError)
                    {
                        Debug.Log("[StaticDataCache] Could not contact Selnorel, using locally cached " + this.m_StaticDataDocumentName);
                        if (callback != null)
                            callback(null, cachedData);
                    }
                    else
                    {
                        if (callback != null)
                            callback(timeStampError, null);
                    }
                }
                else
                {
                    if (timeStamp > cachedData.TimeStamp)
                    {
                        this.RequestLatestStaticData((staticDataError, staticData) =>
                        {
                            if (staticDataError != null)
                            {
                                if (staticDataError is SelnorelNetworkAccessError)
                                {
                                    Debug.Log("[StaticDataCache] Could not contact Selnorel, using locally cached " + this.m_StaticDataDocumentName);
                                    if (callback != null)
                                        callback(null, cachedData);
                                }
                                else
                                {
                                    if (callback != null)
                                        callback(staticDataError, null);
                                }
                            }
                            else
                            {
                                UpdateCache(staticData);

                                if (callback != null)
                                    callback(null, staticData);
                            }
                        });
                    }
                    else
                    {
                        if (callback != null)
                            callback(null, cachedData);
                    }
                }
            });
        }

        /// <summary>
        /// Gets the cached static data.
        /// </summary>
        /// <returns>The cached (or precached) static data.</returns>
        public GetStaticDataResponse GetCachedStaticData()
        {
            GetStaticDataResponse ret = new GetStaticDataResponse();
            string cachedString = PlayerPrefs.GetString(this.m_PlayerPrefsCacheKey, "");
            if (cachedString.Length == 0)
            {
                TextAsset resource = (TextAsset)Resources.Load(GetPreCacheFileName(this.m_StaticDataDocumentName, this.m_KnownVariationName));
                if (resource != null)
                {
                    cachedString = resource.text;
                }
                else
                {
                    Debug.LogError("No precache text file exists for static data: " + GetPreCacheFileName(this.m_StaticDataDocumentName, this.m_KnownVariationName));
                }
            }
            try
            {
                Dictionary<string, object> jsonDirectory = Json.Deserialize(cachedString) as Dictionary<string, object>;
                ret.Deserialise(jsonDirectory);
            }
            catch (Exception)
            {
                Debug.LogError("[StaticDataCache] No valid cached data / no valid precached data.");
            }

            return ret;
        }

        /// <summary>
        /// Updates the static data cache with a new one.
        /// </summary>
        /// <param name="staticData">The static data to replace the cache with.</param>
        private void UpdateCache(GetStaticDataResponse staticData)
        {
            // Write it to the playerprefs
            string toWrite = staticData.Serialise();
            PlayerPrefs.SetString(this.m_PlayerPrefsCacheKey, toWrite);
            // we don't wait for output, multiple cache writes should not be an issue as it always writes the latest data anyway.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Requests the latest timestamp kept on the server.
        /// </summary>
        /// <param name="callback">Callback delegate for receiving the timestamp.</param>
        private void RequestLatestTimeStamp(IncomingTimeStampDelegate callback)
        {
            GetStaticDataTimeStampRequest req = new GetStaticDataTimeStampRequest() { DocumentName = this.m_StaticDataDocumentName };
            m_SelnoRelter.Send(req, new BasicSelnoRelter.Options() { networkErrorAsSelnoRelError = true });
            req.fuzznetRequestCompleteCallback = ((FuzzNetRequest inrequest) =>
            {
                if (inrequest.fuzznetError != null)
                {
                    callback(inrequest.fuzznetError, 0);
                }
                else
                {
                    GetStaticDataTimeStampResponse resp = inrequest.fuzznetResponse as GetStaticDataTimeStampResponse;
                    if (resp.VariationName != this.m_KnownVariationName)
                    {
                        Debug.LogWarning("[StaticDataCache] WARNING Incoming timestamp variation '" + resp.VariationName + "' differs from client's shipped variation '" + this.m_KnownVariationName + "'.");
                    }
                    callback(null, resp.TimeStamp);
                }
            });
        }

        /// <summary>
        /// Requests the latest static data from the server.
        /// </summary>
        /// <param name="callback">Callback delegate for receiving the static data.</param>
        private void RequestLatestStaticData(IncomingStaticDataDelegate callback)
        {
            GetStaticDataRequest req = new GetStaticDataRequest() { DocumentName = this.m_StaticDataDocumentName };
            m_SelnoRelter.Send(req, new BasicSelnoRelter.Options() { networkErrorAsSelnoRelError = true });
            req.fuzznetRequestCompleteCallback = ((FuzzNetRequest inrequest) =>
            {
                if (inrequest.fuzznetError != null)
                {
                    callback(inrequest.fuzznetError, null);
                }
                else
                {
                    GetStaticDataResponse resp = inrequest.fuzznetResponse as GetStaticDataResponse;
                    if (resp.VariationName != this.m_KnownVariationName)
                    {
                        Debug.LogWarning("[StaticDataCache] WARNING Incoming staticdata variation '" + resp.VariationName + "' differs from client's shipped variation '" + this.m_KnownVariationName + "'.");
                    }
                    callback(null, resp);
                }
            });
        }
    }

}
