/*
 * Keeps loaded track layer matrices per layer, in dictionaries keyed by theme name, and resolves
 * them against theme contexts. Initialise stores the decoration level and the four asset paths.
 * LoadLayerMatricesForThemes then takes each layer path and context, picks the latest theme in the
 * context that has the file, builds that theme's matrix once and records the context against it.
 * Lookups scan a context from its last theme to its first, so later themes win.
 * UnloadLayerMatricesForThemes drops context references and destroys matrices left with none, and
 * BuildPoolRequirements finishes pooling for matrices not yet built.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using ResourceMan;
using System;

/// <summary>
/// Provides fast and random access to TrackLayerMatrix assets.
/// Algorithm builds TrackSegmentPool object and arrays meant for quick matrix search.
/// </summary>
public class ThemedLayerMatrices : MonoBehaviour
{
    public const int kMatrixLayerNum = 4;       // Just uses to make arrays as small as possible. Keep consistent with MatrixLayer enum

    /// <summary>
    /// Values double as indices into the layer dictionary array and into the path array Initialise
    /// builds, in the order lane items, boost, base meshes, decorations.
    /// </summary>
    public enum MatrixLayer
    {
        Laneitems = 0,
        Boost = 1,
        BaseMeshes = 2,
        Decorations = 3
    }
    [System.Serializable]
    public class Entry
    {
        public MatrixLayer matrixLayer;
        public string theme;
        public TrackLayerMatrix matrix;

        /// <summary>
        /// Holds one item per load of a context that resolved to this entry, duplicates included.
        /// It serves as a reference count, and the entry is destroyed on unload once it is empty.
        /// </summary>
        public List<ResourceMan.Context> themeContextReferences = new List<ResourceMan.Context>();

        public void ValidateForActiveThemeContexts()
        {
            for (int l_iThemeContext = 0; l_iThemeContext < themeContextReferences.Count; l_iThemeContext++)
            {
                matrix.ValidateForTheme(themeContextReferences[l_iThemeContext]);
            }
        }
    }

    private Dictionary<string, Entry>[] entriesByTheme;
    private DecorationLevel decorationlevel;
    private string[] trackLayerMatrixPaths;

    public void Initialise(DecorationLevel pDecorationLevel, string pLaneItemPath, string pBoostLayerPath, string pBaseMeshPath, string pDecorationPath)
    {
        decorationlevel = pDecorationLevel;
        // The order must match MatrixLayer, since loading casts each path's index to the layer it
        // fills.
        trackLayerMatrixPaths = new string[] { pLaneItemPath, pBoostLayerPath, pBaseMeshPath, pDecorationPath };
    }

    public TrackLayerMatrix GetMatrixWithContext(Context pThemeContext, MatrixLayer pLayer)
    {
        TrackLayerMatrix l_Matrix = GetLayerMatrix(pThemeContext, ref entriesByTheme[(int)pLayer]);
        return l_Matrix;
    }

    public List<TrackLayerMatrix> GetAllMatricesWithContext(Context pThemeContext)
    {
        List<TrackLayerMatrix> l_AllMatrices = new List<TrackLayerMatrix>();

        for (int l_iMatrixLayer = 0; l_iMatrixLayer < entriesByTheme.Length; l_iMatrixLayer++)
        {
            TrackLayerMatrix l_MatrixForContext = GetMatrixWithContext(pThemeContext, (MatrixLayer)l_iMatrixLayer);
            if (l_MatrixForContext != null)
                l_AllMatrices.Add(l_MatrixForContext);
        }
        return l_AllMatrices;
    }

    /// <summary>
    /// Returns true as soon as any single layer resolves a matrix for the context, not only when
    /// all of them do.
    /// </summary>
    public bool AreMatricesLoadedForContext(Context pThemeContext)
    {
        for (int l_iMatrixLayer = 0; l_iMatrixLayer < entriesByTheme.Length; l_iMatrixLayer++)
        {
            TrackLayerMatrix l_MatrixForContext = GetMatrixWithContext(pThemeContext, (MatrixLayer)l_iMatrixLayer);
            if (l_MatrixForContext != null)
                return true;
        }
        return false;
    }

    public void RunValidation()
    {
        // Every entry's matrix is validated once per context that references it.
        for (int l_iThemedMatrices = 0; l_iThemedMatrices < entriesByTheme.Length; l_iThemedMatrices++)
            foreach (var l_MatricesEntry in entriesByTheme[l_iThemedMatrices])
            {
                l_MatricesEntry.Value.ValidateForActiveThemeContexts();
            }
    }


    bool TryGetLayerMatrixEntry(string pTheme, MatrixLayer pLayer, out Entry pMatrixEntry)
    {
        return entriesByTheme[(int)pLayer].TryGetValue(pTheme, out pMatrixEntry);
    }

    TrackLayerMatrix GetLayerMatrix(Context pThemeContext, ref Dictionary<string, Entry> pMatrices)
    {
        Entry l_CurrentMatrix;
        // Walks the context from its last theme to its first and returns the first hit. Example:
        // for a context of a common theme followed by a desert theme, with both present in the
        // dictionary, the desert matrix is returned.
        for (int l_iTheme = pThemeContext.count - 1; l_iTheme >= 0; l_iTheme--)
        {
            if (pMatrices.TryGetValue(pThemeContext[l_iTheme], out l_CurrentMatrix))
            {
                return l_CurrentMatrix.matrix;
            }
        }
        return null;
    }

    public List<TrackLayerMatrix> GetAllLayerMatrices()
    {
        List<TrackLayerMatrix> l_AllMatrices = new List<TrackLayerMatrix>();
        for (int l_iLayer = 0; l_iLayer < entriesByTheme.Length; l_iLayer++)
        {
            foreach (var v in entriesByTheme[l_iLayer])
            {
                l_AllMatrices.Add(v.Value.matrix);
            }
        }
        return l_AllMatrices;
    }

    public List<Entry> GetAllEntries()
    {
        List<Entry> l_AllEntries = new List<Entry>();
        // Returns an empty list when nothing has been loaded yet.
        if (entriesByTheme != null)
        {
            for (int l_iLayer = 0; l_iLayer < entriesByTheme.Length; l_iLayer++)
            {
                foreach (var v in entriesByTheme[l_iLayer])
                {
                    l_AllEntries.Add(v.Value);
                }
            }
        }
        return l_AllEntries;
    }

    public System.Collections.IEnumerator LoadLayerMatricesForThemes(IList<ResourceMan.Context> pLoadForThemes, Dictionary<string, TrackNodePool> pTrackPool, YieldTimer pYieldTimer, Action<float> pOnProgress = null)
    {
        if (entriesByTheme == null)
        {
            // Created on the first load and kept across unloads, with one dictionary per asset
            // path.
            entriesByTheme = new Dictionary<string, Entry>[trackLayerMatrixPaths.Length];       // not releasing these, storage overhead is small
            for (int l_iLayer = 0; l_iLayer < entriesByTheme.Length; l_iLayer++)
                entriesByTheme[l_iLayer] = new Dictionary<string, Entry>();
            
        }

        // Example: two contexts and four paths make 8 jobs.
        int totalJobs = pLoadForThemes.Count * trackLayerMatrixPaths.Length;

        // Load matrices
        for (int l_iLayer = 0; l_iLayer < trackLayerMatrixPaths.Length; l_iLayer++)
        {
            var l_MatrixPath = trackLayerMatrixPaths[l_iLayer];
            MatrixLayer l_Layer = (MatrixLayer)l_iLayer;

            for (int l_iTheme = 0; l_iTheme < pLoadForThemes.Count; l_iTheme++)
            {
                // Resolves to the latest theme in the context that has this path, so several
                // contexts can share one entry.
                string l_MatrixTheme = FindThemeForAssetPath(pLoadForThemes[l_iTheme], l_MatrixPath);       // take care, themes outside of the theme rotation (ie wildcards in folders like _Common) is not fully supported yet. 
                if (l_MatrixTheme == null)
                {
                    Debug.LogError(string.Format("TrackBuilder could not load TrackLayerMatrixData at path: {0} with ThemeContext: {1}\n", l_MatrixPath, pLoadForThemes[l_iTheme]), gameObject);
                    // A path with no matching theme is skipped for that context, so no reference
                    // is recorded for it.
                    continue;
                }
                else
                {
                    Entry l_CurrentMatrix;
                    if (!TryGetLayerMatrixEntry(l_MatrixTheme, l_Layer, out l_CurrentMatrix))
                    {
                        // Only the first context to resolve to this theme loads and builds the
                        // matrix; later ones just add a reference below.
                        TrackLayerMatrixData l_MatrixData = ResourceMan.ResMan.Instance.LoadObjectWithTheme<TrackLayerMatrixData>(l_MatrixTheme, l_MatrixPath);
                        l_MatrixData.RunValidation();

                        TrackLayerMatrix l_TrackLayerMatrix = new GameObject(ResourceMan.ResMan.PrettyAssetName(l_MatrixPath)).AddComponent<TrackLayerMatrix>();

                        // Trap the state machine and pass the call through until the asset is loaded
                        System.Collections.IEnumerator l_UpdateMatrixDataState = l_TrackLayerMatrix.SetData(pLoadForThemes[l_iTheme], pLoadForThemes, l_MatrixData, pTrackPool, decorationlevel, pYieldTimer);
                        // Steps the matrix's setup enumerator by hand, yielding a frame between
                        // steps and telling the timer it resumed, so setup spreads over frames
                        // inside this coroutine.
                        while (l_UpdateMatrixDataState.MoveNext())
                        {
                            yield return null;
                            pYieldTimer.ResumedFromYield();
                        }

                        // Groups matrices under a child transform named after their theme.
                        l_TrackLayerMatrix.transform.parent = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, l_MatrixTheme);

                        // Store data in entry
                        l_CurrentMatrix = new Entry() { matrixLayer = l_Layer, theme = l_MatrixTheme, matrix = l_TrackLayerMatrix };
                        entriesByTheme[(int)l_Layer].Add(l_MatrixTheme, l_CurrentMatrix);
                    }
                    l_CurrentMatrix.themeContextReferences.Add(pLoadForThemes[l_iTheme]);
                    // Progress is reported before the next job starts, so it runs from 0 to (total
                    // - 1)/total; with 8 jobs, layer 1 and context 1 report 3/8 = 0.375.
                    int job = l_iTheme + (l_iLayer * pLoadForThemes.Count);
                    if (pOnProgress != null)
                        pOnProgress(job / (float)totalJobs);
                    if (pYieldTimer.ShouldYield())
                    {
                        yield return new WaitForSeconds(0);
                        pYieldTimer.ResumedFromYield();
                    }
                }
            }
        }
    }

    public System.Collections.IEnumerator UnloadLayerMatricesForThemes(IList<ResourceMan.Context> pThemeContexts, YieldTimer pTimer, Action<float> pOnProgress = null)
    {
        yield return null;
        List<Entry> matricesToDestroy = new List<Entry>();
        var allMatrices = GetAllEntries();
        for (int i = 0; i < allMatrices.Count; i++)
        {
            Entry matrixEntry = allMatrices[i];
            for (int j = 0; j < pThemeContexts.Count; j++)
            {
                Context unloadTheme = pThemeContexts[j];
                // Removes the last occurrence of each listed context, so a context listed twice
                // removes two references.
                int index = matrixEntry.themeContextReferences.LastIndexOf(unloadTheme);
                if (index != -1)
                {
                    matrixEntry.themeContextReferences.RemoveAt(index);
                    if (matrixEntry.themeContextReferences.Count == 0)
                    {
                        matricesToDestroy.Add(matrixEntry);
                        // The entry leaves its dictionary at once, so lookups stop finding it
                        // while its object still waits to be destroyed. The loop walks the list
                        // GetAllEntries returned, which this removal does not change.
                        entriesByTheme[(int)matrixEntry.matrixLayer].Remove(matrixEntry.theme);
                    }
                }
            }
        }
        for (int i = 0; i < matricesToDestroy.Count; i++)
        {
            // Destroys one matrix object per frame, forcing the timer to yield each time.
            UnityEngine.Object.Destroy(matricesToDestroy[i].matrix.gameObject);
            pTimer.ForceYield();
            yield return null;
        }
    }

    public System.Collections.IEnumerator BuildPoolRequirements(float pMaxViewableDistance, float pMaxObjectDistance, YieldTimer pYieldTimer, Action<float> pOnProgressReport = null)
    {
        List<TrackLayerMatrix> matrices = new List<TrackLayerMatrix>();
        for (int l_iLayer = 0; l_iLayer < entriesByTheme.Length; l_iLayer++)
        {
            foreach (var v in entriesByTheme[l_iLayer])
            {
                TrackLayerMatrix m = v.Value.matrix;
                // Matrices whose requirements are already built are left out, so calling this
                // again after more loads only works on the new ones.
                if (!m.AreAssetRequirementsBuilt())
                    matrices.Add(m);
            }
        }

        for (int i = 0; i < matrices.Count; i++)
        {
            // Progress combines finished matrices with the current one's fraction: with 4
            // matrices, the second one at half done reports (1 + 0.5)/4 = 0.375.
            var buildRequirementsForTrackMatrix = matrices[i].BuildPoolRequirements(decorationlevel, pMaxViewableDistance, pMaxObjectDistance, pYieldTimer,
                progress => {
                    if(pOnProgressReport != null) 
                        pOnProgressReport((i + progress) / matrices.Count);
                });
            
            // Steps the inner enumerator within this frame until the timer asks to yield, and only
            // then passes its current value out; inner yields in between are not waited on.
            while (buildRequirementsForTrackMatrix.MoveNext())
            {
                if (pYieldTimer.ShouldYield())
                {
                    yield return buildRequirementsForTrackMatrix.Current;
                    pYieldTimer.ResumedFromYield();
                }
            }
        }
    }

    string FindThemeForAssetPath(ResourceMan.Context pThemeContext, string pPath)
    {
        // Uses the same last-to-first order as GetLayerMatrix, checking whether the resource
        // manager has the file under each theme, and returns null when no theme has it.
        for (int i = pThemeContext.count - 1; i >= 0; i--)
            if (ResourceMan.ResMan.Instance.HasFile(pThemeContext[i], pPath))
                return pThemeContext[i];
        return null;
    }
}
