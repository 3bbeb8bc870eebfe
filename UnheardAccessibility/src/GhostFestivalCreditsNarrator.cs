using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    /// <summary>
    /// Reads the lines the rolling DLC credits view shows. Each credit element is one line; a line
    /// is pending, until it is announced or dropped, once its text is new and the same as in the
    /// frame before, so a line the game types out is read whole.
    /// </summary>
    internal sealed class GhostFestivalCreditsNarrator
    {
        private readonly HashSet<string> _seen = new HashSet<string>();
        private readonly List<string> _pending = new List<string>();
        private List<string> _lines = new List<string>();
        private Dictionary<int, string> _lastFrame = new Dictionary<int, string>(), _thisFrame = new Dictionary<int, string>();
        private int _frame = -1;
        private UICreditViewComponent _view;
        private bool _ended;

        internal void Refresh(UICreditViewComponent view)
        {
            if (view == null) return;
            // A new view is a new roll, so nothing of the last one counts as seen.
            if (view != _view)
            {
                _view = view;
                _ended = false;
                _seen.Clear();
                _pending.Clear();
            }
            if (_frame != Time.frameCount)
            {
                _frame = Time.frameCount;
                _lastFrame = _thisFrame;
                _thisFrame = new Dictionary<int, string>();
            }
            _lines = new List<string>();
            foreach (UICreditElementComponent element in view.GetComponentsInChildren<UICreditElementComponent>())
            {
                string line = string.Join("。", element.GetComponentsInChildren<Text>()
                    .Where(text => !string.IsNullOrWhiteSpace(text.text))
                    .Select(text => text.text.Trim()).ToArray());
                if (line.Length == 0) continue;
                _lines.Add(line);
                int id = element.GetInstanceID();
                _thisFrame[id] = line;
                string last;
                // The element's id keeps a repeated name on another line from counting as seen.
                if (_lastFrame.TryGetValue(id, out last) && last == line && _seen.Add(id + ":" + line) && !_ended) _pending.Add(line);
            }
        }

        /// <summary>
        /// All lines on screen, or with pendingOnly the lines not yet announced. Empty when there
        /// is nothing to say.
        /// </summary>
        internal string GetCurrentSpeech(bool pendingOnly)
        {
            List<string> lines = pendingOnly ? _pending : _lines;
            return lines.Count == 0 ? pendingOnly ? string.Empty : Loc.Get("ghost_credit_empty")
                : Loc.Get("ghost_credit_text", string.Join("。", lines.ToArray()));
        }

        internal void AnnouncePendingLines()
        {
            ScreenReader.Queue(GetCurrentSpeech(true));
            _pending.Clear();
        }

        internal void ClearPendingSpeech()
        {
            _pending.Clear();
        }

        /// <summary>
        /// Once the native roll stops playing or its view is gone, lines still pending are dropped
        /// and no more are announced for that view.
        /// </summary>
        internal void ObserveNativeEnd()
        {
            if (_ended || ReferenceEquals(_view, null)) return;
            if (_view != null && ReflectionHelper.GetBool(_view, "m_bPlaying")) return;
            _ended = true;
            _pending.Clear();
        }
    }
}
