/*
 * Tracks badges that guide the player through a chain of UI screens to one target button. A path
 * is built by chaining AddPath calls, then FinalizePath swaps each screen/button step for a shared
 * ScreenButtonReference from a static registry and stores the path on this singleton. Each shared
 * reference counts the stored paths that pass through it. When the UI raises OnPanelEnabled, every
 * stored path attaches badges to the matching BadgeComponents on that panel. Clearing a badge at
 * the last step removes the whole path and releases its references, so a badge shared with another
 * path stays until no active path still needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvneDor;
using EvneDor.MiderelTrollRace2;
using EvneDor.Store.Core;
using UnityEngine;

/// <summary>
/// Singleton holding the finalized paths; _paths never holds two paths with equal step sequences.
/// </summary>
public class BadgeManager : SingletonMonoBehaviour<BadgeManager>
{

    /// <summary>
    /// An ordered list of screen/button steps, from the first screen to the final button, sharing
    /// one badge type.
    /// </summary>
    public class BadgePath
    {
        /// <summary>
        /// Components of the last step, captured when that screen is enabled; their OnClear
        /// callback leads back to this path.
        /// </summary>
        private BadgeComponent[] _endOfPath;
        public EBadgeType BadgeType;
        private List<ScreenButtonReferenceWithCallback> Path = new List<ScreenButtonReferenceWithCallback>();

        /// <summary>
        /// Two paths are equal when they have the same number of steps and each step matches by
        /// screen and button name; BadgeType and visibility callbacks are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            var objAsPath = obj as BadgePath;
            if (objAsPath == null)
            {
                return false;
            }
            if (objAsPath.Path.Count != Path.Count)
            {
                return false;
            }
            for (var i = 0; i < Path.Count; i++)
            {
                var path = Path[i];
                var objPath = objAsPath.Path[i];
                if (!objPath.Equals(path)) return false;
            }
            return true;
        }

        /// <summary>
        /// Appends a step and returns this path so calls can chain, e.g.
        /// AddPath("A","b").AddPath("B","c"); the step holds a fresh reference until FinalizePath
        /// merges it.
        /// </summary>
        public BadgePath AddPath(string pScreenName, string pButtonName, ScreenButtonReferenceWithCallback.IsBadgeVisible pIsActive = null)
        {
            Path.Add(ScreenButtonReferenceWithCallback.CreateScreenReference(pScreenName, pButtonName, pIsActive));
            return this;
        }

        /// <summary>
        /// Runs for every stored path when a panel is enabled, and only steps whose ScreenName
        /// equals the panel's name are processed. forceInactive latches: once a matched step with
        /// components reports inactive, that step and every later matched step in this call attach
        /// their badge as inactive.
        /// </summary>
        internal void PanelEnabled(UIPanel obj)
        {
            var forceInactive = false;
            for (var i = 0; i < Path.Count; i++)
            {
                var screenButton = Path[i];
                // loop through path
                if (obj.name == screenButton.ScreenRef.ScreenName)
                {
                    // Reading m_BadgeComponent searches the panel again and applies MakeActive to
                    // each component it finds.
                    var badgeComponent = screenButton.ScreenRef.m_BadgeComponent;
                    if (badgeComponent == null || badgeComponent.Length == 0)
                    {
                        continue;
                    }
                    if (!screenButton.ScreenRef.IsActive)
                    {
                        forceInactive = true;
                    }
                    for (var j = 0; j < badgeComponent.Length; j++)
                    {
                        // The badge is attached to the component's own UIWidget, or else to the
                        // first UIWidget in its children; a component with neither gets no badge.
                        var uiWidget = badgeComponent[j].GetComponent<UIWidget>();
                        if (uiWidget == null)
                        {
                            var widgetsInChildren = badgeComponent[j].GetComponentsInChildren<UIWidget>();
                            if (widgetsInChildren.Length > 0)
                            {
                                uiWidget = badgeComponent[j].GetComponentsInChildren<UIWidget>()[0];
                            }
                        }

                        if (uiWidget != null)
                        {
                            badgeComponent[j].AttachBadge(uiWidget, BadgeType, screenButton.ScreenRef, !forceInactive);
                        }
                    }
                    // found end of path, add callbacks
                    if (i == Path.Count - 1)
                    {
                        // Only the final step's components get OnClear, so clearing a badge on an
                        // intermediate screen leaves the path in place.
                        _endOfPath = badgeComponent;
                        for (var j = 0; j < badgeComponent.Length; j++)
                        {
                            _endOfPath[j].OnClear = PathCleared;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Badges that are not at the end of this path are ignored. Setting _endOfPath to null
        /// makes a repeated clear do nothing until the end screen is enabled again.
        /// </summary>
        private void PathCleared(BadgeComponent badge)
        {
            if (_endOfPath != null && Array.FindIndex(_endOfPath, b => b == badge) != -1)
            {
                SingletonMonoBehaviour<BadgeManager>.Instance.RemoveBadgePath(this);
                _endOfPath = null;
            }
        }

        /// <summary>
        /// Releases this path's hold on each shared step, then removes the badge from components
        /// whose transform name equals ButtonName once RefCount reaches zero. RefCount counts only
        /// holders that report the step active, so a remaining path that is inactive there does not
        /// keep the badge.
        /// </summary>
        public void RemoveAllBadges()
        {
            for (var i = 0; i < Path.Count; i++)
            {
                var screenButton = Path[i];
                screenButton.ScreenRef.RemoveRef(this);
                var badgeComponents = screenButton.ScreenRef.m_BadgeComponent;
                if (badgeComponents != null)
                {
                    for (var j = 0; j < badgeComponents.Length; j++)
                    {
                        var t = badgeComponents[j].transform;
                        // last ref count removes the badge
                        if (t.name == screenButton.ScreenRef.ButtonName && screenButton.ScreenRef.RefCount == 0)
                        {
                            badgeComponents[j].RemoveBadge();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Steps are walked in order, and each step's components are shown only if that step and
        /// every earlier step are active. For steps A (active), B (inactive) and C (active), A is
        /// shown while B and C are hidden.
        /// </summary>
        public void RefreshBadgeVisibility()
        {
            var forceInactive = false;
            for (var i = 0; i < Path.Count; i++)
            {
                var screenButton = Path[i];
                // make sure the active setting is disabled and stays disabled
                if (!screenButton.ScreenRef.IsActive)
                {
                    forceInactive = true;
                }
                if (screenButton.ScreenRef.m_BadgeComponent != null)
                {
                    for (var j = 0; j < screenButton.ScreenRef.m_BadgeComponent.Length; j++)
                    {
                        screenButton.ScreenRef.m_BadgeComponent[j].MakeActive(!forceInactive && screenButton.ScreenRef.IsActive);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if an equal path is already stored. Otherwise each step is swapped for the
        /// registry's shared reference, with this path added as a holder, and the path is stored.
        /// Call it after all steps are added, because only the steps present at this point are
        /// merged.
        /// </summary>
        internal void FinalizePath()
        {
            if (!SingletonMonoBehaviour<BadgeManager>.Instance.HasMatchingPath(this))
            {
                for (int i = 0; i < Path.Count; i++)
                {
                    Path[i].MergeScreenReference(this);
                }
                SingletonMonoBehaviour<BadgeManager>.Instance.StorePath(this);
            }
        }

        // required by the reference to put the ref count in the rigtht state.
        internal bool IsActive(ScreenButtonReferenceWithCallback.ScreenButtonReference screenButtonReference)
        {
            // find refCount start
            int endIndex = Array.FindIndex(Path.ToArray(), p => p.ScreenRef == screenButtonReference);
            // count any inactive screens from end to start
            for (int i = endIndex; i >= 0; i--)
            {
                // The walk runs from the given step back to the first, and any step whose callback
                // returns false makes this one inactive for the path. If the reference is not in
                // this path, endIndex is -1, the loop is skipped and the result is true.
                if (!Path[i].IsActiveSelf)
                {
                    return false;
                }
            }
            // if everything is active so far return active
            return true;
        }
    }

    /// <summary>
    /// Only one badge type exists, and PanelEnabled passes it to AttachBadge.
    /// </summary>
    public enum EBadgeType
    {
        BasicBadge
    }

    /// <summary>
    /// One step of a path: a screen/button reference that can be shared, plus a visibility callback
    /// owned by the path.
    /// </summary>
    public class ScreenButtonReferenceWithCallback
    {
        public ScreenButtonReference ScreenRef;
        public IsBadgeVisible IsActiveCallback;

        private ScreenButtonReferenceWithCallback(string pScreenName, string pButtonName, IsBadgeVisible pIsActive)
        {
            ScreenRef = new ScreenButtonReference(pScreenName, pButtonName);
            IsActiveCallback = pIsActive;
        }

        /// <summary>
        /// True when there is no callback; otherwise the callback's answer for the shared
        /// reference.
        /// </summary>
        public bool IsActiveSelf
        {
            get
            {
                if (IsActiveCallback != null && !IsActiveCallback(ScreenRef))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Creates an unregistered step; it joins the shared registry only through
        /// MergeScreenReference.
        /// </summary>
        public static ScreenButtonReferenceWithCallback CreateScreenReference(string pScreenName, string pButtonName, IsBadgeVisible pIsActive)
        {
            var newReference = new ScreenButtonReferenceWithCallback(pScreenName, pButtonName, pIsActive);
            return newReference;
        }

        /// <summary>
        /// Steps match on screen and button names alone, so two steps with different callbacks
        /// still compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            var objAsRef = obj as ScreenButtonReferenceWithCallback;
            if(objAsRef == null)
            {
                return false;
            }
            return objAsRef.ScreenRef.ButtonName == ScreenRef.ButtonName &&
                   objAsRef.ScreenRef.ScreenName == ScreenRef.ScreenName;

        }

        /// <summary>
        /// Replaces ScreenRef with the registered instance that has the same names, so paths
        /// through the same button share its holder list.
        /// </summary>
        public void MergeScreenReference(BadgePath pPath)
        {
            ScreenRef = ScreenButtonReference.MergeScreenReference(ScreenRef, pPath);
        }

        /// <summary>
        /// One screen/button pair, shared by every finalized path that passes through it;
        /// _refCountList holds those paths.
        /// </summary>
        public class ScreenButtonReference
        {
            /// <summary>
            /// A static registry shared across all paths; an entry is removed once its last holder
            /// releases it.
            /// </summary>
            private static List<ScreenButtonReference> m_activeReferences = new List<ScreenButtonReference>();

            public string ScreenName;
            public string ButtonName;
            private BadgeComponent[] _badgeComponent;
            private List<BadgePath> _refCountList = new List<BadgePath>();

            public ScreenButtonReference(string pScreenName, string pButtonName)
            {
                ScreenName = pScreenName;
                ButtonName = pButtonName;
            }

            /// <summary>
            /// True if at least one holding path reports this step active up to this point; false
            /// when there are no holders.
            /// </summary>
            public bool IsActive
            {
                get
                {
                    // check if all refs agree on its status
                    for (int i = 0; i < _refCountList.Count; i++)
                    {
                        BadgePath path = _refCountList[i];
                        if (path.IsActive(this))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            /// <summary>
            /// Each read looks up the panel by ScreenName and collects the BadgeComponents beneath
            /// it, including inactive ones, whose BadgeIdentifier equals ButtonName. It also sets
            /// their active state from IsActive, so reading this property has side effects.
            /// </summary>
            public BadgeComponent[] m_BadgeComponent
            {
                get
                {
                    UIPanel screen = SingletonMonoBehaviour<UI>.Instance.GetPanel(ScreenName);
                    _badgeComponent = screen.GetComponentsInChildren<BadgeComponent>(true).Where(c => c.BadgeIdentifier == ButtonName).ToArray();
                    for (int i = 0; i < _badgeComponent.Length; i++)
                    {
                        if (_badgeComponent[i] != null)
                        {
                            _badgeComponent[i].MakeActive(IsActive);
                        }
                    }
                    return _badgeComponent;
                }
            }

            /// <summary>
            /// Holders minus those for which this step is inactive; with three holders and one
            /// inactive, the result is 2.
            /// </summary>
            public int RefCount
            {
                get
                {
                    int count = _refCountList.Count;
                    for (int i = 0; i < _refCountList.Count; i++)
                    {
                        var path = _refCountList[i];
                        if (!path.IsActive(this))
                        {
                            count--;
                        }
                    }
                    return count;
                }
            }

            private void AddRef(BadgePath pPath)
            {
                _refCountList.Add(pPath);
            }

            /// <summary>
            /// Once no holders remain, the reference leaves the registry, and a later merge with
            /// the same names registers a new instance.
            /// </summary>
            public void RemoveRef(BadgePath pPath)
            {
                _refCountList.Remove(pPath);
                if (_refCountList.Count == 0)
                {
                    m_activeReferences.Remove(this);
                }
            }

            /// <summary>
            /// Searches the registry by names. On a match it adds the path as a holder, updates the
            /// badges' active state and returns the existing instance, which the caller keeps in
            /// place of its own. Otherwise it registers the incoming reference with the path as its
            /// first holder.
            /// </summary>
            public static ScreenButtonReference MergeScreenReference(ScreenButtonReference pInRef, BadgePath pPath)
            {
                for (int i = 0; i < m_activeReferences.Count; i++)
                {
                    if (pInRef.ScreenName == m_activeReferences[i].ScreenName &&
                        pInRef.ButtonName == m_activeReferences[i].ButtonName)
                    {
                        m_activeReferences[i].AddRef(pPath);
                        if (m_activeReferences[i].m_BadgeComponent != null)
                        {
                            for (int j = 0; j < m_activeReferences[i].m_BadgeComponent.Length; j++)
                            {
                                m_activeReferences[i].m_BadgeComponent[j].MakeActive(m_activeReferences[i].IsActive);
                            }
                        }
                        return m_activeReferences[i];
                    }
                }
                m_activeReferences.Add(pInRef);
                pInRef.AddRef(pPath);
                return pInRef;
            }
        }

        /// <summary>
        /// Per-step visibility test, which receives the shared reference.
        /// </summary>
        public delegate bool IsBadgeVisible(ScreenButtonReference screenRef);
    }
    
    public GameObject basicBadge;

    /// <summary>
    /// Finalized paths only; paths from AddPath are absent until FinalizePath runs.
    /// </summary>
    private List<BadgePath> _paths = new List<BadgePath>();

    /// <summary>
    /// Badges are attached only for panels enabled after this subscription.
    /// </summary>
    public void Start()
    {
        UI.Instance.OnPanelEnabled += PanelEnabledCallback;
    }

    /// <summary>
    /// Starts a path with its type and first step. The path is not stored; the caller adds further
    /// steps and then calls FinalizePath.
    /// </summary>
    public BadgePath AddPath(string pScreenName, string pButtonName, EBadgeType pType, ScreenButtonReferenceWithCallback.IsBadgeVisible pIsActive = null)
    {
        var newPath = new BadgePath { BadgeType = pType };
        return newPath.AddPath(pScreenName, pButtonName, pIsActive);
    }

    /// <summary>
    /// Applies every stored path to the given panel; PanelEnabled ignores paths with no step on it.
    /// </summary>
    public void RefreshBadgesForScreen(UIPanel obj)
    {
        for (int i = 0; i < _paths.Count; i++)
        {
            var path = _paths[i];
            path.PanelEnabled(obj);
        }
    }

    /// <summary>
    /// Reapplies visibility along every stored path, for example after the result of a step
    /// callback has changed.
    /// </summary>
    public void RefreshBadgeVisibility()
    {
        for (int i = 0; i < _paths.Count; i++)
        {
            var path = _paths[i];
            path.RefreshBadgeVisibility();
        }
    }

    private void PanelEnabledCallback(UIPanel obj)
    {
        RefreshBadgesForScreen(obj);
    }

    /// <summary>
    /// Removes the path from the list, then releases its shared references, which removes badges
    /// that no active path still needs.
    /// </summary>
    public void RemoveBadgePath(BadgePath path)
    {
        _paths.Remove(path);
        path.RemoveAllBadges();
    }

    /// <summary>
    /// Repeats the duplicate check, so storing an equal path a second time has no effect.
    /// </summary>
    internal void StorePath(BadgePath badgePath)
    {
        if (!HasMatchingPath(badgePath))
        {
            _paths.Add(badgePath);
        }
    }

    /// <summary>
    /// A linear scan using BadgePath.Equals, which compares steps by names.
    /// </summary>
    public bool HasMatchingPath(BadgePath badgePath)
    {
        for (int i = 0; i < _paths.Count; i++)
        {
            if (_paths[i].Equals(badgePath))
            {
                return true;
            }
        }
        return false;
    }
}
