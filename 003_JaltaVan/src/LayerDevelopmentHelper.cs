/*
 * Editor helper that sits on a parent whose children are track layers. It shows one child at a
 * time and steps through them in order, or jumps to the next or previous layer that matches a
 * name, a contained object name or a category mask. It also runs bulk edits over the data
 * components under every layer. The cycling methods share index, which ActivateItem uses to switch
 * one child on and the rest off, and they report the shown layer through currentName and the
 * number of matches through searchCount. Most of the data-editing methods walk all children,
 * rewrite data in place, log a count and set applyVisuals.
 */
using UnityEngine;
using System;
using System.Linq;

public class LayerDevelopmentHelper : MonoBehaviour
{
    /// <summary>
    /// Position of the shown child among this object's children; the cycle and search methods keep
    /// it within 0 to childCount - 1 by wrapping.
    /// </summary>
    public int index                        = 0;
   
    #region cycle through data
    /// <summary>
    /// Name of the child last shown by a cycle or search method; it is written after each move and
    /// never read back by this class.
    /// </summary>
    public string currentName;

    #endregion
    public int shadowCount;
    public bool recieveShadowActive;
    public bool castShadowActive;
    public bool layerSpecificOverride;
    #region search cycle through data with names
    public float searchDifficulty           = 0f;
    /// <summary>
    /// Substring matched against layer names by CycleNameNext and CycleNamePrevious; when it is
    /// empty, those searches match nothing.
    /// </summary>
    public string searchName                = string.Empty;
    public bool nameOverride;
    
    /// <summary>
    /// Substring matched against the name of every transform under a layer, including inactive ones
    /// and the layer's own transform, by the object search methods.
    /// </summary>
    public string searchObj                 = string.Empty;
    public bool objOverride;

    /// <summary>
    /// Category mask for the category search: a layer matches only when its categoryFlags contain
    /// every flag set here.
    /// </summary>
    [EnumFlagsAttribute(typeof(LayerCategory))]
    public LayerCategory searchCategoryInclude;

    public bool categoryOverride;
    /// <summary>
    /// Set once the first match of a search pass has moved index, so later matches in the same pass
    /// are only counted.
    /// </summary>
    private bool lockIndex;
    /// <summary>
    /// Number of layers that matched in the last search pass, including the one jumped to; 0 means
    /// index was left unchanged.
    /// </summary>
    public int searchCount                  = 0;
    #endregion
    #region replacing data both mass and individual scale
    public int targetLayer;
    /// <summary>
    /// Set to true by most of the data-editing methods below after they change data; nothing in
    /// this class reads it.
    /// </summary>
    public bool applyVisuals;
    #endregion

    #region data cleanup stuff
    /// <summary>
    /// Model path appended to every placeholder's list by AddPickPlaceholders.
    /// </summary>
    public string addPickupPath;
    /// <summary>
    /// Substring that selects which list entry RemovePickPlaceholders removes.
    /// </summary>
    public string removePickupPath;
    /// <summary>
    /// Tolerance for snapping curve key values in CleanCoinPaths onto 0, ±1.5 or ±3. With 0.2, a
    /// value of 1.62 lies 0.12 from 1.5 and snaps to it, while 0.9 is near no target and is kept
    /// and logged.
    /// </summary>
    public float keyValueRange      = 0.2f;
    #endregion

    /// <summary>
    /// Makes the child at index the only active one, so exactly one layer is visible; an index
    /// outside the child range deactivates every child.
    /// </summary>
    private void ActivateItem()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject g = transform.GetChild(i).gameObject;
            g.SetActive(i == index);
        }
    }

    /// <summary>
    /// Shows the following child, wrapping from the last back to 0, then records its name.
    /// </summary>
    public void CycleNext()
    {
        index++;
        if (index >= transform.childCount)
        {
            index = 0;
        }
        ActivateItem();
        currentName = transform.GetChild(index).gameObject.name;
    }

    /// <summary>
    /// Shows the preceding child, wrapping from 0 to the last.
    /// </summary>
    public void CyclePrevious()
    {
        index--;
        if (index < 0)
        {
            index = (transform.childCount - 1);
        }
        ActivateItem();
        currentName = transform.GetChild(index).gameObject.name;
    }

    /// <summary>
    /// Visits every child once, starting just after the current index and wrapping, so the current
    /// layer is checked last; with 5 children and index 2 the order is 3, 4, 0, 1, 2. The first
    /// layer whose name contains searchName becomes the shown one, and searchCount ends as the
    /// total number of matching layers. Children without a TrackLayer are skipped and not counted.
    /// </summary>
    public void CycleNameNext()
    {
        searchCount = 0;
        lockIndex = false;
        int startIndex = index;
        int i = 0;
        while (i++ < transform.childCount)
        {
            startIndex++;
            if (startIndex >= transform.childCount )
            {
                startIndex = 0;   
            }
            TrackLayer trackLayer = transform.GetChild(startIndex).GetComponent<TrackLayer>();
            if (trackLayer != null)
            {
                if ( trackLayer.name.Contains( searchName ) && searchName != string.Empty )
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = startIndex;
                        ActivateItem();
                        currentName = trackLayer.name;
                    }
                    searchCount = searchCount + 1;  
                }
                else {
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Mirror of CycleNameNext that walks backwards from the child before index; with 5 children
    /// and index 2 the order is 1, 0, 4, 3, 2.
    /// </summary>
    public void CycleNamePrevious()
    {
        searchCount = 0;
        lockIndex = false;
        int startIndex = index;
        int i = transform.childCount;
        while (i-- > 0)
        {
            startIndex--;
            if ( startIndex < 0)
            {
                startIndex = transform.childCount - 1;   
            }
            TrackLayer trackLayer = transform.GetChild(startIndex).GetComponent<TrackLayer>();
            if (trackLayer != null)
            {
                if ( trackLayer.name.Contains( searchName ) && searchName != string.Empty )
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = startIndex;
                        ActivateItem();
                        currentName = trackLayer.name;
                    }
                    searchCount = searchCount + 1;
                }
                else {
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Match test for the object search; string.Contains is ordinal and case-sensitive.
    /// </summary>
    bool IsWhatImLookinFor(Transform t)
    {
        return t.name.Contains(searchObj);
    }
    
    /// <summary>
    /// Same pass as CycleNameNext, but a layer matches when any transform under it, active or not,
    /// has a name containing searchObj.
    /// </summary>
    public void CycleObjNext()
    {
        searchCount = 0;
        lockIndex = false;
        int startIndex = index;
        int i = 0;
        while (i++ < transform.childCount)
        {
            startIndex++;
            if ( startIndex >= transform.childCount )
            {
                startIndex = 0;   
            }
            TrackLayer trackLayer = transform.GetChild(startIndex).GetComponent<TrackLayer>();
            if (trackLayer != null)
            {
                // The array includes the layer's own transform, so a layer whose own name contains
                // searchObj also matches.
                int count = trackLayer.GetComponentsInChildren<Transform>(true)
                    .Where(IsWhatImLookinFor).Count();
                if ( count > 0 )
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = startIndex;
                        ActivateItem();
                        currentName = trackLayer.name;
                    }
                    searchCount = searchCount + 1;
                }
                else {
                    continue;
                    
                }
            }
        }
    }

    /// <summary>
    /// Backward version of CycleObjNext, with the same visiting order as CycleNamePrevious.
    /// </summary>
    public void CycleObjPrevious()
    {
        searchCount = 0;
        lockIndex = false;
        int startIndex = index;
        int i = transform.childCount;
        while (i-- > 0)
        {
            startIndex--;
            if ( startIndex < 0)
            {
                startIndex = transform.childCount - 1;   
            }
            TrackLayer trackLayer = transform.GetChild(startIndex).GetComponent<TrackLayer>();
            if (trackLayer != null)
            {
                int count = trackLayer.
                    GetComponentsInChildren<Transform>(true).Where(IsWhatImLookinFor).Count();
                if ( count > 0 )
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = startIndex;
                        ActivateItem();
                        currentName = trackLayer.name;
                    }
                    searchCount = searchCount + 1;
                }
                else {
                    continue;
                    
                }
            }
        }
    }
    
    /// <summary>
    /// Forward search by category, with the same visiting order and counting as CycleNameNext.
    /// </summary>
    public void CycleCategoryNext()
    {
        searchCount = 0;
        lockIndex = false;
        int startIndex = index;
        int i = 0;
        while (i++ < transform.childCount)
        {
            startIndex++;
            if ( startIndex >= transform.childCount )
            {
                startIndex = 0;   
            }
            TrackLayer trackLayer = transform.GetChild(startIndex).GetComponent<TrackLayer>();
            if (trackLayer != null)
            {
                // Subset test: with a mask of A|B, a layer flagged A|B|C matches and one flagged
                // only A does not; a mask with no flags matches every layer.
                if ( (trackLayer.categoryFlags & searchCategoryInclude) == searchCategoryInclude )
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = startIndex;
                        ActivateItem();
                        currentName = trackLayer.name;
                    }
                    searchCount = searchCount + 1;
                }
                else {
                    continue;
                    
                }
            }
        }
    }

    /// <summary>
    /// Backward version of CycleCategoryNext.
    /// </summary>
    public void CycleCategoryPrevious()
    {
        searchCount = 0;
        lockIndex = false;
        int startIndex = index;
        int i = transform.childCount;
        while (i-- > 0)
        {
            startIndex--;
            
            if ( startIndex < 0)
            {
                startIndex = transform.childCount - 1;   
            }
            TrackLayer trackLayer = transform.GetChild(startIndex).GetComponent<TrackLayer>();
            if (trackLayer != null)
            {
                if ( (trackLayer.categoryFlags & searchCategoryInclude) == searchCategoryInclude )
                {
                    if (!lockIndex)
                    {
                        lockIndex = true;
                        index = startIndex;
                        ActivateItem();
                        currentName = trackLayer.name;
                    }
                   
                    searchCount += 1;
                }
                else {
                    continue;
                    
                }
            }
        }
    }
    
    #region get current instance
    /// <summary>
    /// Returns the TrackLayer on the shown child, or null when index is past the last child or that
    /// child has no TrackLayer.
    /// </summary>
    public TrackLayer GetCurrent()
    {
        TrackLayer result = null;
        if (index < transform.childCount)
        {
            result = transform.GetChild(index).gameObject.GetComponent<TrackLayer>();
        }
        return result;
    }
    #endregion

    #region toggle shadows
    public void ApplyShadowChanges()
    {
        shadowCount = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject g = transform.GetChild(i).gameObject;  
            throw new Exception("TrackLayerSplineScatter has been replaced by ScatterSplineData, ScatterSplineLayerView & ScatterSplineTrackView, is this code redundant?");
        }
        if (shadowCount == 0)
        {
            Debug.Log("[TrackBuilder] No changes were made. Either the object already match their target settings or if you are using the layer overide the object's mesh renderers may not be in the target layer.");
        }
        else {
            Debug.Log("[TrackBuilder] Changed Shadow Settings on: " + shadowCount + " objects within the track layers.");
        }
    }
    #endregion

    #region remove old stuff
    /// <summary>
    /// Tidies the pickup and jump paths under every layer. For each pickup path, every key of
    /// splineOffsetCurveX is snapped to 0, ±1.5 or ±3 when it lies within keyValueRange of one, and
    /// finite tangents have their sign flipped. In both kinds of path, a splineOffsetPos.y of
    /// exactly 4.5 becomes 4 and one of 0.5 becomes 0. i counts snapped keys across all layers and
    /// is logged after each layer, so the logged number is a running total.
    /// </summary>
    public void CleanCoinPaths()
    {
        int i = 0;
        for (int j = 0; j < transform.childCount; j++)
        {
            GameObject g = transform.GetChild(j).gameObject;
            TrackLayer layer = g.GetComponent<TrackLayer>();

            PickupPathData[] paths = g.GetComponentsInChildren<PickupPathData>(true);
            for (int k = 0; k < paths.Length; k++)
            {
                PickupPathData path = paths[k];
                if (path.splineOffsetCurveX != null)
                {
                    // Keys are written into a new array and the curve is rebuilt from it, because
                    // AnimationCurve.keys returns a copy whose edits would not reach the curve.
                    Keyframe[] keys = new Keyframe[path.splineOffsetCurveX.length];
                    for (int o = 0; o < path.splineOffsetCurveX.length; o++)
                    {
    
                        // The targets are tested in order, so overlapping bands resolve to the
                        // earlier one: with keyValueRange 1, a value of 0.8 snaps to 0, not to
                        // 1.5.
                        if (Mathf.Abs(path.splineOffsetCurveX.keys[o].value ) < keyValueRange)
                        {
                            i++;
                            Debug.Log(path.splineOffsetCurveX.keys[o].time + "..." + path.splineOffsetCurveX.keys[o].value);
                            keys[o].value = 0;
                        }
                        else if (Mathf.Abs(path.splineOffsetCurveX.keys[o].value - 1.5f) < keyValueRange)
                        {
                            i++;
                            Debug.Log(path.splineOffsetCurveX.keys[o].time + "..." + path.splineOffsetCurveX.keys[o].value);
                            keys[o].value = 1.5f;
                        }    
                        else if ( Mathf.Abs(path.splineOffsetCurveX.keys[o].value - 3f)<keyValueRange)
                        {
                            i++;
                            Debug.Log(path.splineOffsetCurveX.keys[o].time + "..." + path.splineOffsetCurveX.keys[o].value);
                            keys[o].value = 3;
                        }
                            
                        else if ( Mathf.Abs(path.splineOffsetCurveX.keys[o].value - (-1.5f))<keyValueRange)
                        {
                            i++;
                            Debug.Log(path.splineOffsetCurveX.keys[o].time + "..." + path.splineOffsetCurveX.keys[o].value);
                            keys[o].value = -1.5f;
                        }
                            
                        else if ( Mathf.Abs(path.splineOffsetCurveX.keys[o].value - (-3f))<keyValueRange)
                        {
                            i++;
                            Debug.Log(path.splineOffsetCurveX.keys[o].time + "..." + path.splineOffsetCurveX.keys[o].value);
                            keys[o].value = -3;
                        }   
                        else
                        {
                            // Values near no target are copied unchanged and logged.
                            Debug.Log("FOUND INCORRECT KEY VAlUE!!!!!!..." + path.splineOffsetCurveX.keys[o].time + "..." + path.splineOffsetCurveX.keys[o].value);
                            keys[o].value = path.splineOffsetCurveX.keys[o].value;
                        }
    
                        keys[o].time = path.splineOffsetCurveX.keys[o].time;
                        // Infinite tangents, which mark stepped keys, are copied as they are;
                        // finite ones are negated.
                        if (float.IsInfinity(path.splineOffsetCurveX.keys[o].inTangent))
                        {
                            keys[o].inTangent = path.splineOffsetCurveX.keys[o].inTangent;
                        }
                        else {
                            keys[o].inTangent = -path.splineOffsetCurveX.keys[o].inTangent;   
                        }
                        
                        if (float.IsInfinity(path.splineOffsetCurveX.keys[o].outTangent))
                        {
                            keys[o].outTangent = path.splineOffsetCurveX.keys[o].outTangent;
                        }
                        else {
                            keys[o].outTangent = -path.splineOffsetCurveX.keys[o].outTangent;    
                        }
                    }
                    path.splineOffsetCurveX = new AnimationCurve(keys);   
                }
    
                // Exact float comparison: only a stored 4.5 or 0.5 is changed, not nearby values.
                if (path.splineOffsetPos.y == 4.5f)
                {
                    path.splineOffsetPos = new Vector2(path.splineOffsetPos.x,4);
                }
                if (path.splineOffsetPos.y == 0.5f)
                {
                    path.splineOffsetPos = new Vector2(path.splineOffsetPos.x, 0);
                }
            }
    
            // Jump paths get the same y adjustment but have no curve to snap.
            JumpPathData[] jumpPaths = g.GetComponentsInChildren<JumpPathData>(true);
            for (int k = 0; k < jumpPaths.Length; k++)
            {
                JumpPathData path = jumpPaths[k];
                if (path.splineOffsetPos.y == 4.5f)
                {
                    path.splineOffsetPos = new Vector2(path.splineOffsetPos.x,4);
                }
                if (path.splineOffsetPos.y == 0.5f)
                {
                    path.splineOffsetPos = new Vector2(path.splineOffsetPos.x, 0);
                }
            }
            Debug.Log("Objects Found: " + i);
            applyVisuals = true;   
        }
    }
    #endregion

    #region modify populated pickups list
    /// <summary>
    /// Appends addPickupPath to the validPickupModels list of every PlaceholderPickupData under
    /// every layer. There is no check for an entry already present, so each call adds the path
    /// again. It logs the layer once per placeholder and then the total count.
    /// </summary>
    public void AddPickPlaceholders()
    {
        int i = 0;
        for (int j = 0; j < transform.childCount; j++)
        {
            GameObject g = transform.GetChild(j).gameObject;
            TrackLayer layer = g.GetComponent<TrackLayer>();

            PlaceholderPickupData[] pickupPlaceholders = g.GetComponentsInChildren<PlaceholderPickupData>(true);
            for (int k = 0; k < pickupPlaceholders.Length; k++)
            {
                PlaceholderPickupData placeholder = pickupPlaceholders[k];
                placeholder.validPickupModels.Add(addPickupPath);
                Debug.Log("Layer: " + g);
                i++;
            }
        }
        Debug.Log("[TrackBuilder] Found: " + i + " Objects");
        applyVisuals = true;
    }

    /// <summary>
    /// Removes the first entry containing removePickupPath from every placeholder's
    /// validPickupModels and from every jump path's placeholderPickups. Only one entry per list is
    /// removed per call. A placeholder list holding a single entry is left alone, so it never
    /// becomes empty; jump path lists have no such guard. An empty removePickupPath removes
    /// nothing.
    /// </summary>
    public void RemovePickPlaceholders()
    {
        int i = 0;
        for (int j = 0; j < transform.childCount; j++)
        {
            GameObject g = transform.GetChild(j).gameObject;
            TrackLayer layer = g.GetComponent<TrackLayer>();

            PlaceholderPickupData[] pickupPlaceholders = g.GetComponentsInChildren<PlaceholderPickupData>(true);
            for (int k = 0; k < pickupPlaceholders.Length; k++)
            {
                PlaceholderPickupData placeholder = pickupPlaceholders[k];
                var index = placeholder.validPickupModels.FindIndex( isName );
                if (index != - 1 && !string.IsNullOrEmpty(removePickupPath) && placeholder.validPickupModels.Count > 1)
                {
                    placeholder.validPickupModels.RemoveAt(index);
                    Debug.Log("Layer: " + g);
                    i++;
                }
            }

            JumpPathData[] pickups = g.GetComponentsInChildren<JumpPathData>(true);
            for (int k = 0; k < pickups.Length; k++)
            {
                JumpPathData placeholder = pickups[k];
                var index = placeholder.placeholderPickups.FindIndex( isName );
                if (index != - 1 && !string.IsNullOrEmpty(removePickupPath))
                {
                    placeholder.placeholderPickups.RemoveAt(index);
                    Debug.Log("Layer: " + g);
                    i++;
                }
            }
        }
        Debug.Log("[TrackBuilder] Found: " + i + " Objects");
        applyVisuals = true;
    }
    
    /// <summary>
    /// Match test used by the FindIndex calls in RemovePickPlaceholders.
    /// </summary>
    bool isName(string name)
    {
        return name.Contains(removePickupPath);
    }
    #endregion

    #region translate layers
    /// <summary>
    /// Rebuilds coin bag masts on every layer. It moves each layer to the world origin and destroys
    /// objects whose model path contains "Coin Bag Mast". For each large coin object it creates a
    /// copy under the layer's first child, with a mast model chosen by the sign of the lateral
    /// offset. Unlike the other edits, it neither logs nor sets applyVisuals.
    /// </summary>
    public void AddBagHolders()
    {
        int i = 0;
        for (int j = 0; j < transform.childCount; j++)
        {
            GameObject g = transform.GetChild(j).gameObject;
            if (g.transform.position != Vector3.zero)
            {
                g.transform.position = Vector3.zero;
            }
            TrackLayer layer = g.GetComponent<TrackLayer>();
            
            // The component array is gathered before the loop, so clones created below are not
            // visited again in this pass.
            TrackObjectData[] pickups = g.GetComponentsInChildren<TrackObjectData>(true);
            for (int k = 0; k < pickups.Length; k++)
            {
                TrackObjectData placeholder = pickups[k];
                if (placeholder.modelPrefabPath.Contains("Coin Bag Mast"))
                {
                    DestroyImmediate(placeholder.gameObject);
                }


                // Positive x gets the R mast and negative x the L mast. An x of 0 alternates by
                // the parity of i, which counts every clone made so far; two centred coins with no
                // clones before them get R, then L.
                if (placeholder.modelPrefabPath == "Prefabs/Models/Pickups/Coins_Large.prefab")
                {
                    GameObject newObj;
                    if ( placeholder.splineOffsetPos.x > 0 )
                    {
                        // The clone is placed at world (x, 0, layerSplineDist), SetParent keeps
                        // that world position by default, and only the lateral offset is kept in
                        // splineOffsetPos.
                        newObj = (GameObject)Instantiate(placeholder.gameObject, new Vector3(placeholder.splineOffsetPos.x, 0,placeholder.layerSplineDist),Quaternion.identity);    
                        newObj.transform.SetParent(g.transform.GetChild(0));
                        newObj.GetComponent<TrackObjectData>().modelPrefabPath = "Prefabs/Models/Obstacles/Coin Bag Mast R.model.prefab";
                        newObj.GetComponent<TrackObjectData>().splineOffsetPos = new Vector2(placeholder.splineOffsetPos.x,0);
                        i++;
                    }
                    else if (placeholder.splineOffsetPos.x < 0 )
                    {
                        newObj = (GameObject)Instantiate(placeholder.gameObject, new Vector3(placeholder.splineOffsetPos.x, 0,placeholder.layerSplineDist),Quaternion.identity);    
                        newObj.transform.SetParent(g.transform.GetChild(0));
                        newObj.GetComponent<TrackObjectData>().modelPrefabPath = "Prefabs/Models/Obstacles/Coin Bag Mast L.model.prefab";
                        newObj.GetComponent<TrackObjectData>().splineOffsetPos = new Vector2(placeholder.splineOffsetPos.x,0);
                        i++;
                    }
                    else {
                        newObj = (GameObject)Instantiate(placeholder.gameObject,new Vector3(placeholder.splineOffsetPos.x, 0,placeholder.layerSplineDist),Quaternion.identity);    
                        newObj.transform.SetParent(g.transform.GetChild(0));
                        newObj.GetComponent<TrackObjectData>().splineOffsetPos = new Vector2(placeholder.splineOffsetPos.x,0);
                        if (i % 2 ==0 )
                        {
                            newObj.GetComponent<TrackObjectData>().modelPrefabPath = "Prefabs/Models/Obstacles/Coin Bag Mast R.model.prefab";
                        }
                        else {
                            newObj.GetComponent<TrackObjectData>().modelPrefabPath = "Prefabs/Models/Obstacles/Coin Bag Mast L.model.prefab";   
                        }
                        
                        i++;
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Switches stalactite models to stalagmite ones. For side poppers, each carriage whose model
    /// path contains "Stalactite.model" has both its model and collision paths rewritten and is
    /// counted. For plain track objects, the word is replaced in every model path, and those
    /// changes are not counted.
    /// </summary>
    public void ConvertOldLayerObjects()
    {
        int i = 0;
        for (int j = 0; j < transform.childCount; j++)
        {
            GameObject g = transform.GetChild(j).gameObject;
            TrackLayer layer = g.GetComponent<TrackLayer>();
            
            SidePopperData[] pickups = g.GetComponentsInChildren<SidePopperData>(true);
            for (int k = 0; k < pickups.Length; k++)
            {
                SidePopperData placeholder = pickups[k];
                foreach (ModelCollisionPaths fred in placeholder.carriages)
                {
                    if (fred.model.Contains("Stalactite.model"))
                    {
                        i++;
                        fred.model = fred.model.Replace("Stalactite", "Stalagmite");
                        fred.collision = fred.collision.Replace("Stalactite", "Stalagmite");
                    }
                } 
                
            }
            TrackObjectData[] pickups2 = g.GetComponentsInChildren<TrackObjectData>(true);
            for (int k = 0; k < pickups2.Length; k++)
            {
                TrackObjectData placeholder = pickups2[k];
                placeholder.modelPrefabPath = placeholder.modelPrefabPath.Replace("Stalactite", "Stalagmite");       
            }
        }
        Debug.Log("[TrackBuilder] Found: " + i + " Objects");
        applyVisuals = true;
    }
    #endregion
    
    /// <summary>
    /// Clears the collision path of side poppers placed more than 3 units to either side that have
    /// exactly one carriage; poppers with several carriages keep theirs. For example, x = 4.5 with
    /// one carriage is cleared, but x = 3 is not.
    /// </summary>
    public void RemoveSidepopperColliders()
    {
        int i = 0;
        for (int j = 0; j < transform.childCount; j++)
        {
            GameObject g = transform.GetChild(j).gameObject;
            TrackLayer layer = g.GetComponent<TrackLayer>();
            SidePopperData[] pickups = g.GetComponentsInChildren<SidePopperData>(true);
            for (int k = 0; k < pickups.Length; k++)
            {
                SidePopperData placeholder = pickups[k];
                foreach (ModelCollisionPaths fred in placeholder.carriages)
                {
                    if (placeholder.splineOffsetPos.x < -3 || placeholder.splineOffsetPos.x > 3)
                    {
                        if (placeholder.carriages.Count() == 1)
                        {
                            i++;
                            fred.collision = null;
                        }
                        
                    }
                } 
                
            }
        }
        Debug.Log("[TrackBuilder] Found: " + i + " Objects");
        applyVisuals = true;
    }
}
