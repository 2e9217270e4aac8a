/*
 * A Runner built on LanvoRioBase is driven with made-up touches through SwipeInterpreter, and the
 * tests check the input it buffers. Runner exposes the base's buffered lane switch and tap, and
 * counts the taps the base accepts. Its Update feeds UpdateControllerInput every frame. Each Touch
 * call sets one touch and runs one frame, so a gesture takes one frame per phase.
 */
using UnityEngine;
using UnityEngine.Host;
using Xunit;

public class InputTests : EngineTest
{
    class Runner : LanvoRioBase<Runner>
    {
        public int BufferedLaneSwitch
        {
            get { return m_BufferedLaneSwitch; }
        }

        public bool BufferedTap
        {
            get { return m_BufferedTap; }
        }

        public int Taps;

        protected override bool ControlsTap()
        {
            // Counts each tap and returns true, so the base accepts every tap it checks.
            Taps++;
            return true;
        }

        void Update()
        {
            UpdateControllerInput();
        }
    }

    readonly Runner m_Runner;

    public InputTests()
    {
        Create<AspectControl>("AspectControl");
        Create<SwipeInterpreter>("SwipeInterpreter");
        m_Runner = Create<Runner>("Runner");
        // One frame lets the new components start before swipes are switched on.
        Engine.Frame();
        SwipeInterpreter.Instance.SwipeActive = true;
    }

    static void Touch(TouchPhase lPhase, float x, float y)
    {
        Engine.SetTouches(new Touch() { phase = lPhase, position = new Vector2(x, y) });
        Engine.Frame();
    }

    [Fact]
    public void SwipeLeftOnTheTouchScreenAsksTheRunnerForTheLaneToTheLeft()
    {
        Touch(TouchPhase.Began, 540, 960);
        // A move of 200 pixels left (540 to 340) with 20 up reads as a left swipe, giving -1.
        Touch(TouchPhase.Moved, 340, 980);
        Touch(TouchPhase.Ended, 340, 980);

        Assert.Equal(-1, m_Runner.BufferedLaneSwitch);
        Assert.False(m_Runner.BufferedTap);
    }

    [Fact]
    public void InvertedControlsSwapTheLane()
    {
        m_Runner.ControlState = Runner.eControlState.Invert;

        Touch(TouchPhase.Began, 540, 960);
        Touch(TouchPhase.Moved, 340, 960);

        Assert.Equal(1, m_Runner.BufferedLaneSwitch);
    }

    [Fact]
    public void TouchThatHardlyMovesIsATapNotASwipe()
    {
        Touch(TouchPhase.Began, 540, 960);
        // A touch that moves only 20 by 10 pixels before ending counts as a tap.
        Touch(TouchPhase.Ended, 560, 970);
        // An extra frame lets the runner's Update take the tap.
        Engine.Frame();

        Assert.Equal(0, m_Runner.BufferedLaneSwitch);
        Assert.Equal(1, m_Runner.Taps);
    }
}
