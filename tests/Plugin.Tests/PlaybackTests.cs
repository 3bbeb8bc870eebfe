/*
 * Checks the playback keys on a two-room map with a 600-second timeline. Space toggles GameMgr
 * between Play and Pause, P speaks the position, and the arrows seek. Opening the answer panel
 * pauses a playing story, and closing it resumes only one that was playing. The last test checks
 * that a key with no text comes back as itself.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace UnheardAccessibility.Tests
{
    public class PlaybackTests
    {
        private static (Game, MapScene) Map()
        {
            MapScene map = null;
            var game = new Game("Level1", () => map = MapScene.Build("客厅", "书房"));
            return (game, map);
        }

        [Fact]
        public void SpaceStartsAndPausesTheStoryAndPSpeaksThePosition()
        {
            var (game, map) = Map();
            using (game)
            {
                game.Press(KeyCode.Space);
                Assert.Equal(GameMgr.GameState.Play, map.Game.CurrentGameState);
                map.Timeline.CurrentTime = 65.5;
                // 65.5 seconds is spoken as 1分5秒, with the half second dropped, and the total of
                // 600 seconds as 10分0秒.
                Assert.Equal(new[] { "当前1分5秒，总长10分0秒" }, game.Press(KeyCode.P));
                game.Press(KeyCode.Space);
                Assert.Equal(GameMgr.GameState.Pause, map.Game.CurrentGameState);
            }
        }

        [Fact]
        public void ArrowsSeekFiveSecondsOrTenWithControlAndStopAtBothEnds()
        {
            var (game, map) = Map();
            using (game)
            {
                map.Timeline.CurrentTime = 100;
                // From 100, Right adds 5 to reach 105, spoken 1分45秒; Control with Left then takes
                // 10 to reach 95, spoken 1分35秒.
                Assert.Equal(new[] { "1分45秒" }, game.Press(KeyCode.RightArrow));
                Assert.Equal(new[] { "1分35秒" }, game.Press(KeyCode.LeftControl, KeyCode.LeftArrow));
                map.Timeline.CurrentTime = 3;
                // 3 minus 5 would go below zero, so the seek stops at 0; likewise 598 plus 5 stops
                // at the total of 600.
                Assert.Equal(new[] { "0分0秒" }, game.Press(KeyCode.LeftArrow));
                map.Timeline.CurrentTime = 598;
                Assert.Equal(new[] { "10分0秒" }, game.Press(KeyCode.RightArrow));
            }
        }

        [Fact]
        public void ClosingTheAnswerPanelResumesOnlyAStoryThatWasPlaying()
        {
            var (game, map) = Map();
            using (game)
            {
                game.Press(KeyCode.Space);
                map.Root.AnswerPanel.SetActive(true);
                // No frame runs between opening the panel and this check, so the pause comes from
                // the panel's activation itself.
                Assert.Equal(GameMgr.GameState.Pause, map.Game.CurrentGameState);
                map.Root.AnswerPanel.SetActive(false);
                Assert.Equal(GameMgr.GameState.Play, map.Game.CurrentGameState);

                // Space pauses first here, so the panel opens on a paused story, and closing it
                // leaves the story paused.
                game.Press(KeyCode.Space);
                map.Root.AnswerPanel.SetActive(true);
                map.Root.AnswerPanel.SetActive(false);
                Assert.Equal(GameMgr.GameState.Pause, map.Game.CurrentGameState);
            }
        }

        [Fact]
        public void AKeyWithoutTextIsSpokenAsItself()
        {
            Assert.Equal("no_such_key", Loc.Get("no_such_key"));
        }
    }
}
