// Test helpers: a Game starts the plug-in through the host as the loader does, runs frames with
// keys, and reads what the mod says through the Tolk stand-in (its TOLK_OUTPUT file). The
// builders make game screens from the stand-in game classes, as a scene file would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnheardAccessibility.Example;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnheardAccessibility.Tests
{
    internal sealed class Game : IDisposable
    {
        private static readonly string SpeechFile = Path.Combine(Path.GetTempPath(), "unheard-speech-" + Guid.NewGuid().ToString("N") + ".txt");
        private readonly StringWriter _log = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        private readonly GameObject _loader;
        private long _read;

        static Game()
        {
            Environment.SetEnvironmentVariable("TOLK_OUTPUT", SpeechFile);
        }

        /// <summary>Starts the plugin in the scene; build runs after the load, as the scene's objects would be there.</summary>
        internal Game(string scene, Action build = null)
        {
            Initiate.IsFading = false;
            GlobalData.LastLevelID = 0;
            Screen.fullScreen = true;
            Console.SetOut(_log);
            _read = File.Exists(SpeechFile) ? new FileInfo(SpeechFile).Length : 0;
            _loader = Host.Start(scene);
            if (build != null) build();
            Speech();
        }

        internal string Log { get { return _log.ToString(); } }

        /// <summary>What the mod said since the last call, one entry per spoken text.</summary>
        internal List<string> Speech()
        {
            if (!File.Exists(SpeechFile)) return new List<string>();
            using (var stream = new FileStream(SpeechFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = _read;
                string text = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
                _read = stream.Length;
                return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        /// <summary>Runs one frame with the keys pressed and returns what the mod said in it.</summary>
        internal List<string> Press(params KeyCode[] keys)
        {
            Host.Frame(keys);
            return Speech();
        }

        /// <summary>Loads another scene and builds it, then runs its first frame.</summary>
        internal void Load(string scene, Action build = null)
        {
            SceneManager.LoadScene(scene);
            if (build != null) build();
            Press();
        }

        public void Dispose()
        {
            // A frame with no key releases the last keys, so the next game starts with none held.
            Host.Frame();
            UnityEngine.Object.Destroy(_loader);
            SceneManager.LoadScene("Empty");
            Console.SetOut(_console);
        }

        internal static T Add<T>(string name, Component parent = null) where T : Component
        {
            var gameObject = new GameObject(name);
            if (parent != null) gameObject.transform.SetParent(parent.transform);
            return gameObject.AddComponent<T>();
        }

        internal static GameObject Panel(string name, Component parent = null, bool active = true)
        {
            GameObject panel = Add<RectTransform>(name, parent).gameObject;
            panel.SetActive(active);
            return panel;
        }

        internal static Text Text(string text, Component parent)
        {
            Text label = Add<Text>("Text", parent);
            label.text = text;
            return label;
        }

        internal static Button Button(string label, Component parent, UnityAction click = null)
        {
            Button button = Add<Button>(label, parent);
            Text(label, button);
            if (click != null) button.onClick.AddPersistentListener(click);
            return button;
        }

        /// <summary>The canvas that UI sits on, and the event system that pointer clicks need.</summary>
        internal static Canvas Canvas()
        {
            Add<EventSystem>("EventSystem").gameObject.AddComponent<StandaloneInputModule>();
            return Add<Canvas>("Canvas");
        }
    }
}
