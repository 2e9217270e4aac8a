// Stand-in for the uSequencer send-message event: when the timeline reaches it, it sends its
// action as a message to the receiver object (SendMessage) with its value (a receiver taking no
// argument ignores it), which is how a sequence calls back into the game's scripts.
using UnityEngine;

namespace JaltaVan
{
    public class USSendMessageEvent : USEventBase
    {
        public GameObject receiver;
        public string action = "OnSignal";
        public float value;

        public override void FireEvent()
        {
            if (receiver != null)
            {
                receiver.SendMessage(action, value);
            }
            else
            {
                Debug.LogWarning(string.Format("No receiver for the message {0} of {1}", action, name));
            }
        }

        public override void ProcessEvent(float runningTime)
        {
        }
    }
}
