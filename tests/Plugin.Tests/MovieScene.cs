// Test helper: a DLC movie scene, with the save of that DLC, the video manager's player on the
// given video, and the movie canvas.
using UnityEngine;
using UnityEngine.Video;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    internal static class MovieScene
    {
        internal static MovieEstimationCanvas Build(uint dlc, string url, out VideoPlayer video)
        {
            Canvas canvas = Canvas();
            GameSaveManager save = Add<GameSaveManager>("GameSaveManager");
            save.DlcGame = true;
            save.CurrentDlcID = dlc;
            Add<GlobalManager>("GlobalManager");
            GameVideoManager videos = Add<GameVideoManager>("GameVideoManager");
            video = videos.gameObject.AddComponent<VideoPlayer>();
            video.url = url;
            video.Play();
            return Add<MovieEstimationCanvas>("MovieCanvas", canvas);
        }
    }
}
