// Stand-in for the engine's video and playables modules (UnityEngine.Video, UnityEngine.Playables)
// and for TMPro's text: a VideoPlayer whose clock, frame, url and preparation are plain state
// (setting its time past its length raises loopPointReached), a PlayableDirector's play state,
// and TMP_Text with SetText(string) and its text setter.
using System.Runtime.CompilerServices;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        private double _time;

        public event EventHandler loopPointReached;

        public string url { get; set; }
        public bool isPrepared { get; set; }
        public bool isPlaying { get; private set; }
        public float frameRate { get; set; } = 30f;
        public double length { get; set; }
        public RenderTexture targetTexture { get; set; }

        public double time
        {
            get { return _time; }
            set
            {
                _time = value;
                if (length > 0 && value >= length) loopPointReached?.Invoke(this);
            }
        }

        public long frame
        {
            get { return isPrepared && frameRate > 0 ? (long)(_time * frameRate) : -1; }
            set { time = value / (double)frameRate; }
        }

        public void Play() { isPrepared = true; isPlaying = true; }
        public void Pause() { isPlaying = false; }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing, Delayed }

    public sealed class PlayableDirector : Behaviour
    {
        public PlayState state { get; set; }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        private string _text = string.Empty;

        public virtual string text
        {
            get { return _text; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _text = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetText(string sourceText)
        {
            _text = sourceText;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
