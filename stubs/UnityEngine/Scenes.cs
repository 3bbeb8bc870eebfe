// Stand-in for the engine's scenes (UnityEngine.SceneManagement): one active scene at a time plus
// the DontDestroyOnLoad scene; loading a scene destroys the objects of the one before it and
// raises sceneLoaded. There are no scene files: a test or the host builds the objects after the
// load.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int handle)
        {
            this.name = name;
            this.handle = handle;
        }

        public string name { get; }
        public int handle { get; }

        public bool IsValid() { return handle != 0; }
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>
        {
            { DontDestroyHandle, "DontDestroyOnLoad" }, { 1, "Boot" },
        };
        private static int _active = 1, _last = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return ByHandle(_active); }

        internal static Scene ByHandle(int handle)
        {
            string name;
            return _names.TryGetValue(handle, out name) ? new Scene(name, handle) : default(Scene);
        }

        public static void LoadScene(string sceneName)
        {
            foreach (GameObject root in GameObject.Live.Where(o => o.transform.parent == null &&
                o.SceneHandle != DontDestroyHandle).ToList())
                Object.Destroy(root);
            _names.Remove(_active);
            _active = ++_last;
            _names[_active] = sceneName;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
