// Stand-in for UnityEngine.SceneManagement (the engine can't be had here): one active scene by name;
// loading a scene replaces the previous scene's root objects and fires sceneLoaded, where the host
// builds the new scene's objects.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal Scene(string name) => this.name = name;

        public string name { get; }

        public bool isLoaded => !string.IsNullOrEmpty(name);

        public bool IsValid() => isLoaded;

        public GameObject[] GetRootGameObjects()
        {
            var sceneName = name;
            return EngineLoop.SceneObjects().Where(go => go.transform.parent is null && go.m_SceneName == sceneName).ToArray();
        }

        public override string ToString() => name;
    }

    public class SceneManager
    {
        internal const string DontDestroyOnLoadSceneName = "DontDestroyOnLoad";
        private const string InitialSceneName = "Untitled";

        private static string s_ActiveScene = InitialSceneName;

        /// <summary>Raised when a scene load completes; the host builds the scene's objects here.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(s_ActiveScene);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// Loads a scene over two frames: the first reports progress 0.9, the second unloads the
        /// previous scene's roots (single mode), makes the new scene active and raises <see cref="sceneLoaded"/>.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = null;
            var frames = 0;
            operation = new AsyncOperation(() =>
            {
                if (++frames == 1)
                {
                    operation.progress = 0.9f;
                    return false;
                }
                Activate(sceneName, mode);
                return true;
            });
            return operation;
        }

        private static void Activate(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                var previous = GetActiveScene();
                foreach (var root in previous.GetRootGameObjects()) Object.Destroy(root);
                s_ActiveScene = sceneName;
            }
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        /// <summary>Back to the start: the initial scene active and no sceneLoaded handlers.</summary>
        internal static void ResetScenes()
        {
            s_ActiveScene = InitialSceneName;
            sceneLoaded = null;
        }
    }
}
