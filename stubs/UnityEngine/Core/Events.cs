// Stand-in for the engine's UnityEvent: its listeners are set in the editor's inspector, which
// this build has no data from, so Invoke finds none to call.
namespace UnityEngine.Events
{
    public class UnityEvent
    {
        public void Invoke()
        {
        }
    }

    public abstract class UnityEvent<T0>
    {
    }
}
