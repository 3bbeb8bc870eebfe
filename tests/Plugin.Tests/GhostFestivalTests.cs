/*
 * Checks that the DLC intro movie speaks its playing status first. Each title card is then read
 * once, when the video's time is moved past it; a second frame at the same time says nothing.
 */
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace UnheardAccessibility.Tests
{
    public class GhostFestivalTests
    {
        [Fact]
        public void TheIntroMovieReadsItsTitleCardsOnceAsTheVideoReachesThem()
        {
            VideoPlayer video = null;
            using (var game = new Game("MovieEstimationScene", () =>
                MovieScene.Build(1123960u, "C:/Game/StreamingAssets_2ND_DLC/video/SecondDLCTitle_CN.webm", out video)))
            {
                Assert.Equal(new[] { "影片：播放中" }, game.Press());
                video.time = 100;
                Assert.Equal(new[] { "片头字卡：标题 片头字卡：传说" }, game.Press());
                Assert.Empty(game.Press());
                video.time = 108.5;
                Assert.Equal(new[] { "片头字卡：诗" }, game.Press());
            }
        }
    }
}
