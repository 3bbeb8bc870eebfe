/*
 * Tracks on-screen subtitle text and queues each new, visible caption to the screen reader once,
 * with the V key toggling narration on and off. Harmony postfixes on the text setters and on the
 * timeline subtitle call feed Observe, which keys captions by instance ID and strips markup and
 * extra whitespace. Tick seeds captions from existing subtitle scripts once per scene and re-reads
 * the root subtitle every frame. It then speaks any caption whose cleaned text differs from what
 * was last spoken, and resets hidden captions so they are read again when shown. ResetScene drops
 * stale graphics and forces discovery to run again.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    internal static class SubtitleNarrationHandler
    {
        /// <summary>
        /// Text holds the latest cleaned string and Spoken the string last queued; a null Spoken
        /// means the caption is due to be read.
        /// </summary>
        private sealed class Caption
        {
            internal Graphic Target;
            internal string Text;
            internal string Spoken;
        }

        /// <summary>
        /// Keyed by Unity instance ID, so repeated updates to the same graphic share one entry.
        /// </summary>
        private static readonly Dictionary<int, Caption> _captions = new Dictionary<int, Caption>();
        private static readonly Regex _tags = new Regex("<[^>]+>");
        private static readonly Regex _spaces = new Regex(@"\s+");
        private static bool _enabled;
        private static bool _discovered;
        private static UIMainMenuComponent _menu;

        internal static bool HandleKey()
        {
            // Only a plain V toggles narration; with Ctrl or Alt held the key falls through to
            // other handlers.
            if (!Input.GetKeyDown(KeyCode.V) || Input.GetKey(KeyCode.LeftControl) ||
                Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftAlt) ||
                Input.GetKey(KeyCode.RightAlt))
                return false;
            // Typing V into a focused input field must not toggle narration, so the key is left to
            // the field.
            if (EventSystem.current != null)
            {
                var selected = EventSystem.current.currentSelectedGameObject;
                if (selected != null && selected.GetComponentInParent<InputField>() != null)
                    return false;
            }

            _enabled = !_enabled;
            // Clearing Spoken makes every caption currently on screen be read again after the
            // toggle.
            foreach (Caption caption in _captions.Values) caption.Spoken = null;
            DlcMovieSubtitleHandler.ResetNarration();
            ScreenReader.Say(Loc.Get(_enabled ? "subtitles_on" : "subtitles_off"));
            return true;
        }

        internal static void ObserveText(Component component, string text)
        {
            // The patched setter fires for all text, so only components carrying the subtitle
            // script are tracked.
            if (component == null || component.GetComponent<SubtitleUpdate>() == null) return;
            Observe(component as Graphic, text);
        }

        internal static void Observe(Graphic graphic, string text)
        {
            // Objects outside a valid scene, such as prefabs or assets, are ignored.
            if (graphic == null || !graphic.gameObject.scene.IsValid()) return;
            int id = graphic.GetInstanceID();
            if (!_captions.TryGetValue(id, out Caption caption))
            {
                caption = new Caption { Target = graphic };
                _captions.Add(id, caption);
            }

            // For example, "<i>Hello</i>\n  there " becomes "Hello there", and null or
            // whitespace-only text becomes "".
            string clean = string.IsNullOrWhiteSpace(text) ? ""
                : _spaces.Replace(_tags.Replace(text, ""), " ").Trim();
            // Only a real change reopens the caption for narration, so setting the same text again
            // is not spoken twice.
            if (caption.Text != clean) caption.Spoken = null;
            caption.Text = clean;
        }

        internal static void Tick()
        {
            if (!_discovered)
            {
                _discovered = true;
                _menu = Object.FindObjectOfType<UIMainMenuComponent>();
                // FindObjectsOfTypeAll also returns inactive objects, so captions that are hidden
                // at load are still tracked; the scene check drops assets.
                foreach (SubtitleUpdate script in Resources.FindObjectsOfTypeAll<SubtitleUpdate>())
                    if (script.gameObject.scene.IsValid())
                    {
                        Graphic graphic = script.GetComponent<Graphic>();
                        if (graphic != null && !_captions.ContainsKey(graphic.GetInstanceID()))
                            Observe(graphic, ReflectionHelper.GetMemberValue(graphic, "text") as string);
                    }
            }

            UIRoot root = UIRoot.GetInstance;
            if (root != null && root.SubtitleText != null)
                Observe(root.SubtitleText, root.SubtitleText.text);
            // Captions above are observed even while narration is off or blocked, so their text
            // stays current for when it resumes.
            if (!_enabled || StartupTransitionGuard.IsBlocking || Initiate.IsFading || MenuOpen()) return;
            DlcMovieSubtitleHandler.Tick();

            foreach (Caption caption in _captions.Values)
            {
                if (caption.Target == null || string.IsNullOrEmpty(caption.Text)) continue;
                // Resetting Spoken on hide means the same line is read again when it reappears.
                if (!Visible(caption.Target)) { caption.Spoken = null; continue; }
                // Chapter titles are skipped here and left to their own handler.
                if (ChapterTitleHandler.IsTitleText(caption.Target, caption.Text)) continue;
                if (caption.Spoken == caption.Text) continue;
                caption.Spoken = caption.Text;
                ScreenReader.Queue(Loc.Get("native_subtitle", caption.Text));
            }
        }

        internal static bool Visible(Graphic graphic)
        {
            if (!graphic.isActiveAndEnabled || graphic.color.a <= 0f ||
                graphic.canvasRenderer.GetAlpha() <= 0f || graphic.canvas == null ||
                !graphic.canvas.isActiveAndEnabled)
                return false;
            // Walks the CanvasGroups from the graphic outward: a zero alpha on any of them hides
            // it, and a group that ignores parent groups ends the walk because its ancestors no
            // longer affect it.
            foreach (CanvasGroup group in graphic.GetComponentsInParent<CanvasGroup>(true))
            {
                if (group.alpha <= 0f) return false;
                if (group.ignoreParentGroups) break;
            }
            return true;
        }

        /// <summary>
        /// Narration is suppressed while the main menu background, the options screen or the
        /// confirmation dialog is active.
        /// </summary>
        private static bool MenuOpen()
        {
            return _menu != null &&
                   ((_menu.Background != null && _menu.Background.activeInHierarchy) ||
                    (_menu.OptionBackground != null && _menu.OptionBackground.activeInHierarchy) ||
                    (_menu.DoubleCheckCom != null && _menu.DoubleCheckCom.gameObject.activeInHierarchy));
        }

        internal static void ResetScene()
        {
            _captions.Clear();
            _discovered = false;
            _menu = null;
            DlcMovieSubtitleHandler.ResetScene();
        }
    }

    [HarmonyLib.HarmonyPatch]
    internal static class NativeSubtitleTextPatch
    {
        /// <summary>
        /// Resolves TMP_Text by name and patches both SetText(string) and the text property setter,
        /// so either way of assigning text is seen.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
        {
            System.Type type = HarmonyLib.AccessTools.TypeByName("TMPro.TMP_Text");
            yield return HarmonyLib.AccessTools.Method(type, "SetText", new[] { typeof(string) });
            yield return HarmonyLib.AccessTools.PropertySetter(type, "text");
        }

        /// <summary>
        /// __0 is the first argument, which is the string passed to SetText or the value assigned
        /// to text.
        /// </summary>
        private static void Postfix(Component __instance, string __0)
        {
            SubtitleNarrationHandler.ObserveText(__instance, __0);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(UIRoot), "SetSubtitle")]
    internal static class NativeTimelineSubtitlePatch
    {
        private static void Postfix(UIRoot __instance)
        {
            if (__instance.SubtitleText != null)
                SubtitleNarrationHandler.Observe(__instance.SubtitleText, __instance.SubtitleText.text);
        }
    }
}
