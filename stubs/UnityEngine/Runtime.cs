// Stand-in for the engine's frame state and rendering components: Time, Input (the keys of the
// current frame, named by the host), KeyCode, Screen, Resources, Canvas, CanvasGroup,
// CanvasRenderer and textures. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        private static HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _previous = new HashSet<KeyCode>();

        /// <summary>
        /// Stand-in only: starts the next frame with the named keys pressed. A key named in a frame
        /// goes down and is held in that frame, and is released in the next frame that doesn't
        /// name it.
        /// </summary>
        public static void BeginFrame(IEnumerable<KeyCode> pressed)
        {
            _previous = _pressed;
            _pressed = new HashSet<KeyCode>(pressed);
            Time.frameCount++;
            Time.unscaledTime += 1f / 60f;
        }

        public static bool GetKeyDown(KeyCode key) { return _pressed.Contains(key); }
        public static bool GetKey(KeyCode key) { return _pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return _previous.Contains(key) && !_pressed.Contains(key); }
        public static bool anyKeyDown { get { return _pressed.Count > 0; } }

        /// <summary>There is no mouse here.</summary>
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Home = 278, End = 279,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
    }

    public static class Resources
    {
        /// <summary>Every live component of the type, inactive ones included.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return GameObject.Live.SelectMany(o => o.Components).Where(type.IsInstanceOfType).ToArray<Object>();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        }
    }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private float _alpha = 1f;

        public float GetAlpha() { return _alpha; }
        public void SetAlpha(float alpha) { _alpha = alpha; }
    }

    public class Texture : Object
    {
    }

    public class RenderTexture : Texture
    {
    }
}
