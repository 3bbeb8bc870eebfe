// The plug-in's start: it does what the mod loader and the engine do, and no more. The loader adds
// the plugin to a GameObject, so Awake runs; the engine loads a scene, then runs frames: each line
// of standard input names the keys pressed in one frame (KeyCode names separated by spaces; an
// empty line is a frame with no key), and every active behaviour gets Update, then LateUpdate.
// What the mod says comes out through the Tolk stand-in.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnheardAccessibility.Example
{
    public static class Host
    {
        /// <summary>
        /// Loads the plugin as the mod loader does, then the scene, whose first frame runs before
        /// any input is read.
        /// </summary>
        public static GameObject Start(string scene)
        {
            var loader = new GameObject("BepInEx_Manager");
            loader.AddComponent<Main>();
            SceneManager.LoadScene(scene);
            Frame();
            return loader;
        }

        public static void Frame(params KeyCode[] keys)
        {
            Input.BeginFrame(keys);
            Send("Update");
            Send("LateUpdate");
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                if (behaviour != null && behaviour.isActiveAndEnabled) behaviour.SendEngineMessage(message);
        }

        private static int Main(string[] args)
        {
            GameObject loader = Start(args.Length > 0 ? args[0] : "StartMenu");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var keys = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(name => Enum.TryParse(name, true, out KeyCode key) ? key : KeyCode.None).ToArray();
                if (keys.Contains(KeyCode.None)) Console.Error.WriteLine("Unknown key in: " + line);
                Frame(keys.Where(key => key != KeyCode.None).ToArray());
            }
            UnityEngine.Object.Destroy(loader);
            return 0;
        }
    }
}
