/*
 * Keeps one flag per swipe or tap kind for the current and the previous frame, so callers can spot
 * the frame an input first appears. SwipeInterpreter calls Update before setting flags each frame,
 * and consumers query WasActivated.
 */
using UnityEngine;

public class InputController
{
    /*
     * ~ Enums ~
     */
    public enum State
    {
        Left = 0,
        Right,
        Up,
        Down,
        Tap,
        DoubleTap,
        _Count
    };

    public float m_Tilt = 0.0f;

    public Vector3 m_TapPosition = Vector3.zero;

    protected bool[] states = new bool[ (int)State._Count ];
    protected bool[] statesLast = new bool[ (int)State._Count ];

    /*
     * ~ Functions ~
     */
    public void Update()
    {
        // Every input must be set again each frame to stay on.
        for ( int i = 0; i < states.Length; ++i )
        {
            statesLast[ i ] = states[ i ];
            states[ i ] = false;
        }
    }

    public bool WasActivated( State state )
    {
        int int_State = (int)state;

        // Rising edge only: a joystick held right sets Right every frame, but this returns true on
        // the first of those frames only.
        if ( states[ int_State ] )
        {
            return !statesLast[ int_State ];
        }

        return false;
    }

    public void SetState( State state, bool active )
    {
        if ( (int)state < (int)State._Count )
        {
            states[ (int)state ] = active;
        }
    }

    public void Reset()
    {
        for ( int i = 0; i < states.Length; ++i )
        {
            statesLast[ i ] = false;
            states[ i ] = false;
        }
    }
}
