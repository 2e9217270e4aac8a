// Stand-in for the uSequencer event base: one timed event on a USSequencer's timeline, fired,
// processed and ended by the sequencer that holds it among its children.
using UnityEngine;

namespace JaltaVan
{
    public abstract class USEventBase : MonoBehaviour
    {
        [SerializeField]
        private float fireTime;
        [SerializeField]
        private float duration = -1.0f;
        [SerializeField]
        private GameObject affectedObject;

        private USSequencer sequence;

        /// <summary>Seconds into the sequence at which the event fires.</summary>
        public float FireTime
        {
            get { return fireTime; }
            set { fireTime = value; }
        }

        /// <summary>Length of the event in seconds; not positive means it lasts until the sequence ends.</summary>
        public float Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>The object the event acts on; the event's own object when none was set.</summary>
        public GameObject AffectedObject
        {
            get { return affectedObject != null ? affectedObject : gameObject; }
            set { affectedObject = value; }
        }

        /// <summary>The sequencer above this event.</summary>
        public USSequencer Sequence
        {
            get
            {
                if (sequence == null)
                {
                    sequence = GetComponentInParent<USSequencer>();
                }
                return sequence;
            }
        }

        public abstract void FireEvent();

        /// <summary>Called each update while the event runs, with the time since it fired.</summary>
        public abstract void ProcessEvent(float runningTime);

        public virtual void EndEvent()
        {
        }

        public virtual void StopEvent()
        {
        }

        public virtual void UndoEvent()
        {
        }

        public virtual void PauseEvent()
        {
        }

        public virtual void ResumeEvent()
        {
        }

        public virtual void ManuallySetTime(float deltaTime)
        {
        }
    }
}
