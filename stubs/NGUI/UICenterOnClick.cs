// Stand-in for NGUI's UICenterOnClick: a click on the object centres the UICenterOnChild above it
// on this object.
using UnityEngine;

public class UICenterOnClick : MonoBehaviour
{
    void OnClick()
    {
        UICenterOnChild lCenter = NGUITools.FindInParents<UICenterOnChild>(gameObject);
        if (lCenter != null)
        {
            lCenter.CenterOn(transform);
        }
    }
}
