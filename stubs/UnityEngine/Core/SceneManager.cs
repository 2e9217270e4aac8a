// Stand-in for the engine's SceneManager: scenes are the builders registered with the player
// loop (Engine.RegisterScene), loaded at the end of a frame.
using UnityEngine.Host;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return Engine.QueueSceneLoad(Engine.SceneIndex(sceneName), mode == LoadSceneMode.Additive);
        }
    }
}
