/*
 * Keeps one tracked image-filter component on the main camera. It is chosen by name from
 * AllFilters and limited by the detected performance level. AttachFilter first removes the
 * previous filter, then adds the new component, resolving its type from a name string. FindFilter
 * only reports whether a usable entry exists. The class also runs in edit mode.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CameraFilterManager : SingletonMonoBehaviour<CameraFilterManager>
{
    [Serializable]
    public class FilterDefinitions
    {
        public enum EParameterType
        {
            None,
            Color,
        }

        public string FilterComponent;
        public EParameterType ParameterType;
    }

    [Serializable]
    public class FilterType
    {
        public string FilterName;
        public FilterDefinitions filterType;
        public Color filterColor;
        public PerformanceDetector.PerformanceLevel performance;
    }

    /// <summary>
    /// NonSerialized, so this built-in list always comes from code rather than saved data; a "No
    /// Filter" entry means no component is added.
    /// </summary>
    [NonSerialized]
    public FilterDefinitions[] AvailableFilterList = new FilterDefinitions[]
    {
        new FilterDefinitions() { FilterComponent = "No Filter", ParameterType = FilterDefinitions.EParameterType.None },
        new FilterDefinitions() { FilterComponent = "CameraFilterPack_TV_ARCADE_2", ParameterType = FilterDefinitions.EParameterType.None },
        new FilterDefinitions() { FilterComponent = "CameraFilterPack_TV_Old_Movie", ParameterType = FilterDefinitions.EParameterType.None }
    };

    public List<FilterType> AllFilters;

    private Component _ActiveFilter;

    public void AttachFilter(string name)
    {
        RemoveExistingFilter();
        if (name == null)
            return;
        FilterType filter = null;
        for (int i = 0; i < AllFilters.Count; ++i)
        {
            // Among entries with this name whose performance does not exceed the device level, the
            // higher level replaces a lower one and ties keep the earlier entry; with entries at
            // two levels both within the device level, the higher one is chosen.
            if (AllFilters[i].FilterName == name && AllFilters[i].performance <= PerformanceDetector.Instance.performanceLevel)
            {
                if (filter == null || filter.performance < AllFilters[i].performance)
                    filter = AllFilters[i];
            }
        }
        if (filter != null)
        {
            // Since the old filter was already removed, a "No Filter" match leaves the camera
            // without a filter.
            if (filter.filterType.FilterComponent == "No Filter")
                return;

            // The component type is looked up at runtime from the FilterComponent string, and the
            // new component is kept so the next attach or removal can destroy it.
            _ActiveFilter = CameraController.Instance.mainCamera.gameObject.AddComponent(Type.GetType(filter.filterType.FilterComponent));
            SetupFilterParams(filter, _ActiveFilter);
        }
    }
    public bool FindFilter(string name)
    {
        FilterType filter = null;
        for (int i = 0; i < AllFilters.Count; ++i)
        {
            if (AllFilters[i].FilterName == name && AllFilters[i].performance <= PerformanceDetector.Instance.performanceLevel)
            {
                // Returns on the first entry that has this name and fits the device performance
                // level.
                if (filter == null || filter.performance < AllFilters[i].performance)
                    return true;
            }
        }
        return false;
    }

    private void SetupFilterParams(FilterType pFilterType, Component pComponent)
    {
        // Only the RGB colour filter gets parameters, with its colour set on the component and on
        // a static of its class; other filters keep their defaults.
        if (pFilterType.filterType.FilterComponent == "CameraFilterPack_Color_RGB")
        {
            CameraFilterPack_Color_RGB filtRGB = (CameraFilterPack_Color_RGB)pComponent;
            filtRGB.ColorRGB = pFilterType.filterColor;
            CameraFilterPack_Color_RGB.ChangeColorRGB = pFilterType.filterColor;
        }
    }


    public void RemoveExistingFilter()
    {
        if (_ActiveFilter != null)
        {
            GameObject.Destroy(_ActiveFilter);
            // Clearing the reference makes a repeat removal do nothing.
            _ActiveFilter = null;
        }
    }
}
