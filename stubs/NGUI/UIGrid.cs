// Stand-in for NGUI's UIGrid: lays its children out in fixed-size cells in child order, left to
// right then down (or top to bottom then right), maxPerLine to a line; with hideInactive, inactive
// children take no cell. It lays out on start and on the frame after it is enabled or
// repositionNow is set.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool hideInactive = false;

    public bool repositionNow
    {
        set
        {
            if (value)
            {
                enabled = true;
            }
        }
    }

    protected virtual void Start()
    {
        Reposition();
        enabled = false;
    }

    protected virtual void Update()
    {
        Reposition();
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
        List<Transform> lList = GetChildList();
        int lX = 0;
        int lY = 0;
        for (int i = 0; i < lList.Count; i++)
        {
            Transform lChild = lList[i];
            float lDepth = lChild.localPosition.z;
            lChild.localPosition = (arrangement == Arrangement.Horizontal) ? new Vector3(cellWidth * lX, -cellHeight * lY, lDepth) : new Vector3(cellWidth * lY, -cellHeight * lX, lDepth);
            if (++lX >= maxPerLine && maxPerLine > 0)
            {
                lX = 0;
                ++lY;
            }
        }
    }
}
