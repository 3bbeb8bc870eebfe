/*
 * Checks the opening movie with a save that is not marked as a DLC game. Its status is read as
 * playing, the skip entry appears once m_bShowSkip is set, and Enter on it sets m_bIsOvered. The
 * next frame then reads the movie as switching.
 */
using UnityEngine;
using UnityEngine.Video;
using Xunit;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    public class OpeningTests
    {
        [Fact]
        public void TheOpeningMovieReadsItsStatusAndEnterOnSkipEndsIt()
        {
            MovieEstimationCanvas canvas = null;
            using (var game = new Game("MovieEstimationScene", () =>
            {
                Add<GameSaveManager>("GameSaveManager");
                Add<GameVideoManager>("GameVideoManager").gameObject.AddComponent<VideoPlayer>().Play();
                canvas = Add<MovieEstimationCanvas>("MovieEstimationCanvas");
            }))
            {
                Assert.Equal(new[] { "开场影片：播放中" }, game.Press());
                // Setting m_bShowSkip is what makes 跳过影片 reachable with Down.
                canvas.m_bShowSkip = true;
                Assert.Equal(new[] { "跳过影片" }, game.Press(KeyCode.DownArrow));
                game.Press(KeyCode.Return);
                Assert.True(canvas.m_bIsOvered);
                Assert.Equal(new[] { "开场影片：正在切换" }, game.Press());
            }
        }
    }
}
