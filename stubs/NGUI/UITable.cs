// Stand-in for NGUI's UITable: lays its children out in child order in a table of 'columns'
// columns (one row if 0), each column as wide and each row as tall as its largest child's widgets,
// with 'padding' around every cell, going down (or up). With hideInactive, inactive children take
// no cell. It lays out on start and on the frame after repositionNow is set.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
    public enum Direction
    {
        Down,
        Up,
    }

    public int columns = 0;
    public Direction direction = Direction.Down;
    public bool hideInactive = true;
    public Vector2 padding = Vector2.zero;

    bool mReposition = false;

    public bool repositionNow
    {
        set
        {
            if (value)
            {
                mReposition = true;
                enabled = true;
            }
        }
    }

    protected virtual void Start()
    {
        Reposition();
        enabled = false;
    }

    protected virtual void LateUpdate()
    {
        if (mReposition)
        {
            Reposition();
        }
        enabled = false;
    }

    List<Transform> GetChildList()
    {
        Transform lTransform = transform;
        List<Transform> lList = new List<Transform>();
        for (int i = 0; i < lTransform.childCount; i++)
        {
            Transform lChild = lTransform.GetChild(i);
            if (!hideInactive || lChild.gameObject.activeInHierarchy)
            {
                lList.Add(lChild);
            }
        }
        return lList;
    }

    public virtual void Reposition()
    {
        mReposition = false;
        List<Transform> lChildren = GetChildList();
        int lCount = lChildren.Count;
        int lColumns = columns > 0 ? columns : Mathf.Max(lCount, 1);
        int lRows = (lCount + lColumns - 1) / lColumns;
        Bounds[] lBounds = new Bounds[lCount];
        float[] lWidths = new float[lColumns];
        float[] lHeights = new float[Mathf.Max(lRows, 1)];
        for (int i = 0; i < lCount; i++)
        {
            Transform lChild = lChildren[i];
            Bounds lChildBounds = NGUIMath.CalculateRelativeWidgetBounds(lChild, lChild, !hideInactive);
            Vector3 lScale = lChild.localScale;
            lChildBounds = new Bounds(Vector3.Scale(lChildBounds.center, lScale), Vector3.Scale(lChildBounds.size, new Vector3(Mathf.Abs(lScale.x), Mathf.Abs(lScale.y), Mathf.Abs(lScale.z))));
            lBounds[i] = lChildBounds;
            lWidths[i % lColumns] = Mathf.Max(lWidths[i % lColumns], lChildBounds.size.x);
            lHeights[i / lColumns] = Mathf.Max(lHeights[i / lColumns], lChildBounds.size.y);
        }
        float lXOffset = 0f;
        float lYOffset = 0f;
        for (int i = 0; i < lCount; i++)
        {
            int lColumn = i % lColumns;
            int lRow = i / lColumns;
            if (lColumn == 0)
            {
                lXOffset = 0f;
                if (lRow > 0)
                {
                    lYOffset += lHeights[lRow - 1] + padding.y * 2f;
                }
            }
            Transform lChild = lChildren[i];
            Bounds lChildBounds = lBounds[i];
            Vector3 lPosition = lChild.localPosition;
            // Each child's bounds start at its cell's top-left corner (bottom-left going up), inset by the padding.
            lPosition.x = lXOffset + padding.x - lChildBounds.min.x;
            if (direction == Direction.Down)
            {
                lPosition.y = -lYOffset - padding.y - lChildBounds.max.y;
            }
            else
            {
                lPosition.y = lYOffset + padding.y - lChildBounds.min.y;
            }
            lChild.localPosition = lPosition;
            lXOffset += lWidths[lColumn] + padding.x * 2f;
        }
    }
}
