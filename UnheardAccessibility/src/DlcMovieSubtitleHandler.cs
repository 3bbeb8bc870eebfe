/*
 * Each frame it checks whether a DLC movie is playing on a visible RawImage that shows this
 * player's target texture, and if so turns the video frame into seconds and passes that time and
 * the cue track to a shared cursor, which calls Emit to queue subtitle speech. The scene's movie
 * component is searched for once, and the video player is looked up lazily once playback starts.
 * The track is loaded again, and the cursor reset, whenever the video URL or DLC id changes.
 * ResetScene must run on scene entry so that cached components and the track are dropped.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UnheardAccessibility
{
    // Reads DLC movie subtitles at the playing movie's current frame.
    internal static class DlcMovieSubtitleHandler
    {
        /// <summary>
        /// One cursor serves every movie; it is reset when the track changes, on narration reset
        /// and on scene reset.
        /// </summary>
        private static readonly DlcMovieSubtitleCursor _cursor =
            new DlcMovieSubtitleCursor();
        /// <summary>
        /// Makes the FindObjectOfType search run once per scene even when it finds nothing; only
        /// ResetScene clears it.
        /// </summary>
        private static bool _discovered;
        private static MovieEstimationComponent _movie;
        private static VideoPlayer _video;
        /// <summary>
        /// _url and _app identify the movie that the cached _track belongs to.
        /// </summary>
        private static string _url;
        private static int _app;
        private static DlcMovieSubtitleData.Cue[] _track;

        internal static void ResetScene()
        {
            _discovered = false;
            _movie = null;
            _video = null;
            _url = null;
            _app = 0;
            _track = null;
            _cursor.Reset();
        }

        internal static void ResetNarration()
        {
            // Keeps the cached movie, player and track, and resets only the cursor.
            _cursor.Reset();
        }

        internal static void Tick()
        {
            if (!_discovered)
            {
                _discovered = true;
                _movie = Object.FindObjectOfType<MovieEstimationComponent>();
            }

            if (_movie == null || !_movie.IsBeginPlay ||
                !_movie.isActiveAndEnabled)
            {
                return;
            }

            GameSaveManager save = GameSaveManager.GetInstance;
            if (save == null || !save.IsDlcGame())
            {
                return;
            }

            // The video manager may not exist yet when this component is
            // found, so resolve it lazily once playback is about to start.
            if (_video == null)
            {
                GameVideoManager manager = GameVideoManager.GetInstance;
                if (manager != null)
                {
                    _video = manager.GetComponent<VideoPlayer>();
                }
            }

            if (_video == null || !_video.isActiveAndEnabled ||
                !_video.isPrepared)
            {
                return;
            }

            RawImage image = _movie.ImgForVideo;
            // Reads only while the image shows this player's output, so a prepared but hidden
            // video stays silent.
            if (image == null || image.texture == null ||
                image.texture != _video.targetTexture ||
                !SubtitleNarrationHandler.Visible(image))
            {
                return;
            }

            int app = (int)save.GetCurrentDlcID();
            // A new clip URL, or the same URL under another DLC id, reloads the track; a null
            // result from ForMovie keeps Tick silent below until one of them changes.
            if (_url != _video.url || _app != app)
            {
                _url = _video.url;
                _app = app;
                _track = DlcMovieSubtitleData.ForMovie(app, _url);
                _cursor.Reset();
            }

            // frame is negative before the player has a frame, and a zero rate would divide by
            // zero; for example, frame 120 at 30 fps reads cues at 4.0 seconds.
            if (_track == null || _video.frame < 0 || _video.frameRate <= 0)
            {
                return;
            }

            _cursor.ReadAt(_track, _video.frame / (double)_video.frameRate, Emit);
        }

        private static void Emit(string text)
        {
            ScreenReader.Queue(Loc.Get("native_subtitle", text));
        }
    }
}
