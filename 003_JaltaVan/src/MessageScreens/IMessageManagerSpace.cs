/*
 * A screen that has room for messages: while it is the top screen and allows them, the
 * MessageManager shows the messages queued for its named space.
 */
namespace MessageScreens
{
    public interface IMessageManagerSpace
    {
        bool AllowMessageManagerMessages { get; }

        string MessageManagerSpaceName { get; }
    }
}
