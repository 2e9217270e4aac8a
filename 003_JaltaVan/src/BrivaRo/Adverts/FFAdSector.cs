/*
 * Picks which ad provider serves an advert for one named sector. The constructor keeps only the
 * plugins named in the order array, in that order, and pairs each one with a tag drawn from the
 * sector's metadata. isReady and showAd then walk that list from first to last, so an earlier name
 * in the order always wins over a later one. If no provider has an advert loaded, showAd logs a
 * "Failed" metric and reports Failed to the callback itself.
 */
using AdPriority = EvneDor.AdPriority.AdPriority;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.Adverts
{
    /// <summary>
    /// Represents a sector for adverts, a section of a game or action that is commonly assigned
    /// a campaign for showing adverts. Each advert is made up of multiple plugins (ad providers),
    /// that will attempt to serve up an advert, falling through plugins until a valid, loaded advert
    /// is found.
    /// </summary>
    public class FFAdSector
    {
        /// <summary>
        /// The kind of advert a sector asks its providers for. FuzzNetAdManager builds it from the
        /// sector's metadata string with Enum.Parse, so that string must match one of these names
        /// exactly.
        /// </summary>
        public enum AdType
        { 
            Unknown,
            Interstitial,
            RewardedVideo,
            OfferWall
        }

        /// <summary>
        /// Providers in priority order, where index 0 is tried first. It is filled once by the
        /// constructor and never changed after that.
        /// </summary>
        private List<ProviderEntry> _providerEntries;

        /// <summary>
        /// Pairs a shared provider with this sector's own tag. The same provider object can then
        /// serve several sectors under different tags.
        /// </summary>
        private class ProviderEntry
        {
            public IAdProvider provider;
            public string tag;

            public bool isAvailable(AdType type)
            {
                return provider.isAvailable(type, tag);
            }

            public void showAd(AdType type, Action<AdvertDisplayResult> callback)
            {
                provider.showAd(type, tag, callback);
            }
        }

        //-- Accessors -----------------------//
        //------------------------------------//

        public string sectorName 
        { 
            get; 
            private set; 
        }

        public AdType sectorType 
        { 
            get; 
            private set; 
        }

        public AdPriority.AdSectorMetaData metaData 
        { 
            get; 
            private set; 
        }

        //-- Constructors/Factories ----------//
        //----------------------------------------//
        private FFAdSector() { }

        /// <summary>
        /// For each name in order, the plugins are searched case-insensitively and the first match
        /// is kept. An order name with no matching plugin is skipped without an error. For example,
        /// order ["b","x","a"] with plugins A and B gives entries B then A. The tag stays null when
        /// meta is null.
        /// </summary>
        public FFAdSector(string name, AdType type, string[] order, List<IAdProvider> plugins, AdPriority.AdSectorMetaData meta)
        {
            FuzzNetAdManager.DebugLog("Create Ad Sector " + name);
            sectorName = name;
            sectorType = type;
            metaData = meta;

            _providerEntries = new List<ProviderEntry>(order.Length);
            for (int i = 0; i < order.Length; ++i)
            {   //Find the plugin script and add it to our array in the correct initialisation order
                for (int pluginIndex = 0; pluginIndex < plugins.Count; ++pluginIndex)
                {
                    // ToLower is applied to both sides, so "HeyZap" and "heyzap" match.
                    if (plugins[pluginIndex].getName().ToLower().Equals(order[i].ToLower()))
                    {
                        string generatedTag = null;
                        if (metaData != null)
                        {
                            generatedTag = metaData.ParsePluginTag(plugins[pluginIndex].getName());
                        }
                        _providerEntries.Add(
                            new ProviderEntry()
                            {
                                provider = plugins[pluginIndex],
                                tag = generatedTag
                            });
                        FuzzNetAdManager.DebugLog(string.Format("Created Ad Sector:{0} with tag:{1}", name, generatedTag));
                        // Stops at the first matching plugin, so duplicate plugin names add only
                        // one entry for each order name.
                        break;
                    }
                }
            }

            FuzzNetAdManager.DebugLog("Create Ad Sector " + name + " Complete");
        }

        //-- Public Methods -----------------//
        //----------------------------------//

        public bool isReady()
        {
            // Returns true as soon as any entry has an advert loaded for the sector type. An empty
            // list gives false.
            for (int i = 0; i < _providerEntries.Count; ++i)
            {
                if (_providerEntries[i].isAvailable(sectorType) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the advert through the first provider that reports it is available. The callback
        /// is handed to that provider, and this method does not call it on that path.
        /// </summary>
        public void showAd(Action<AdvertDisplayResult> callback)
        {
            bool availableProviderFound = false;
            for (int i = 0; i < _providerEntries.Count; ++i)
            {
                if (_providerEntries[i].isAvailable(sectorType) == true)
                {
                    // The "Space" metric is logged only when a provider was actually found. The
                    // "Failed" metric below covers the other case.
                    MetricsManager.LogEventWithParameters("Advert", new Dictionary<string, string>() { { "Space", sectorName } }, false);
                    FuzzNetAdManager.DebugLog(string.Format("Showing advert with provider:{0} with tag:{1}", _providerEntries[i].provider.getName(), _providerEntries[i].tag));
                    _providerEntries[i].showAd(sectorType, callback);
                    availableProviderFound = true;
                    break;
                }
            }

            // Reached when the list is empty or every provider was unavailable. The callback is
            // then called synchronously with Failed.
            if (availableProviderFound == false)
            {
                MetricsManager.LogEventWithParameters("Advert", new Dictionary<string, string>() { { "Failed", sectorName } }, false);
                if (callback != null)
                {
                    callback(AdvertDisplayResult.Failed);
                }
            }
        }
    }
}
