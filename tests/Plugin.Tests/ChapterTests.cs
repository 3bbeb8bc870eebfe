/*
 * Chapter tests. The trial room's title, shown through a subtitle text, is announced once as a
 * chapter title and not read as a subtitle. Shift+Space reloads a level, and after the scene is
 * rebuilt in the Prologue state, one press moves the game to Play.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    public class ChapterTests
    {
        [Fact]
        public void TheTrialRoomTitleIsAnnouncedOnceAndNotReadAsASubtitle()
        {
            TMP_Text title = null;
            using (var game = new Game("TrialRoom", () =>
            {
                Add<GameSaveManager>("GameSaveManager");
                Add<LocalizationManager>("LocalizationManager").Texts["TransitionTitle1"] = "第一章";
                title = SubtitleTests.Subtitle(Canvas());
            }))
            {
                SubtitleTests.Narration(game, true);
                title.SetText("第一章");
                Assert.Equal(new[] { "章节标题：双胞胎" }, game.Press());
                // Setting the same text a second time gives nothing, so the title is never
                // announced twice.
                title.SetText("第一章");
                Assert.Empty(game.Press());
                SubtitleTests.Narration(game, false);
            }
        }

        [Fact]
        public void ShiftSpaceReloadsTheChapterAndPlaysItOnceTheSceneIsReady()
        {
            MapScene map = null;
            using (var game = new Game("Level1", () => map = MapScene.Build("客厅")))
            {
                MapScene before = map;
                game.Press(KeyCode.LeftShift, KeyCode.Space);
                // After the reload keys the old scene's GameMgr is gone, which shows the chapter
                // was unloaded.
                Assert.True(before.Game == null);
                map = MapScene.Build("客厅");
                map.Game.CurrentGameState = GameMgr.GameState.Prologue;
                // The rebuilt scene starts in Prologue; this press must move it on to Play.
                game.Press();
                Assert.Equal(GameMgr.GameState.Play, map.Game.CurrentGameState);
            }
        }
    }
}
