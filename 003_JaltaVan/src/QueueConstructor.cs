/*
 * Fills a cyclic queue of track entries that pair a track prefab path with lane-item, base-mesh,
 * decoration and boost layer paths, filtered by category, theme and path criteria. EnqueueTracks
 * first builds, per track path, which layer kinds have valid cached combinations
 * (ConstructTrackAvailabilityList), then merges them into one combined availability map. Next it
 * either cycles through shuffled lane-item metas or picks random tracks from that map, pushing one
 * item per step until a length, count or iteration cap is hit. A second pass runs PopulateMetaList
 * per distinct new track path to assign base meshes, decorations and boosts round-robin. All
 * scratch lists and dictionaries are instance fields reused across calls, so one instance serves
 * one EnqueueTracks call at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using Random = System.Random;

/// <summary>
/// Populates a <see cref="CyclicQueue{TrackQueueItem}"/> with a specification about what kind of
/// track layer combinations are desired. Once populated, this makes track playback smoother and  
/// prevents instantiation during gameplay. Which helps consistent performance.
/// </summary>
public class QueueConstructor
{
    /// <summary>
    /// The capacities given here are only initial sizes; every list and dictionary grows past them
    /// if a matrix holds more metas or track paths. The dictionaries start at twice the size given.
    /// </summary>
    public QueueConstructor(int pMaxScratchSize, LogReporting pLogReporting)
    {
        metaListScratch = new List<TrackLayerMeta>(pMaxScratchSize);
        metaListRejectionScratch = new List<LayerRejection>(pMaxScratchSize);
        trackLayerCacheAvailability = new List<TrackLayerCache>(pMaxScratchSize);

        combinedTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
        laneitemTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
        basemeshTrackAvailability = new Dictionary<string, LayerType>(pMaxScratchSize * 2);
        tracksAddedScratch = new Dictionary<string, int>(pMaxScratchSize * 2);
        logReportingLevel = pLogReporting;
    }

    /// <summary>
    /// Turns on both the Debug.Log of available lane items and the slower, per-check rejection
    /// detail in PopulateMetaList.
    /// </summary>
    public const LogReporting kLogReporting_All = LogReporting.AvailableLaneitems | LogReporting.DetailedLayerRejections;
    public const LogReporting kLogReporting_None = (LogReporting)0;

    [System.Flags]
    public enum LogReporting
    {
        AvailableLaneitems = 1 << 0,
        DetailedLayerRejections = 1 << 1
    }

    /// <summary>
    /// Specify the types of errors defined as a failure to fill the queue according to spec. ie. not fewer than count or length entries.
    /// </summary>
    [System.Flags]
    public enum ErrorReport
    {
        /// <summary>
        /// Sets all of the lower 16 bits, so a test of any single flag below against Any gives a
        /// non-zero result and that error is reported.
        /// </summary>
        Any = 0xffff,
        NoLaneItemsAvailable = 1 << 0,
        NoTracksAvailable = 1 << 1,
        LaneItemsRepeated = 1 << 2,
    }

    [System.Flags]
    public enum LayerType
    {
        LaneItems   = 1 << 0,
        BaseMeshes  = 1 << 1,
    }

    /// <summary>
    /// Read by EnqueueTracks: DetailedLayerRejections switches PopulateMetaList into its full-check
    /// mode, and AvailableLaneitems logs the passing lane-item list with its rejection report.
    /// </summary>
    public LogReporting logReportingLevel { get; set; }

    /// <summary>
    /// Set true at the start of EnqueueTracks and set back to false before each of its return
    /// statements.
    /// </summary>
    public bool inUse { get; private set; }
    

    /// <summary>
    /// Holds the metas that passed the latest PopulateMetaList call. EnqueueTracks reuses it for
    /// lane items, then base meshes, decorations and boosts in turn, so each call replaces the
    /// previous list.
    /// </summary>
    private List<TrackLayerMeta> metaListScratch;
    /// <summary>
    /// Parallel to the meta list last passed to PopulateMetaList, one entry per meta by index, with
    /// zero meaning the meta passed.
    /// </summary>
    private List<LayerRejection> metaListRejectionScratch;

    /// <summary>
    /// Track path to the layer kinds it can carry after merging the lane-item and base-mesh maps
    /// under the pLayersRequired rules; it drives track selection in both fill branches.
    /// </summary>
    private Dictionary<string, LayerType> combinedTrackAvailability;
    /// <summary>
    /// Per track path availability from the lane-item matrix; every entry carries
    /// LayerType.LaneItems. The base-mesh map below works the same with LayerType.BaseMeshes.
    /// </summary>
    private Dictionary<string, LayerType> laneitemTrackAvailability;
    private Dictionary<string, LayerType> basemeshTrackAvailability;

    /// <summary>
    /// Per-step list of the chosen lane-item meta's caches whose track is in the combined map, from
    /// which one is picked at random.
    /// </summary>
    private List<TrackLayerCache> trackLayerCacheAvailability;

    /// <summary>
    /// Track paths whose base mesh, decoration and boost have already been assigned in the second
    /// pass, so each distinct path is processed once; only the keys are used.
    /// </summary>
    private Dictionary<string, int> tracksAddedScratch;

    /// <summary>
    /// A bitflag list of reasons a layermeta is rejected from a list to ensure we only pull valid items from a list meeting flexible criteria.
    /// </summary>
    [System.Flags]
    private enum LayerRejection
    {
        /// <summary>
        /// Flags combine, so one meta can carry several reasons at once; CompileValidRejectReport
        /// prints the combined value by name.
        /// </summary>
        LayerCategoryRequirementsNotMet = 1 << 0,
        LayerCategoryExcluded   = 1 << 1,

        NoCacheForSpecifiedTrackPath = 1 << 4,
        LayerPathDidNotMatchSpec = 1 << 5,
        TrackCategoryRequirementsNotMet = 1 << 6,
        TrackCategoriesExcluded = 1 << 7,
        LayersRequiredUnavailable = 1 << 8,
        ThemeExcluded = 1 << 9,
        NoRequiredTheme = 1 << 10,
    }

    /// <summary>
    /// Searches thru the meta list for valid layer metas by using the parameters given. Returning a list of the passing meta in pScratch and a list of Rejection enums in pMetaListRejections for metas that fail.
    /// </summary>
    /// <param name="pScratch">Out list of passing layermeta</param>
    /// <param name="pMetaListRejections">Out list of reasons each meta in meta list is rejected or =0 if it passed and added to the scratch list</param>
    /// <param name="pMetaList">Metalist to search through</param>
    /// <param name="pThemeContext">Context to match against track prefabs</param>
    /// <param name="pLayerCatsRequire">Layer Category flags to require</param>
    /// <param name="pLayerCatsExclude">Layer Category flags to disallow</param>
    /// <param name="pTrackCatsRequire">Track Category flags to require</param>
    /// <param name="pTrackCatsExclude">Track Category flags to disallow</param>
    /// <param name="pLayersRequired">Flags of queue types this operation on metas is for</param>
    /// <param name="pTrackAvailability">A dictionary of track prefab paths with bit flags for which types of layers they have valid cached combinations for</param>
    /// <param name="pRestrictToTrackPath">With a value the resultant metas, the will be restricted to cached combos that have this specific track prefab. Null or empty disables this behaviour</param>
    /// <param name="pLayerPathContains">If not null, the search will only allow metas with a matching layer name.</param>
    /// <param name="pSlowDescriptiveErrors">If false, the population of the errors list will always pass and not do all the checks and produce more detailed error info until the end.</param>
    private static void PopulateMetaList(ref List<TrackLayerMeta> pScratch, ref List<LayerRejection> pMetaListRejections,
        IList<TrackLayerMeta> pMetaList, ResourceMan.Context pThemeContext, LayerCategory pLayerCatsRequire, LayerCategory pLayerCatsExclude,
        TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude, LayerType pLayersRequired = (LayerType)0,
        IDictionary<string, LayerType> pTrackAvailability = null,
        string pRestrictToTrackPath = null,
        string pLayerPathContains = null,
        bool pSlowDescriptiveErrors = false)
    {
        // Both outputs are cleared first, so after the call they describe only pMetaList.
        pScratch.Clear();
        pMetaListRejections.Clear();

        TrackLayerMeta meta;
        int duplicates;

        for (int metaIter = 0; metaIter < pMetaList.Count; metaIter++)
        {
            // A zero entry is added before any check so the rejection list stays index-aligned
            // with pMetaList even when the meta is skipped with continue.
            pMetaListRejections.Add((LayerRejection)0);

            if (pSlowDescriptiveErrors)
            {
                // The count includes the meta itself, which is why only a count above 1 is logged.
                // This scan is quadratic in the list size, so it runs only in the descriptive
                // mode.
                duplicates = 0;
                for (int i = 0; i < pMetaList.Count; i++)
                    if (pMetaList[i].layerPath == pMetaList[metaIter].layerPath)
                        ++duplicates;

                if (duplicates > 1)
                    LogError(string.Format("[Track] Search: TrackLayer: {0} appears multiple times ({1}) in MetaList", pMetaList[metaIter].layerPath, duplicates));
            }

            meta = pMetaList[metaIter];

            // Every required bit must be present: with require A|B and meta flags A, (A|B)&A is A,
            // which differs from A|B, so the meta is rejected.
            if (pLayerCatsRequire != (LayerCategory)0)
                if ((pLayerCatsRequire & meta.layerPrefab.categoryFlags) != pLayerCatsRequire)
                    pMetaListRejections[metaIter] |= LayerRejection.LayerCategoryRequirementsNotMet;

            // Any shared bit excludes the meta, unlike the all-bits rule for requirements above.
            if (pLayerCatsExclude != (LayerCategory)0)
                if ((pLayerCatsExclude & meta.layerPrefab.categoryFlags) != 0)
                    pMetaListRejections[metaIter] |= LayerRejection.LayerCategoryExcluded;

            // Null disables the layer path filter; otherwise the path must contain the given text.
            if (pLayerPathContains != null)
                if (meta.layerPath.Contains(pLayerPathContains) == false)
                    pMetaListRejections[metaIter] |= LayerRejection.LayerPathDidNotMatchSpec;

            if (string.IsNullOrEmpty(pRestrictToTrackPath) == false)
                if (meta.HasCacheForTrack(pRestrictToTrackPath) == false)
                    pMetaListRejections[metaIter] |= LayerRejection.NoCacheForSpecifiedTrackPath;

            // In fast mode a meta that already has a reason skips the later theme and cache scans.
            // The meta is rejected either way; descriptive mode only gathers every reason, so the
            // passing list is identical in both modes.
            if (pSlowDescriptiveErrors == false)
                if (pMetaListRejections[metaIter] != 0)
                    continue;

            // Both theme checks are delegated to the layer prefab, using the theme context given
            // to EnqueueTracks.
            if (meta.layerPrefab.HasExcludedTheme(pThemeContext))
                pMetaListRejections[metaIter] |= LayerRejection.ThemeExcluded;

            if (meta.layerPrefab.HasRequiredTheme(pThemeContext) == false)
                pMetaListRejections[metaIter] |= LayerRejection.NoRequiredTheme;

            if (pSlowDescriptiveErrors == false)
                if (pMetaListRejections[metaIter] != 0)
                    continue;

            // These three results are gathered across all the meta's track caches, not just one,
            // so a single matching track is enough for each of them.
            bool hasTrackCategory = false;
            bool hasRequiredAvailabilityType = false;
            bool hasRequiredTrackCategoryExclusion = false;

            foreach (KeyValuePair<string, TrackLayerCache> keyValue in meta.trackLayerCaches)
            {
                var trackCache = keyValue.Value;
                var trackCategory = trackCache.trackPrefab.categories;
                var trackPrefabPath = trackCache.trackPrefabPath;

                // Track requirements need only an overlap with one cache's track categories, for
                // example require A|B passes a track that has only B. With require zero this never
                // sets true, but then the check after the loop is skipped.
                if ((pTrackCatsRequire & trackCategory) != 0)
                    hasTrackCategory = true;

                // Set when at least one cached track has none of the excluded categories, so the
                // meta is kept if any of its tracks is free of the exclusion.
                if (pTrackCatsExclude != 0)
                    if ((pTrackCatsExclude & trackCategory) == 0)
                        hasRequiredTrackCategoryExclusion = true;

                // A meta counts as available if one of its cached track paths is in the supplied
                // map with a flag overlapping pLayersRequired. A null map or zero pLayersRequired
                // disables this rule.
                if (pTrackAvailability != null)
                    if (pTrackAvailability.TryGetValue(trackPrefabPath, out LayerType trackAvailility))
                        if ((pLayersRequired & trackAvailility) != 0)
                            hasRequiredAvailabilityType = true;
            }

            if (pTrackCatsRequire != (TrackCategory)0)
                if (hasTrackCategory == false)
                    pMetaListRejections[metaIter] |= LayerRejection.TrackCategoryRequirementsNotMet;

            if (pTrackCatsExclude != (TrackCategory)0)
                if (hasRequiredTrackCategoryExclusion == false)
                    pMetaListRejections[metaIter] |= LayerRejection.TrackCategoriesExcluded;

            if (pTrackAvailability != null)
                if (pLayersRequired != (LayerType)0)
                    if (hasRequiredAvailabilityType == false)
                        pMetaListRejections[metaIter] |= LayerRejection.LayersRequiredUnavailable;

            // Any reason gathered so far, in either mode, keeps the meta out of pScratch.
            if (pMetaListRejections[metaIter] != 0)
                continue;

            //If we got here, we passed checks and may be able to use this metalayer.
            pScratch.Add(meta);
        }
    }

    /// <summary>
    /// A Function that builds a dictionary of track prefab paths and Flag bits telling which categories of layer we have matches for.
    /// </summary>
    private void ConstructTrackAvailabilityList(ref Dictionary<string, LayerType> pTrackDict, IList<TrackLayerMeta> pLayerMeta,
        LayerType pFlagToSet,
        LayerCategory pLayerCatsRequire, LayerCategory pLayerCatsExclude, TrackCategory pTrackCatsRequire, TrackCategory pTrackCatsExclude, string pLayerPathContains = null, string pTrackPathContains = null)
    {
        // Adds to pTrackDict without clearing it, so the caller clears it first. Each meta that
        // passes the layer category and path filters contributes all of its cached tracks that
        // pass the track filters.
        for (int layerIter = 0; layerIter < pLayerMeta.Count; layerIter++)
        {
            TrackLayerMeta layerMeta = pLayerMeta[layerIter];

            if (layerMeta.layerPrefab.MeetsLayerRequirements(pLayerCatsRequire, pLayerCatsExclude) == false)
                continue;

            if (pLayerPathContains != null)
                if (layerMeta.layerPath.Contains(pLayerPathContains) == false)
                    continue;

            foreach (KeyValuePair<string, TrackLayerCache> layerCacheEntry in layerMeta.trackLayerCaches)
            {
                // Unlike the layer path filter above, the track filter is also off for an empty
                // string.
                if (string.IsNullOrEmpty(pTrackPathContains) == false)
                    if (layerCacheEntry.Value.trackPrefabPath.Contains(pTrackPathContains) == false)
                        continue;

                if (layerCacheEntry.Value.trackPrefab.MeetsTrackRequirements(pTrackCatsRequire, pTrackCatsExclude) == false)
                    continue;

                string trackPrefabPath = layerCacheEntry.Value.trackPrefabPath;

                //List does not contain key.
                if (pTrackDict.TryGetValue(trackPrefabPath, out LayerType layerTypes) == false)
                {
                    pTrackDict.Add(trackPrefabPath, pFlagToSet);
                }
                else
                {
                    pTrackDict[trackPrefabPath] = layerTypes | pFlagToSet;
                }
            }
        }
    }

    /// <summary>
    /// Add tracks to a queue until the track Length or Count is satisfied.
    /// </summary>
    /// <returns> the actual Track Length attained by the queue</returns>
    public float EnqueueTracks(ref CyclicQueue<TrackQueueItem> pQueue, ref int pTracksAdded, Random pRandom, TrackBuilder pBuilder, ResourceMan.Context pThemeContext,
        EndlessTrackCriteriaData pCriteriaData, float pQueueTargetLength = -1, int pQueueTargetCount = -1, object pTrackNodeUserData = null)
    {
        // Unpacks the criteria object into the full overload; the track node user data is passed
        // through unchanged.
        return EnqueueTracks(ref pQueue, ref pTracksAdded, pRandom, pBuilder, pThemeContext, pQueueTargetLength, pQueueTargetCount, pCriteriaData.trackCatsRequire, pCriteriaData.trackCatsExclude, pCriteriaData.layersRequired,
            pCriteriaData.laneItemsRequire, pCriteriaData.laneItemsExclude,
            pCriteriaData.baseMeshesRequire, pCriteriaData.baseMeshesExclude,
            pCriteriaData.decorationsRequire, pCriteriaData.decorationsExclude,
            pCriteriaData.boostLayerRequire, pCriteriaData.boostLayerExclude, pCriteriaData.trackPathContains, pCriteriaData.laneItemPathContains, pCriteriaData.baseMeshPathContains, pTrackNodeUserData, pCriteriaData.errorReporting); 
    }
    

    public float EnqueueTracks(ref CyclicQueue<TrackQueueItem> pQueue, ref int pTracksAdded,
        Random pRandom, TrackBuilder pBuilder, ResourceMan.Context pThemeContext,
        float pQueueTargetLength = -1, int pQueueTargetCount = -1,
        TrackCategory pTrackCatsRequire = 0, TrackCategory pTrackCatsExclude = 0, LayerType pLayersRequired = 0,
        LayerCategory pLaneItemsRequire = 0, LayerCategory pLaneItemsExclude = 0,
        LayerCategory pBaseMeshesRequire = 0, LayerCategory pBaseMeshesExclude = 0,
        LayerCategory pDecorationsRequire = 0, LayerCategory pDecorationsExclude = 0,
        LayerCategory pBoostLayerRequire = 0, LayerCategory pBoostLayerExclude = 0,
        string pTrackPathContains = null, string pLaneItemPathContains = null, string pBaseMeshPathContains = null,
        object pTrackNodeUserData = null, ErrorReport pErrorReporting = ErrorReport.Any)
    {
        // Marks the instance busy while the shared scratch collections are being filled; every
        // return below resets this.
        this.inUse = true;
        /* 
         *Flags for what layers are available, will cause the creation of a new view of the metalayer lists with only valid items, to make random selection easier while filling the queue.
         * Mainly because not all layers in the track builder Skip for every type of combo. And not all combos use every single type of layer. 
         */

        if (pBuilder.themedLayerMatrices.AreMatricesLoadedForContext(pThemeContext) == false)
        {
            LogError(string.Format("TrackBuilder needs theme context:{0} building as builder.themedLayerMatrices does not have anything built/loaded", pThemeContext));
            this.inUse = false;
            return 0;
        }

        // The availability maps are instance fields from the last call and must be emptied before
        // ConstructTrackAvailabilityList adds to them.
        laneitemTrackAvailability.Clear();
        basemeshTrackAvailability.Clear();

        TrackLayerMatrix laneitemMatrix = pBuilder.themedLayerMatrices.GetMatrixWithContext(pThemeContext, ThemedLayerMatrices.MatrixLayer.Laneitems);
        TrackLayerMatrix boostMatrix = pBuilder.themedLayerMatrices.GetMatrixWithContext(pThemeContext, ThemedLayerMatrices.MatrixLayer.Boost);
        TrackLayerMatrix basemeshMatrix = pBuilder.themedLayerMatrices.GetMatrixWithContext(pThemeContext, ThemedLayerMatrices.MatrixLayer.BaseMeshes);
        TrackLayerMatrix decorationMatrix = pBuilder.themedLayerMatrices.GetMatrixWithContext(pThemeContext, ThemedLayerMatrices.MatrixLayer.Decorations);

        // Lane items and base meshes each get their own map from their own layer and track
        // filters; decoration and boost matrices only take part in the second pass.
        ConstructTrackAvailabilityList(ref this.laneitemTrackAvailability, laneitemMatrix.layerMetas, LayerType.LaneItems, pLaneItemsRequire, pLaneItemsExclude, pTrackCatsRequire, pTrackCatsExclude, pLaneItemPathContains, pTrackPathContains);
        ConstructTrackAvailabilityList(ref this.basemeshTrackAvailability, basemeshMatrix.layerMetas, LayerType.BaseMeshes, pBaseMeshesRequire, pBaseMeshesExclude, pTrackCatsRequire, pTrackCatsExclude, pBaseMeshPathContains, pTrackPathContains);

        combinedTrackAvailability.Clear();
        
        // A required kind acts as a join. Example with lane items on {T1,T2}, base meshes on
        // {T2,T3} and LaneItems required: this loop adds T1 and T2 as LaneItems; the next loop
        // skips T3 (no lane items) and marks T2 as LaneItems|BaseMeshes. With both kinds required
        // only tracks present in both maps survive.
        foreach (var item in laneitemTrackAvailability)
        {
            //Skip if not matching the intense set of criteria
            if ((pLayersRequired & LayerType.BaseMeshes) != 0)
                if (basemeshTrackAvailability.ContainsKey(item.Key) == false)
                    continue;

            //Just add or merge with combined dict.
            if (combinedTrackAvailability.ContainsKey(item.Key))
                combinedTrackAvailability[item.Key] = combinedTrackAvailability[item.Key] | LayerType.LaneItems;
            else
                combinedTrackAvailability.Add(item.Key, LayerType.LaneItems);
        }

        foreach (var item in basemeshTrackAvailability)
        {
            //Skip if not matching the intense set of criteria
            if ((pLayersRequired & LayerType.LaneItems) != 0)
                if (laneitemTrackAvailability.ContainsKey(item.Key) == false)
                    continue;


            //Just add or merge
            if (combinedTrackAvailability.ContainsKey(item.Key))
                combinedTrackAvailability[item.Key] = combinedTrackAvailability[item.Key] | LayerType.BaseMeshes;
            else
                combinedTrackAvailability.Add(item.Key, LayerType.BaseMeshes);
        }

        // No track passed all criteria, so neither fill branch could pick anything; the detailed
        // report is logged only if NoTracksAvailable is enabled, but 0 is returned in either case.
        if (combinedTrackAvailability.Count == 0)
        {
            if ((pErrorReporting & ErrorReport.NoTracksAvailable) != 0)
            {
                StringBuilder report = new StringBuilder(1024);

                report.AppendLine($"No track and layer combinations available for TrackQueue specifications. Check earlier output from TrackBuilder about layers that are skipped. " +
                    $"Then check check desired track is in the TrackSet, and check the layers are available and enabled for tracks in the layermatrix objects used by the TrackBuilder. " +
                    $"Check ThemeContext has basemesh layers built for compatible tracks. " +
                    $"Requirements were:");

                report.Append($"\n pThemeContext: {pThemeContext}");
                report.Append($"\n pTrackCatsRequire: {pTrackCatsRequire}");
                report.Append($"\n pTrackCatsExclude: {pTrackCatsExclude}");
                report.AppendLine();

                report.Append($"\n pLayersRequired: {pLayersRequired}");
                report.AppendLine();

                report.Append($"\n pLaneItemsRequire: {pLaneItemsRequire}");
                report.Append($"\n pLaneItemsExclude: {pLaneItemsExclude}");
                report.Append($"\n pBaseMeshesRequire: {pBaseMeshesRequire}");
                report.Append($"\n pBaseMeshesExclude: {pBaseMeshesExclude}");
                report.Append($"\n pDecorationsRequire: {pDecorationsRequire}");
                report.Append($"\n pDecorationsExclude: {pDecorationsExclude}");
                report.AppendLine();

                report.Append($"\n pLaneItemPathContains: {pLaneItemPathContains}");
                report.Append($"\n pBaseMeshPathContains: {pBaseMeshPathContains}");
                report.Append($"\n pTrackPathContains: {pTrackPathContains}");

                LogError(report.ToString());
            }

            this.inUse = false;
            return 0;
        }

        // tracksAddedAcc counts items pushed by this call; the second pass uses it to find them at
        // the back of the queue. pathLengthTotal sums only the new items' lengths and becomes the
        // return value.
        int tracksAddedAcc = 0;
        float pathLengthTotal = 0;

        //If we need to have laneitems on our track (always really should be)
        //And we have laneitems that match our track type spec. Use these combinations.
        //else we decide later to just pop in plain track layer objects.
        if ((pLayersRequired & LayerType.LaneItems) != 0)
        {
            
            // Filters lane-item metas against the combined map, so only metas with at least one
            // cached track there pass. Because no restrict path is given, each meta's caches are
            // checked across all their tracks.
            PopulateMetaList(ref metaListScratch, ref metaListRejectionScratch,
                laneitemMatrix.layerMetas,
                pThemeContext, pLaneItemsRequire, pLaneItemsExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, combinedTrackAvailability, null, pLaneItemPathContains, (logReportingLevel & LogReporting.DetailedLayerRejections) != 0);

            // No lane-item meta survived; the error report is logged when requested, and 0 is
            // returned with nothing pushed.
            if (metaListScratch.Count == 0)
            {
                if ((pErrorReporting & ErrorReport.NoLaneItemsAvailable) != 0)
                {
                    StringBuilder validationErrors = new StringBuilder(1024);

                    validationErrors.Append($"\n pThemeContext: {pThemeContext}");
                    validationErrors.Append("\n pQueueTargetLength: " + pQueueTargetLength);
                    validationErrors.Append("\n pQueueTargetCount: " + pQueueTargetCount);
                    validationErrors.Append("\n");

                    validationErrors.Append("\n pTrackCatsRequire: " + pTrackCatsRequire);
                    validationErrors.Append("\n pTrackCatsExclude: " + pTrackCatsExclude);
                    validationErrors.Append("\n");

                    validationErrors.Append("\n pLayersRequired: " + pLayersRequired);
                    validationErrors.Append("\n");

                    validationErrors.Append("\n pLaneItemsRequire: " + pLaneItemsRequire);
                    validationErrors.Append("\n pLaneItemsExclude: " + pLaneItemsExclude);
                    validationErrors.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire);
                    validationErrors.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude);
                    validationErrors.Append("\n pDecorationsRequire: " + pDecorationsRequire);
                    validationErrors.Append("\n pDecorationsExclude: " + pDecorationsExclude);
                    validationErrors.Append("\n pBoostLayerRequire: " + pBoostLayerRequire);
                    validationErrors.Append("\n pBoostLayerExclude: " + pBoostLayerExclude);
                    validationErrors.Append("\n");

                    validationErrors.Append("\n pLaneItemPathContains: " + pLaneItemPathContains);
                    validationErrors.Append("\n pBaseMeshPathContains: " + pBaseMeshPathContains);

                    validationErrors.Append("\n");
                    validationErrors.Append("\n");

                    // The report is given the matrix's full meta list rather than metaListScratch,
                    // because the rejection list is indexed by that full list and the scratch list
                    // holds only passing metas.
                    CompileValidRejectReport(ref validationErrors, laneitemMatrix.layerMetas, metaListRejectionScratch);

                    LogError($"No LaneItem layer & Track combo matched requirements. Check it has been added to the layer matrices, also check the track categories, track set, and Layer categories. Requirements & Rejection reasons:\n{validationErrors}");
                }
                this.inUse = false;
                return 0;
            }

            // Logged with Debug.Log rather than LogError, since it only lists the passing lane
            // items and the rejections.
            if ((logReportingLevel & LogReporting.AvailableLaneitems) != 0)
            {
                StringBuilder availableLaneitemLayers = new StringBuilder(1024);

                availableLaneitemLayers.AppendLine("[Track] Searched available Laneitems " + metaListScratch.Count + ":");

                availableLaneitemLayers.AppendLine("\n\nCriteria:");
                availableLaneitemLayers.Append($"\n pThemeContext: {pThemeContext}");
                availableLaneitemLayers.Append("\n pQueueTargetLength: " + pQueueTargetLength);
                availableLaneitemLayers.Append("\n pQueueTargetCount: " + pQueueTargetCount);
                availableLaneitemLayers.Append("\n");

                availableLaneitemLayers.Append("\n pTrackCatsRequire: " + pTrackCatsRequire);
                availableLaneitemLayers.Append("\n pTrackCatsExclude: " + pTrackCatsExclude);
                availableLaneitemLayers.Append("\n");

                availableLaneitemLayers.Append("\n pLayersRequired: " + pLayersRequired);
                availableLaneitemLayers.Append("\n");

                availableLaneitemLayers.Append("\n pLaneItemsRequire: " + pLaneItemsRequire);
                availableLaneitemLayers.Append("\n pLaneItemsExclude: " + pLaneItemsExclude);
                availableLaneitemLayers.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire);
                availableLaneitemLayers.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude);
                availableLaneitemLayers.Append("\n pDecorationsRequire: " + pDecorationsRequire);
                availableLaneitemLayers.Append("\n pDecorationsExclude: " + pDecorationsExclude);
                availableLaneitemLayers.Append("\n pBoostLayerRequire: " + pBoostLayerRequire);
                availableLaneitemLayers.Append("\n pBoostLayerExclude: " + pBoostLayerExclude);
                availableLaneitemLayers.Append("\n");

                availableLaneitemLayers.Append("\n pLaneItemPathContains: " + pLaneItemPathContains);
                availableLaneitemLayers.Append("\n pBaseMeshPathContains: " + pBaseMeshPathContains);

                CompileValidRejectReport(ref availableLaneitemLayers, laneitemMatrix.layerMetas, metaListRejectionScratch);


                Debug.Log(availableLaneitemLayers.ToString());
            }

            // Shuffling once and then walking in order spreads lane items across the queue and
            // repeats none until the list is used up.
            Random_Shuffle.Shuffle(pRandom, metaListScratch);

            // laneItemIter starts at -1 so the pre-increment in the loop makes the first index 0.
            int safetyIter = 0;
            int queueTracksIter = 0;
            int laneItemIter = -1;

            while (true)
            {
                // A target of -1 disables that limit. When both are -1 only the safety cap below
                // ends the loop.
                if (pQueueTargetLength != -1)
                    if (pathLengthTotal >= pQueueTargetLength)
                        break;

                if (pQueueTargetCount != -1)
                    if (queueTracksIter >= pQueueTargetCount)
                        break;

                // The post-increment lets iterations with safetyIter 0 through 1000 run, so at
                // most 1001 items are pushed before the breakout is logged.
                if (safetyIter++ > 1000)
                {
                    LogError("[Track]  Search Breakout:" + safetyIter);
                    break;
                }

                //Go to next item.
                if ((++laneItemIter) >= metaListScratch.Count)
                {
                    // The shuffled list is exhausted, so it restarts from the top in the same
                    // order.
                    laneItemIter = 0;

                    // When enabled, this report is logged on every wrap, not just the first.
                    if ((pErrorReporting & ErrorReport.LaneItemsRepeated) != 0)
                    {
                        StringBuilder validationErrors = new StringBuilder(1024);

                        validationErrors.Append("Track QueueConstructor had to repeat laneItem layers to fill length:" + pQueueTargetLength + " meters or track count:" + pQueueTargetCount + ". Found " + metaListScratch.Count + " valid lane item layers & valid tracks using spec:\n");

                        validationErrors.Append($"\n pThemeContext: {pThemeContext}");
                        validationErrors.Append("\n pQueueTargetLength: " + pQueueTargetLength);
                        validationErrors.Append("\n pQueueTargetCount: " + pQueueTargetCount);
                        validationErrors.Append("\n");

                        validationErrors.Append("\n pTrackCatsRequire: " + pTrackCatsRequire);
                        validationErrors.Append("\n pTrackCatsExclude: " + pTrackCatsExclude);
                        validationErrors.Append("\n");

                        validationErrors.Append("\n pLayersRequired: " + pLayersRequired);
                        validationErrors.Append("\n");

                        validationErrors.Append("\n pLaneItemsRequire: " + pLaneItemsRequire);
                        validationErrors.Append("\n pLaneItemsExclude: " + pLaneItemsExclude);
                        validationErrors.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire);
                        validationErrors.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude);
                        validationErrors.Append("\n pDecorationsRequire: " + pDecorationsRequire);
                        validationErrors.Append("\n pDecorationsExclude: " + pDecorationsExclude);
                        validationErrors.Append("\n");

                        validationErrors.Append("\n pLaneItemPathContains: " + pLaneItemPathContains);
                        validationErrors.Append("\n pBaseMeshPathContains: " + pBaseMeshPathContains);

                        validationErrors.Append("\n");
                        validationErrors.Append("\n");

                        // metaListRejectionScratch still holds the lane-item results here, since
                        // the later PopulateMetaList calls only run after this loop.
                        CompileValidRejectReport(ref validationErrors, laneitemMatrix.layerMetas, metaListRejectionScratch);

                        LogError(validationErrors.ToString());
                    }
                }
                    



                TrackLayerMeta laneItemMeta = metaListScratch[laneItemIter];

                TrackLayerCache trackLayerCache = null;

                // Only caches whose key is in the combined map may be used, which keeps the chosen
                // track within the track criteria and the required layer kinds.
                trackLayerCacheAvailability.Clear();
                foreach (var entry in laneItemMeta.trackLayerCaches)
                {
                    if (combinedTrackAvailability.ContainsKey(entry.Key))
                        trackLayerCacheAvailability.Add(entry.Value);
                }

                if (trackLayerCacheAvailability.Count > 0)
                {
                    // Picks one eligible track for this lane item at random; the item gets the
                    // lane item path now, while base mesh, decoration and boost are filled in by
                    // the second pass.
                    int index = pRandom.NextInt(0, trackLayerCacheAvailability.Count);
                    trackLayerCache = trackLayerCacheAvailability[index];

                    TrackQueueItem queueItem = new TrackQueueItem();
                    tracksAddedAcc++;
                    
                    queueItem.laneitem = metaListScratch[laneItemIter].layerPath; ;

                    queueItem.trackPrefabPath = trackLayerCache.trackPrefabPath;
                    queueItem.themeContext = pThemeContext;
                    queueItem.approxLength = trackLayerCache.trackLength;
                    queueItem.userData = pTrackNodeUserData;

                    pQueue.PushBack(queueItem);
                }
                else
                {
                    // The loop throws rather than skipping a lane item with no eligible track. An
                    // exception leaves the items already pushed in the queue.
                    throw new Exception("Expected a TrackLayer to have a valid track at this point in QueueConstruction query");
                }

                // The cache's track length is added here, and that length is the one tested
                // against pQueueTargetLength at the top of the loop.
                if (trackLayerCache != null)
                    pathLengthTotal += trackLayerCache.trackLength;

                queueTracksIter++;
            }
        }
        else
        {
            // Add Track layer chunks - since we aren't bothering to verify they are compatible (They aren't in the TrackLayerMatix)                        
            int queueTracksIter = 0;
            // This branch has the same stop rules and 1001-item cap as the lane-item loop, but its
            // items get no lane item path.
            int safetyIter = 0;
            while (true)
            {
                if (pQueueTargetLength != -1)
                    if (pathLengthTotal >= pQueueTargetLength)
                        break;

                if (pQueueTargetCount != -1)
                    if (queueTracksIter >= pQueueTargetCount)
                        break;

                if (safetyIter++ > 1000)
                {
                    LogError("[Track]  Search Breakout:" + safetyIter);
                    break;
                }

                // System.Random.Next excludes its upper bound, so index is 0 to Count-1. MoveNext
                // runs before the index test, so the enumerator stops on element number index: for
                // index 2 it moves three times while index goes 2,1,0, and Current is the third
                // entry.
                int index = pRandom.Next(0, combinedTrackAvailability.Count);
                var availabilityEnumerator = combinedTrackAvailability.GetEnumerator();
                while (availabilityEnumerator.MoveNext() && index > 0)
                    index--;

                string trackPrefabPath = availabilityEnumerator.Current.Key;
                TrackNodePool pool;
                // Length comes from the builder's pool for that track path rather than from a
                // layer cache, and the pool result is used without checking the return value.
                pBuilder.TryGetPool(trackPrefabPath, out pool);

                pathLengthTotal += pool.approxTrackLength;
                queueTracksIter++;

                TrackQueueItem queueItem = new TrackQueueItem();
                tracksAddedAcc++;
                queueItem.themeContext = pThemeContext;
                queueItem.trackPrefabPath = trackPrefabPath;
                queueItem.approxLength = pool.approxTrackLength;
                queueItem.userData = pTrackNodeUserData;

                pQueue.PushBack(queueItem);
            }
        }

        // Emptied so that the dedup for this call's second pass starts fresh.
        tracksAddedScratch.Clear(); //For determining which tracks need basemeshes set

        //Either of those branches built the queue entries, but didn't fill in the rest. Do so her.
        for (int addedIter = 0; addedIter < tracksAddedAcc; addedIter++)
        {
            // New items are the last tracksAddedAcc entries: if the queue held 5 and 3 were added,
            // count is 8 and the indices are 5, 6 and 7.
            var queueIndexOfAdd = pQueue.count - tracksAddedAcc + addedIter;
            var trackPath = pQueue[queueIndexOfAdd].trackPrefabPath;

            //Skip already processed.
            if (tracksAddedScratch.ContainsKey(trackPath))
                continue;

            // Reuses metaListScratch, so the lane-item list is lost from here on. The track
            // availability map is null, which turns off the pLayersRequired rule, while the
            // restrict path limits base meshes to ones cached for this track.
            PopulateMetaList(ref metaListScratch, ref metaListRejectionScratch, 
                basemeshMatrix.layerMetas,
                pThemeContext, pBaseMeshesRequire, pBaseMeshesExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, null, trackPath, pBaseMeshPathContains, (logReportingLevel & LogReporting.DetailedLayerRejections) != 0);
            Random_Shuffle.Shuffle(pRandom, metaListScratch);

            int metaStartIndex = 0;
            // Every new item on this track gets the next shuffled base mesh, cycling through them:
            // with items on track T and metas [M1,M2], three items receive M1, M2 and M1.
            if (metaListScratch.Count > 0)
            {
                for (int subIter = 0; subIter < tracksAddedAcc; subIter++)
                {
                    var subQueueIndexOfAdd = pQueue.count - tracksAddedAcc + subIter;
                    var subTrackPath = pQueue[subQueueIndexOfAdd];

                    if (subTrackPath.trackPrefabPath == trackPath)
                    {
                        TrackLayerMeta meta = metaListScratch[metaStartIndex];
                        subTrackPath.baseMesh = meta.layerPath;

                        if ((++metaStartIndex) >= metaListScratch.Count)
                            metaStartIndex = 0;
                    }
                }
            }
            else if ((pLayersRequired & LayerType.BaseMeshes) == LayerType.BaseMeshes)
            {
                // This is an error only when base meshes are required; otherwise items keep no
                // base mesh. Returning here leaves the pushed items in the queue, does not add to
                // pTracksAdded and returns 0 instead of the length.
                StringBuilder validationErrors = new StringBuilder(1024);

                validationErrors.Append("No " + LayerType.BaseMeshes + " layer & Track combination fits requirements. Check track categories, track set, Layer categories, and layer matrix.:\n");

                validationErrors.Append($"\n pThemeContext: {pThemeContext}");
                validationErrors.Append("\n pQueueTargetLength: " + pQueueTargetLength);
                validationErrors.Append("\n pQueueTargetCount: " + pQueueTargetCount);
                validationErrors.Append("\n");

                validationErrors.Append("\n pTrackCatsRequire: " + pTrackCatsRequire);
                validationErrors.Append("\n pTrackCatsExclude: " + pTrackCatsExclude);
                validationErrors.Append("\n");

                validationErrors.Append("\n pLayersRequired: " + pLayersRequired);
                validationErrors.Append("\n");

                validationErrors.Append("\n pLaneItemsRequire: " + pLaneItemsRequire);
                validationErrors.Append("\n pLaneItemsExclude: " + pLaneItemsExclude);
                validationErrors.Append("\n pBaseMeshesRequire: " + pBaseMeshesRequire);
                validationErrors.Append("\n pBaseMeshesExclude: " + pBaseMeshesExclude);
                validationErrors.Append("\n pDecorationsRequire: " + pDecorationsRequire);
                validationErrors.Append("\n pDecorationsExclude: " + pDecorationsExclude);
                validationErrors.Append("\n pBoostLayerRequire: " + pBoostLayerRequire);
                validationErrors.Append("\n pBoostLayerExclude: " + pBoostLayerExclude);
                validationErrors.Append("\n");

                validationErrors.Append("\n pLaneItemNameContains: " + pLaneItemPathContains);
                validationErrors.Append("\n pRestrictToTrackPath: " + trackPath);

                validationErrors.Append("\n");
                validationErrors.Append("\n");

                // The rejection list here is the one from the base-mesh call for this track, so
                // the report lines up with the base-mesh matrix.
                CompileValidRejectReport(ref validationErrors, basemeshMatrix.layerMetas, metaListRejectionScratch);

                LogError(validationErrors.ToString());

                this.inUse = false;
                return 0;
            }

            /////////  Collection of Decorations...
            PopulateMetaList(ref metaListScratch, ref metaListRejectionScratch, 
                decorationMatrix.layerMetas,
                pThemeContext, pDecorationsRequire, pDecorationsExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, null, trackPath, null, (logReportingLevel & LogReporting.DetailedLayerRejections) != 0);
            // Decorations use the same per-track, shuffled round-robin as base meshes but with no
            // path filter, and an empty result is not an error.
            Random_Shuffle.Shuffle(pRandom, metaListScratch);

            // The index is reset so each layer kind starts at the front of its own shuffled list.
            metaStartIndex = 0;
            if (metaListScratch.Count > 0)
            {
                for (int subIter = 0; subIter < tracksAddedAcc; subIter++)
                {
                    var subQueueIndexOfAdd = pQueue.count - tracksAddedAcc + subIter;
                    var subTrackPath = pQueue[subQueueIndexOfAdd];

                    if (subTrackPath.trackPrefabPath == trackPath)
                    {
                        TrackLayerMeta meta = metaListScratch[metaStartIndex];
                        subTrackPath.decoration = meta.layerPath;
                        if ((++metaStartIndex) >= metaListScratch.Count)
                            metaStartIndex = 0;
                    }
                }
            }


            /////////  Collection of Boosts
            //NOT NECESSARILY required

            PopulateMetaList(ref metaListScratch, ref metaListRejectionScratch, 
                boostMatrix.layerMetas,
                pThemeContext, pBoostLayerRequire, pBoostLayerExclude, pTrackCatsRequire, pTrackCatsExclude, pLayersRequired, null, trackPath, null, (logReportingLevel & LogReporting.DetailedLayerRejections) != 0);
            // Boost assignment repeats the decoration pattern with the boost criteria; tracks with
            // no matching boost meta keep no boost layer.
            Random_Shuffle.Shuffle(pRandom, metaListScratch);

            metaStartIndex = 0;
            if (metaListScratch.Count > 0)
            {
                for (int subIter = 0; subIter < tracksAddedAcc; subIter++)
                {
                    var subQueueIndexOfAdd = pQueue.count - tracksAddedAcc + subIter;
                    var subTrackPath = pQueue[subQueueIndexOfAdd];
                    if (subTrackPath.trackPrefabPath == trackPath)
                    {
                        TrackLayerMeta meta = metaListScratch[metaStartIndex];
                        subTrackPath.boostLayer = meta.layerPath;
                        if ((++metaStartIndex) >= metaListScratch.Count)
                            metaStartIndex = 0;
                    }
                }
            }

            // Recorded only after all three layer kinds are assigned, so later items with this
            // path are skipped by the check at the top of the loop.
            tracksAddedScratch.Add(trackPath, 0);
        }

        // On success the caller's running count grows by the items added in this call, and the
        // returned length covers only those items, not the whole queue.
        inUse = false;
        pTracksAdded += tracksAddedAcc;
        return pathLengthTotal;
    }

    /// <summary>
    /// Passes the message and optional context object on to MoonBug.LogError; the static methods
    /// above route their errors through here.
    /// </summary>
    public static void LogError(string pMessage, UnityEngine.Object pObject = null)
    {
        MoonBug.LogError(pMessage, pObject);
    }

    /// <summary>
    /// Loop thru the and compile the list of rejections into a text list by layer
    /// </summary>
    /// <param name="pResults">String builder to be appended to, None of the contents will be cleared</param>
    /// <param name="pMeta">List Of Metalayers</param>
    /// <param name="pRejections">List of rejection flags by layer index</param>
    private static void CompileValidRejectReport(ref StringBuilder pResults, List<TrackLayerMeta> pMeta, 
        List<LayerRejection> pRejections)
    {
        // Valid and rejected metas are written into separate builders in one pass, so the final
        // output lists all valid metas before all rejected ones, each with its original index.
        StringBuilder valids = new StringBuilder(1024);
        StringBuilder rejections = new StringBuilder(1024);
        StringBuilder matrix;
        int validCount = 0;
        int rejectCount = 0;

        for (int metaIter = 0; metaIter < pMeta.Count; metaIter++)
        {

            // pRejections must hold at least pMeta.Count entries aligned by index, so it has to
            // come from the PopulateMetaList call that was given this same meta list.
            if (pRejections[metaIter] == 0)
            {
                matrix = valids;
                validCount++;
            }
            else
            {
                matrix = rejections;
                rejectCount++;

            }

            // The "d3" format zero-pads the index to three digits, so index 7 prints as 007.
            matrix.Append("\n  " + metaIter.ToString("d3") + " " + pMeta[metaIter].layerPath);

            if (pRejections[metaIter] != 0)
            {
                //Pad Space
                int spaces = 100 - pMeta[metaIter].layerPath.Length;

                // Pads rejected lines so their reasons start in one column; with a 40-character
                // path, 60 spaces are added, and a path of 100 or more characters gets none.
                while (spaces-- > 0)
                    matrix.Append(" ");

                // Because LayerRejection is a Flags enum, a combined value prints as
                // comma-separated names, for example "ThemeExcluded, NoRequiredTheme".
                matrix.Append(pRejections[metaIter]);
            }
        }

        // Adds summary counts ahead of each section; nothing in pResults is cleared, so the report
        // is appended after whatever the caller already wrote.
        pResults.AppendFormat("\n\nValid {0}/{1} :", validCount, pMeta.Count);
        pResults.Append(valids);
        pResults.AppendFormat("\n\nRejections{0}/{1} :", rejectCount, pMeta.Count);
        pResults.Append(rejections);
    }
}
