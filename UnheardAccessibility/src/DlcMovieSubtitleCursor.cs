/*
 * Speaks subtitle cues as a movie plays and keeps a per-cue flag so that each cue is spoken once.
 * ReadAt stops scanning at the first cue that starts after the current time, so the track's array
 * order decides which cues are reached.
 */
using System;

namespace UnheardAccessibility
{
    /// <summary>Speaks each subtitle cue once while the playback time lies inside it.</summary>
    internal sealed class DlcMovieSubtitleCursor
    {
        DlcMovieSubtitleData.Cue[] _track;
        bool[] _spoken;
        double _lastTime = -1d;

        internal void Reset()
        {
            _track = null;
            _spoken = null;
            _lastTime = -1d;
        }

        internal void ReadAt(DlcMovieSubtitleData.Cue[] track, double seconds, Action<string> emit)
        {
            if (track == null || seconds < 0d || double.IsNaN(seconds) || double.IsInfinity(seconds)) return;
            if (_track != track)
            {
                _track = track;
                _spoken = new bool[track.Length];
                _lastTime = -1d;
            }
            // A backward seek re-arms every cue that ends after the new time, so rewinding into a
            // cue speaks it again.
            if (seconds < _lastTime)
                for (int i = 0; i < track.Length; i++) if (track[i].End > seconds) _spoken[i] = false;
            _lastTime = seconds;
            for (int i = 0; i < track.Length && track[i].Start <= seconds; i++)
                if (!_spoken[i] && seconds < track[i].End)
                {
                    _spoken[i] = true;
                    emit(track[i].Text);
                }
        }
    }
}
