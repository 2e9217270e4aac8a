/*
 * Helpers for UI code: animated score counters, tween groups, widget and panel depth ordering,
 * layer propagation and paging a scroll view. TimedScoreUpdate subclasses are driven by calling
 * IncrementScore to set a new target and Update every frame to advance the shown value. The depth
 * helpers recurse through the transform hierarchy, with the two SetDepthFromParent overloads
 * calling each other to renumber a widget's descendants.
 */
using System.Linq;
using System;
using UnityEngine;

public static class UIUtil
{
    /// <summary>
    /// The values double as signs, since PageUpDownScrollView multiplies the page height by them.
    /// </summary>
    public enum EPageDirection {PageUp = 1, PageDown = -1};

    /// <summary>
    /// Animates a shown score toward a target over a fixed duration. The timer starts at zero, so
    /// IsComplete is true until the first IncrementScore.
    /// </summary>
    public abstract class TimedScoreUpdate<T>
    {
        public TimedScoreUpdate(float duration, T currentScore)
        {
            _currentScore = currentScore;
            _scoreTarget = currentScore;
            _timerDuration = duration;
        }

        protected T _currentScore;
        protected T _startScore;
        protected T _scoreTarget;
        protected float _timeRemain;
        protected float _timerDuration;

        /// <summary>
        /// Maps progress from 0 to 1 onto a value between start and target; subclasses supply the
        /// arithmetic for T.
        /// </summary>
        protected abstract T Lerp(T start, T target, float time);

        public abstract void IncrementScore(T lSubScore);

        public bool IsComplete
        {
            get
            {
                return _timeRemain <= 0;
            }
        }
        public void Reset()
        {
            _currentScore = default(T);
            _startScore = default(T);
            _scoreTarget = default(T);
        }

        /// <summary>
        /// Jumps straight to a value by setting start, target and current together, so a
        /// still-running animation ends on this value.
        /// </summary>
        public void SetCurrentScore(T current)
        {
            _currentScore = current;
            _scoreTarget = current;
            _startScore = current;
        }

        public T GetCurrentValue()
        {
            return _currentScore;
        }

        /// <summary>
        /// Progress is elapsed time over duration: with duration 2, after 0.5 s the remaining time
        /// is 1.5 and progress is (2-1.5)/2 = 0.25. The last frame snaps to the exact target and
        /// zeroes the timer, since the subtraction usually overshoots below zero.
        /// </summary>
        public void Update()
        {
            if (_timeRemain > 0.0f)
            {
                _timeRemain -= Time.deltaTime;
                _currentScore = Lerp(_startScore, _scoreTarget, ((_timerDuration - _timeRemain) / _timerDuration));

                if (_timeRemain <= 0.0f)
                {
                    _currentScore = _scoreTarget;
                    _timeRemain = 0.0f;
                }
            }
        }
    }

    public class TimedFloatScoreUpdate : TimedScoreUpdate<float>
    {
        public TimedFloatScoreUpdate(float duration, float currentScore)
            : base(duration, currentScore)
        {
        }
        protected override float Lerp(float start, float target, float time)
        {
            return Mathf.Lerp(start, target, time);
        }

        /// <summary>
        /// Adds to the existing target rather than the shown value, so increments pile up. With
        /// duration 1, target 10 and 5 shown halfway, adding 10 restarts a full second running from
        /// 5 to 20.
        /// </summary>
        public override void IncrementScore(float lSubScore)
        {
            _timeRemain = _timerDuration;
            _scoreTarget += lSubScore;
            _startScore = _currentScore;
        }
    }

    public class TimedIntScoreUpdate : TimedScoreUpdate<int>
    {
        public TimedIntScoreUpdate(float duration, int currentScore)
            : base(duration, currentScore)
        {
        }
        /// <summary>
        /// The cast truncates toward zero, so going from 0 to 10 at progress 0.55 shows 5. The
        /// exact target appears only when Update snaps at the end.
        /// </summary>
        protected override int Lerp(int start, int target, float time)
        {
            return (int)Mathf.Lerp(start, target, time);
        }

        public override void IncrementScore(int lSubScore)
        {
            _timeRemain = _timerDuration;
            _scoreTarget += lSubScore;
            _startScore = _currentScore;
        }
    }

	/// <summary>
	/// Covers tweens on the object and on all its children.
	/// </summary>
	public static void DisableAllTweens( GameObject obj )
	{
		foreach( var tween in obj.GetComponentsInChildren<UITweener>() )
			tween.enabled = false;
	}

	/// <summary>
	/// Looks only at components on obj itself and matches the exact runtime type, not subclasses.
	/// </summary>
	private static void DisableAllTweensNotInGroupOfType( GameObject obj, Type t, int group )
	{
		foreach( UITweener tween in obj.GetComponents<UITweener>() )
		{
			if( tween.tweenGroup != group && t == tween.GetType() )
				tween.enabled = false;
		}
	}

	/// <summary>
	/// Plays all the tweens in the group
	/// </summary>
	/// <param name="obj">the parent object in which tweens live</param>
	/// <param name="group">the tween group</param>
	public static void PlayTweenGroup( GameObject obj, int group)
	{
		// Each matching tween restarts from its beginning; then same-type tweens of other groups
		// on its GameObject are disabled.
		foreach( UITweener tween in obj.GetComponentsInChildren<UITweener>() )
		{
			if( tween.tweenGroup == group )
			{
				tween.ResetToBeginning();
				tween.PlayForward();
				// Only one tween should be active at a time.
				// Hide all others in their initial state.
				DisableAllTweensNotInGroupOfType(tween.gameObject, tween.GetType(), group);
			}
		}
	}
	
    /// <summary>
    /// Places the widget just above its nearest ancestor widget, which is why the widget itself is
    /// filtered from GetComponentsInParent, and then renumbers its descendants. Inactive ancestors
    /// count. With parent depth 10 and offset 2, the widget becomes 13 and its first child widget
    /// 14. With no ancestor widget, nothing changes.
    /// </summary>
    public static void SetDepthFromParent( UIWidget badgeWidget, int depthOffset = 0 )
    {
        var parentWidgets = badgeWidget.GetComponentsInParent<UIWidget>(true).Where(x => x != badgeWidget).ToArray();
        if (parentWidgets.Length > 0)
        {
            badgeWidget.depth = parentWidgets[0].depth + 1 + depthOffset;
            SetDepthFromParent(badgeWidget, badgeWidget.transform, 0);
        }
    }

    /// <summary>
    /// Child widgets under one transform take consecutive depths starting at lastWidgetParent.depth
    /// + 1 + offset, each followed by a recursive pass over its own children. Transforms without a
    /// widget pass lastWidgetParent through. With a parent at 5, child A gets 6, A's child 7, and
    /// the next sibling B also 7.
    /// </summary>
    public static void SetDepthFromParent( UIWidget lastWidgetParent, Transform immediateParent, int depthOffset = 0 )
    {
        int depth = lastWidgetParent.depth + 1 + depthOffset;

        for (int i = 0; i < immediateParent.childCount; i++)
        {
            Transform child = immediateParent.GetChild(i);
            UIWidget widget = child.GetComponent<UIWidget>();
            if (widget)
            {
                widget.depth = depth++;
                SetDepthFromParent(widget, child, 0);
            }
            else
            {
                SetDepthFromParent(lastWidgetParent, child, 0);
            }
        }
    }
    
    /// <summary>
    /// Sets the root's depth, then renumbers all descendants relative to it.
    /// </summary>
    public static void SetDepthRecursive( UIWidget root, int depth)
    {
        root.depth = depth;

        SetDepthFromParent( root, root.transform, 0 );
    }

    /// <summary>
    /// An extension method that sets the layer depth-first on every object in the hierarchy,
    /// inactive children included.
    /// </summary>
    public static void SetLayerRecursive( this GameObject gameObject, int layer )
    {
        gameObject.layer = layer;
        for (int childIndex = 0; childIndex < gameObject.transform.childCount; childIndex++)
        {
            Transform childTransform = gameObject.transform.GetChild(childIndex);
            SetLayerRecursive(childTransform.gameObject, layer);
        }
    }

    /// <summary>
    /// Shifts by offset the panel itself and every active panel under it, without renumbering;
    /// GetComponentsInChildren with no argument skips inactive ones.
    /// </summary>
    internal static void SetDepthRecursiveOnPanels( UIPanel panel, int offset )
    {
        var panels = panel.GetComponentsInChildren<UIPanel>();
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].depth += offset;
        }
    }

    /// <summary>
    /// Moves the scroll view by one clipping height in the given direction and returns true, or
    /// returns false and moves nothing.
    /// </summary>
    public static bool PageUpDownScrollView(EPageDirection direction, UIScrollView mScrollView)
    {
        Vector3[] worldSpaceCorners = mScrollView.panel.localCorners;
        // The clipping height is the y span between corner 2 and corner 0 of the panel's local
        // corners.
        float clippingHeight = worldSpaceCorners[2].y - worldSpaceCorners[0].y;

        // The bounds of every widget under the scroll view, measured in the panel's space, give
        // the total content extent.
        var ws = mScrollView.transform.GetComponentsInChildren<UIWidget>();
        float maxY = float.MinValue;
        float minY = float.MaxValue;
        for (int i = 0, end = ws.Length; i < end; i++)
        {
            var cw = ws[i];
            Bounds b = cw.CalculateBounds(mScrollView.panel.cachedTransform);
            if (b.max.y > maxY)
            {
                maxY = b.max.y;
            }
            if (b.min.y < minY)
            {
                minY = b.min.y;
            }
        }
        float contentsHeight = maxY-minY;
        // Content that fits inside the visible height is not paged.
        if (contentsHeight < clippingHeight)
        {
            return false;
        }
        if (minY + maxY + mScrollView.panel.cachedTransform.localPosition.y > 0)
        {
            return false;
        }

        // PageUp (1) moves the panel down one page height and raises clipOffset by the same
        // amount, and PageDown (-1) does the reverse. Position and clip offset change in opposite
        // directions, so the clip area stays put while the content moves.
        Vector3 deltaPosition = new Vector3(0, clippingHeight * (int)direction, 0);
        mScrollView.panel.cachedTransform.localPosition = mScrollView.panel.cachedTransform.localPosition - deltaPosition;
        Vector4 clip = mScrollView.panel.clipOffset;
        clip.x += deltaPosition.x;
        clip.y += deltaPosition.y;
        mScrollView.panel.clipOffset = clip;
        return true;
    }
}
