// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are built by the host through
// SceneManager.sceneBuilder; EngineLoop swaps scenes at the end of the frame in which LoadScene was called.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    [Serializable]
    public struct Scene
    {
        readonly string m_Name;
        readonly int m_BuildIndex;

        internal Scene(string name, int buildIndex) { m_Name = name; m_BuildIndex = buildIndex; }

        public string name { get { return m_Name; } }
        public int buildIndex { get { return m_BuildIndex; } }
        public bool isLoaded { get { return m_Name != null; } }
        public bool IsValid() { return m_Name != null; }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Name == rhs.m_Name; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Name != rhs.m_Name; }
        public override bool Equals(object other) { return other is Scene && (Scene)other == this; }
        public override int GetHashCode() { return m_Name == null ? 0 : m_Name.GetHashCode(); }
    }

    public static class SceneManager
    {
        // The game's build list: the splash starts, then the menu, then the play scene.
        static readonly string[] buildScenes = { "Splash", "Menu", "Scene_1" };

        // Set by the host: builds the named scene's objects (called by EngineLoop after the old scene is gone).
        public static Action<string> sceneBuilder;

        public static int sceneCountInBuildSettings { get { return buildScenes.Length; } }
        public static int sceneCount { get { return 1; } }

        public static Scene GetActiveScene()
        {
            string name = EngineLoop.activeSceneName;
            return new Scene(name, Array.IndexOf(buildScenes, name));
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode != LoadSceneMode.Single) throw new NotSupportedException("Only single scene loads are stood in for.");
            if (Array.IndexOf(buildScenes, sceneName) < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            EngineLoop.RequestSceneLoad(sceneName);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildScenes.Length)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return;
            }
            LoadScene(buildScenes[sceneBuildIndex]);
        }
    }
}
