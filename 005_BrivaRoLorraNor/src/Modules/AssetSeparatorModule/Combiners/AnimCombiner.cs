/*
 * Restores animation clips on a loaded prefab from clips loaded separately. It acts only when the
 * prefab's resource path is in the animation database. It then walks each listed component path,
 * finds that transform's Animation component and fills it from the loaded-assets map, which is
 * keyed by each clip entry's replacement path. A missing clip does not stop the pass. The message
 * for the last missing clip comes back through lError, which stays null when every clip was found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners
{
    public class AnimCombiner : ICombiner
    {
        private AnimationDatabase m_AnimDatabase;

        public AnimCombiner(AnimationDatabase lAnimDatabase)
        {
            m_AnimDatabase = lAnimDatabase;
        }

        public void OnProjectPrefabLoaded(string lResourcePath, UnityEngine.Object lPrefab, Dictionary<string, UnityEngine.Object> lLoadedAssets, out string lError)
        {
            GameObject gameObject = lPrefab as GameObject;

            lError = null;
            string bufferedError = null;
            if (gameObject)
            {
                var goRoot = gameObject.transform;
                AnimationPrefabEntry animPrefabEntry;
                if (m_AnimDatabase.AnimPrefabs.TryGetValue(lResourcePath, out animPrefabEntry))
                {
                    for(int i = 0; i < animPrefabEntry.m_Components.Count; ++i)
                    {
                        AnimationComponentEntry animComponentEntry = animPrefabEntry.m_Components[i];
                        var goComponentTransform = goRoot.Find(animComponentEntry.m_ComponentPath);
                        var animationComp = goComponentTransform.GetComponent<Animation>();
                        // -1 leaves the component's default clip untouched. Any other index sets
                        // it, to null if the replacement clip was not loaded.
                        if(animComponentEntry.m_RootAnimClipIndex != -1)
                        {
                            animationComp.clip = GetLoadedAnimationClip(lLoadedAssets, lResourcePath, animComponentEntry.m_RootAnimClipIndex, ref bufferedError);
                        }
                        // Each listed clip is added under its own name. Clips not found are
                        // skipped but still recorded in bufferedError.
                        for(int animIdx = 0; animIdx < animComponentEntry.m_AnimClipIndices.Count; ++animIdx)
                        {
                            int clipIndex = animComponentEntry.m_AnimClipIndices[animIdx];
                            AnimationClip animationClip = GetLoadedAnimationClip(lLoadedAssets, lResourcePath, clipIndex, ref bufferedError);
                            if (animationClip != null)
                            {
                                animationComp.AddClip(animationClip, animationClip.name);
                            }
                        }
                    }
                }
            }
            if(!string.IsNullOrEmpty(bufferedError))
            {
                lError = bufferedError;
            }
        }

        /// <summary>
        /// Reads the replacement path of entry lClipIndex; for example, index 2 reads
        /// m_AnimEntries[2].m_ReplacementClipPath. It returns the object loaded under that path,
        /// cast to AnimationClip. When that path is absent it overwrites lError and returns null.
        /// </summary>
        private AnimationClip GetLoadedAnimationClip(Dictionary<string, UnityEngine.Object> lLoadedAssets, string lSourcePrefabResource, int lClipIndex, ref string lError)
        {
            string bundledClipResPath = m_AnimDatabase.m_AnimEntries[lClipIndex].m_ReplacementClipPath;
            UnityEngine.Object outObject;
            if (lLoadedAssets.TryGetValue(bundledClipResPath, out outObject))
            {
                return (AnimationClip)outObject;
            }
            lError = string.Format("Expected {0} to be in loaded assets for prefab: {1}", bundledClipResPath, lSourcePrefabResource);

            return null;
        }
    }
}
