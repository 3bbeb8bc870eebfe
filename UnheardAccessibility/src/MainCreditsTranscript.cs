using System.Collections.Generic;
using UnityEngine.Video;

namespace UnheardAccessibility
{
    /// <summary>
    /// Captions for the main credits video, which ships without text of its own: the mod's own
    /// offline cues on the video's clock, as DlcMovieSubtitleData is for the DLC movies. Each cue's
    /// text is a Loc key that names what the video shows.
    /// </summary>
    internal sealed class MainCreditsTranscript
    {
        private static readonly DlcMovieSubtitleData.Cue[] Cues =
        {
            new DlcMovieSubtitleData.Cue(0.0, 8.0, "main_credits_opening"),
            new DlcMovieSubtitleData.Cue(8.0, double.MaxValue, "main_credits_rolling"),
        };

        private readonly DlcMovieSubtitleCursor _cursor = new DlcMovieSubtitleCursor();
        private readonly List<string> _pending = new List<string>();
        private VideoPlayer _video;

        internal void Refresh(VideoPlayer video)
        {
            if (video != _video)
            {
                Reset();
                _video = video;
            }
            if (_video == null || !_video.isPrepared) return;
            _cursor.ReadAt(Cues, _video.time, key => _pending.Add(Loc.Get(key)));
        }

        internal string GetCurrentSpeech()
        {
            if (_video != null && _video.isPrepared)
            {
                // The latest cue that has started and not yet ended is the current caption.
                for (int i = Cues.Length - 1; i >= 0; i--)
                    if (Cues[i].Start <= _video.time && _video.time < Cues[i].End) return Loc.Get(Cues[i].Text);
            }
            return Loc.Get("main_credits_waiting");
        }

        internal void AnnouncePending()
        {
            foreach (string caption in _pending) ScreenReader.Queue(caption);
            _pending.Clear();
        }

        internal void ClearPending()
        {
            _pending.Clear();
        }

        internal void Reset()
        {
            _video = null;
            _cursor.Reset();
            _pending.Clear();
        }
    }
}
