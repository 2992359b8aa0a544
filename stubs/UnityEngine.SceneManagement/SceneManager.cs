// Stand-in for UnityEngine.SceneManagement (Unity cannot run here): asynchronous loads of the scenes registered with
// EngineHost.RegisterScene.
namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only LoadSceneAsync by build index exists here; Unity also loads by name.
    /// </summary>
    public static class SceneManager
    {
        // The scene loads at the end of the first frame in which the operation's allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return EngineHost.LoadSceneAsync(sceneBuildIndex);
        }
    }
}
