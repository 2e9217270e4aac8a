/*
 * A screen the MessageManager can show a queued message on. The manager hands it the message,
 * asks whether it is ready to show it, tells it just before it is shown, and asks it for sample
 * data when a message is tested from the debug window.
 */
namespace MessageScreens
{
    public interface IMessage
    {
        bool IsScreenActive { get; }

        void MessageSetup(MessageManager.MessageData pMsg);

        bool ReadyToDisplayMessage();

        void OnTestMessage(out object pMessageData);

        void OnMessageManagerWillShow();
    }
}
