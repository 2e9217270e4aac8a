// Stand-in for the uSequencer timeline: a clock advanced by the engine's frame loop while playing,
// firing, processing and ending the USEventBase events found among its children at their times,
// and stopping by itself once Duration is reached.
using System.Collections.Generic;
using UnityEngine;

namespace JaltaVan
{
    public class USSequencer : MonoBehaviour
    {
        [SerializeField]
        private float duration = 10.0f;

        private float runningTime;
        private bool playing;
        private bool paused;

        private USEventBase[] events;
        private readonly List<USEventBase> firedEvents = new List<USEventBase>();
        private readonly List<USEventBase> endedEvents = new List<USEventBase>();

        /// <summary>Length of the sequence in seconds.</summary>
        public float Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public bool IsPlaying
        {
            get { return playing; }
        }

        /// <summary>Seconds since the start. Setting it moves the timeline there: events that fire
        /// later are undone, and the running ones are told the new time.</summary>
        public float RunningTime
        {
            get { return runningTime; }
            set { SetRunningTime(value); }
        }

        /// <summary>Starts the sequence, or resumes it after Pause. A sequence that reached its end
        /// starts again from the beginning.</summary>
        public void Play()
        {
            if (playing)
            {
                return;
            }

            if (paused)
            {
                playing = true;
                paused = false;
                foreach (USEventBase lEvent in RunningEvents())
                {
                    lEvent.ResumeEvent();
                }
                return;
            }

            if (runningTime >= duration)
            {
                Rewind();
            }
            events = GetComponentsInChildren<USEventBase>();
            playing = true;
        }

        public void Pause()
        {
            if (!playing)
            {
                return;
            }

            playing = false;
            paused = true;
            foreach (USEventBase lEvent in RunningEvents())
            {
                lEvent.PauseEvent();
            }
        }

        /// <summary>Stops the events still running and rewinds to the start.</summary>
        public void Stop()
        {
            List<USEventBase> lRunning = RunningEvents();
            for (int i = lRunning.Count - 1; i >= 0; --i)
            {
                lRunning[i].StopEvent();
            }
            Rewind();
        }

        /// <summary>Moves the clock on by deltaTime and runs the events due; the sequence ends when
        /// the clock reaches Duration.</summary>
        public void UpdateSequencer(float deltaTime)
        {
            if (events == null)
            {
                events = GetComponentsInChildren<USEventBase>();
            }

            runningTime = Mathf.Min(runningTime + deltaTime, duration);

            for (int i = 0; i < events.Length; ++i)
            {
                USEventBase lEvent = events[i];
                if (lEvent == null || endedEvents.Contains(lEvent))
                {
                    continue;
                }
                if (!firedEvents.Contains(lEvent))
                {
                    if (runningTime < lEvent.FireTime)
                    {
                        continue;
                    }
                    firedEvents.Add(lEvent);
                    lEvent.FireEvent();
                }

                float lEventTime = runningTime - lEvent.FireTime;
                if (lEvent.Duration > 0.0f && lEventTime >= lEvent.Duration)
                {
                    lEvent.ProcessEvent(lEvent.Duration);
                    lEvent.EndEvent();
                    endedEvents.Add(lEvent);
                }
                else
                {
                    lEvent.ProcessEvent(lEventTime);
                }
            }

            if (runningTime >= duration)
            {
                foreach (USEventBase lEvent in RunningEvents())
                {
                    lEvent.EndEvent();
                    endedEvents.Add(lEvent);
                }
                playing = false;
                paused = false;
            }
        }

        private void Update()
        {
            if (playing)
            {
                UpdateSequencer(Time.deltaTime);
            }
        }

        private void SetRunningTime(float lTime)
        {
            lTime = Mathf.Clamp(lTime, 0.0f, duration);

            for (int i = firedEvents.Count - 1; i >= 0; --i)
            {
                USEventBase lEvent = firedEvents[i];
                if (lEvent == null)
                {
                    firedEvents.RemoveAt(i);
                }
                else if (lEvent.FireTime > lTime)
                {
                    lEvent.UndoEvent();
                    firedEvents.RemoveAt(i);
                    endedEvents.Remove(lEvent);
                }
                else if (lEvent.Duration <= 0.0f || lTime < lEvent.FireTime + lEvent.Duration)
                {
                    endedEvents.Remove(lEvent);
                }
            }

            runningTime = lTime;

            foreach (USEventBase lEvent in RunningEvents())
            {
                lEvent.ManuallySetTime(lTime - lEvent.FireTime);
            }
        }

        /// <summary>Events fired and not yet ended, in firing order.</summary>
        private List<USEventBase> RunningEvents()
        {
            List<USEventBase> lRunning = new List<USEventBase>();
            foreach (USEventBase lEvent in firedEvents)
            {
                if (lEvent != null && !endedEvents.Contains(lEvent))
                {
                    lRunning.Add(lEvent);
                }
            }
            return lRunning;
        }

        private void Rewind()
        {
            firedEvents.Clear();
            endedEvents.Clear();
            runningTime = 0.0f;
            playing = false;
            paused = false;
        }
    }
}
