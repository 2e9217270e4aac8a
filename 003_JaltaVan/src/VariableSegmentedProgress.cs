/*
 * Draws a vertical bar of segments cloned from a template and fills the first Value of them by
 * toggling each segment's "Segment Inner" child. Setting SegmentCount or Value clamps the input
 * and, only when it changes, calls RefreshDisplay, which rebuilds the segments if their number is
 * wrong and then updates the fill. The other methods find segments by the names "Segment_i" given
 * during the rebuild, so those names must stay in step. FadeNextSegment turns on a "Segment
 * Change" child, which the next refresh turns off again.
 */
using System;
using UnityEngine;

public class VariableSegmentedProgress : MonoBehaviour
{
    // -= Segments =-
    [SerializeField]
    [Header("-= Segments =-")]
    private GameObject m_SegmentTemplate;

    [SerializeField]
    private Transform m_SegmentGroup;

    [SerializeField]
    private int m_SegmentPadding;

    [SerializeField]
    private float m_ScaleY;

    // -= Other =-
    [Header("-= Other =-")]
    [SerializeField]
    private UIWidget m_Widget;

    private int m_Value;

    private int m_SegmentCount;

    public int Value
    {
        get
        {
            return this.m_Value;
        }
        set
        {
            // Value is clamped to the current SegmentCount, so set SegmentCount first; with 5
            // segments, assigning 7 stores 5.
            value = Mathf.Clamp(value, 0, this.m_SegmentCount);
            if (this.m_Value != value)
            {
                this.m_Value = value;
                this.RefreshDisplay();
            }
        }
    }

    public int SegmentCount
    {
        get
        {
            return this.m_SegmentCount;
        }
        set
        {
            // Keeping at least one segment stops RefreshDisplay from dividing the height by zero.
            value = Mathf.Max(1, value);
            if (this.m_SegmentCount != value)
            {
                this.m_SegmentCount = value;
                this.RefreshDisplay();
            }
        }
    }

    /// <summary>
    /// Returns the position of the first segment whose inner fill is inactive, i.e. the first
    /// unfilled one, or Vector3.zero when every segment is filled.
    /// </summary>
    public Vector3 GetNextSegmentWorldLocation()
    {
        for (int i = 0; i < this.m_SegmentCount; i++)
        {
            Transform segment = this.m_SegmentGroup.FindChild("Segment_" + i);
            if (!segment.FindChild("Segment Inner").gameObject.activeSelf)
            {
                return segment.position;
            }
        }
        return Vector3.zero;
    }

    public void FadeNextSegment()
    {
        // Because segments 0 to Value-1 are filled, index Value is the first unfilled segment.
        Transform segment = this.m_SegmentGroup.FindChild("Segment_" + this.m_Value);
        segment = segment.FindChild("Segment Change");
        segment.gameObject.SetActive(true);
    }

    public void RefreshDisplay()
    {
        // The layout starts half the widget height below the local origin and steps up by
        // height/count; height 200 and 4 segments put centres at -75, -25, 25 and 75.
        Vector3 position = Vector3.up * (float)this.m_Widget.height * -0.5f;
        Vector3 segmentStep = Vector3.up * ((float)this.m_Widget.height / (float)this.m_SegmentCount);
        // The rebuild happens only when the child count differs, so a change in widget height
        // alone leaves existing segments at their old size and place.
        if (this.m_SegmentGroup != null && this.m_SegmentCount != this.m_SegmentGroup.childCount)
        {
            Debug.Log(string.Format("Segment count does not match current state Count({0}) Children({1}) Updating..", this.SegmentCount, this.m_SegmentGroup.childCount));
            Generic.DestroyChildren(this.m_SegmentGroup);
            // The template is enabled so that clones start active, then disabled again after the
            // loop.
            this.m_SegmentTemplate.SetActive(true);
            float inverseScaleY = 1f / this.m_ScaleY;
            for (int i = 0; i < this.m_SegmentCount; i++)
            {
                GameObject segmentObject = UnityEngine.Object.Instantiate<GameObject>(this.m_SegmentTemplate);
                segmentObject.name = "Segment_" + i;
                Generic.ObjectAttach(segmentObject.transform, this.m_SegmentGroup);
                segmentObject.transform.localPosition = position + segmentStep * ((float)i + 0.5f);
                UIWidget widget = segmentObject.GetComponent<UIWidget>();
                // Height is the step minus half the padding, divided by ScaleY; a step of 50,
                // padding 10 and ScaleY 2 give floor(45 * 0.5) = 22.
                widget.height = Mathf.FloorToInt((segmentStep.y - (float)this.m_SegmentPadding * 0.5f) * inverseScaleY);
            }
            this.m_SegmentTemplate.SetActive(false);
        }
        if (this.m_SegmentGroup != null)
        {
            ResetPanel resetPanel = base.GetComponent<ResetPanel>();
            if (resetPanel != null)
            {
                resetPanel.DoReset();
            }
            Transform segment = null;
            Transform child = null;
            for (int j = 0; j < this.m_SegmentCount; j++)
            {
                segment = this.m_SegmentGroup.FindChild("Segment_" + j);
                child = segment.FindChild("Segment Inner");
                // The fill is toggled only where its state is wrong, leaving segments below Value
                // on and the rest off.
                if (!child.gameObject.activeSelf && j < this.m_Value)
                {
                    child.gameObject.SetActive(true);
                }
                else if (child.gameObject.activeSelf && j >= this.m_Value)
                {
                    child.gameObject.SetActive(false);
                }
                // This clears any change marker set by FadeNextSegment.
                child = segment.FindChild("Segment Change");
                if (child != null)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
}
