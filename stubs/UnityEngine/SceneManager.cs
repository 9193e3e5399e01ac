// Part of the stand-in for the Unity engine: SceneManager (scenes are built by the host).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame: destroys the scene but DontDestroyOnLoad objects, then the host builds scene <paramref name="sceneBuildIndex"/>.</summary>
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
    }
}
