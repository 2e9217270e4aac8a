/*
 * Keeps a stack of window frame roots for FFWindow. Every child present at Awake is pushed and
 * deactivated; a window pops a root when it is enabled and pushes it back when it is disabled. The
 * shared tween curves and the open and close sounds are held here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[ExecuteInEditMode]
public class FFWindowManager : SingletonMonoBehaviour<FFWindowManager>
{
    public AnimationCurve m_WindowMovemnt_In;
    public AnimationCurve m_WindowMovemnt_Out;
    public AudioPoolClip m_WindowAudioIn;
    public AudioPoolClip m_WindowAudioOut;

    private Stack<Transform> m_WindowsTransformStack;

    public override void Awake()
    {
        base.Awake();
        
        m_WindowsTransformStack = new Stack<Transform>();

        for ( int i = 0; i < m_Transform.childCount; i++ )
        {
            PushWindow(m_Transform.GetChild(i));
        }
    }

    public Transform PopWindow(Transform lParent)
    {
        // The most recently pushed root comes back first, and an empty stack makes Pop throw.
        return m_WindowsTransformStack.Pop();
    }

    public void PushWindow(Transform lWindow)
    {
        if ( lWindow != null )
        {
            m_WindowsTransformStack.Push(lWindow);
            lWindow.gameObject.SetActive(false);
        }
    }
}
