/*
 * Puts separately loaded meshes back onto a loaded prefab. It acts only when the prefab's resource
 * path is in the mesh database. It goes through the MeshFilter entries first and then the
 * SkinnedMeshRenderer entries. Each entry names a child transform path and an index into
 * m_MeshEntries, whose replacement path is the key into the loaded-assets map. A found mesh is
 * assigned as sharedMesh. A missing one leaves the component as it was and writes lError, so
 * afterwards lError holds the message for the last missing mesh, or null if none was missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrivaRo.LorraNor.Modules.AssetSeparatorModule.Combiners
{
    public class MeshCombiner : ICombiner
    {
        MeshDatabase m_MeshDatabase;
        public MeshCombiner (MeshDatabase lMeshDatabase)
        {
            m_MeshDatabase = lMeshDatabase;
        }

        public void OnProjectPrefabLoaded(string lResourcePath, UnityEngine.Object lPrefab, Dictionary<string, UnityEngine.Object> lLoadedAssets, out string lError)
        {
            GameObject gameObject = lPrefab as GameObject;

            lError = null;
            if (gameObject)
            {
                var goRoot = gameObject.transform;
                MeshGameObject meshGameObject;
                if (m_MeshDatabase.MeshGameObjects.TryGetValue(lResourcePath, out meshGameObject))
                {
                    for(int i = 0; i < meshGameObject.m_MeshFilterComponents.Count; ++i)
                    {
                        MeshComponent meshCompEntry = meshGameObject.m_MeshFilterComponents[i];
                        // The key looked up in lLoadedAssets is the entry's m_ReplacementMeshPath,
                        // not the component path.
                        MeshEntry meshEntry = m_MeshDatabase.m_MeshEntries[meshCompEntry.m_MeshEntryIndex];
                        var goComponentTransform = goRoot.Find(meshCompEntry.m_ComponentPath);
                        var foundComponent = goComponentTransform.GetComponent<MeshFilter>();

                        UnityEngine.Object loadedMeshObj;
                        if(lLoadedAssets.TryGetValue(meshEntry.m_ReplacementMeshPath, out loadedMeshObj))
                        {
                            // The cast expects the object stored under that path to be a Mesh.
                            foundComponent.sharedMesh = (Mesh)loadedMeshObj;
                        }
                        else
                        {
                            lError = string.Format("Expected {0} to be in loaded assets for prefab: {1}",meshEntry.m_ReplacementMeshPath, lResourcePath);
                        }
                    }

                    // Skinned meshes follow the same steps as MeshFilters, but the mesh goes on
                    // the SkinnedMeshRenderer.
                    for(int i = 0; i < meshGameObject.m_SkinnedMeshComponents.Count; ++i)
                    {
                        MeshComponent meshCompEntry = meshGameObject.m_SkinnedMeshComponents[i];
                        MeshEntry meshEntry = m_MeshDatabase.m_MeshEntries[meshCompEntry.m_MeshEntryIndex];
                        var goComponentTransform = goRoot.Find(meshCompEntry.m_ComponentPath);
                        var foundComponent = goComponentTransform.GetComponent<SkinnedMeshRenderer>();

                        UnityEngine.Object loadedMeshObj;
                        if(lLoadedAssets.TryGetValue(meshEntry.m_ReplacementMeshPath, out loadedMeshObj))
                        {
                            foundComponent.sharedMesh = (Mesh)loadedMeshObj;
                        }
                        else
                        {
                            lError = string.Format("Expected {0} to be in loaded assets for prefab: {1}",meshEntry.m_ReplacementMeshPath, lResourcePath);
                        }
                    }
                }
            }
        }
    }
}
