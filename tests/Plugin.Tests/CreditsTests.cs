/*
 * Credits tests. In the rolling credits scene, each new line is spoken once with its texts joined
 * by a full stop. A name typed out letter by letter is spoken whole once it stops changing. The
 * skip prompt is reached with DownArrow and runs the game's own press-any-key action on Return. In
 * the main credits movie, the start, the rolling state and the return to the start menu are each
 * announced once. Save and Line build the shared pieces.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    public class CreditsTests
    {
        /// <summary>
        /// A DLC game is marked only for a nonzero id, so 0 gives the main game; a GlobalManager is
        /// added either way.
        /// </summary>
        private static GameSaveManager Save(uint dlc)
        {
            GameSaveManager save = Add<GameSaveManager>("GameSaveManager");
            save.DlcGame = dlc != 0;
            save.CurrentDlcID = dlc;
            Add<GlobalManager>("GlobalManager");
            return save;
        }

        /// <summary>A credit line of the given texts; returns its last text.</summary>
        private static Text Line(UICreditViewComponent view, params string[] texts)
        {
            UICreditElementComponent element = Add<UICreditElementComponent>("Line", view);
            return texts.Select(text => Text(text, element)).ToArray().Last();
        }

        [Fact]
        public void RollingCreditsSpeakNewLinesOnceAndSkipNatively()
        {
            UICreditViewComponent view = null;
            bool skipped = false;
            using (var game = new Game("CreditScene", () =>
            {
                Canvas canvas = Canvas();
                Save(1065280u);
                view = Add<UICreditViewComponent>("CreditView", canvas);
                // The action only sets skipped, so the test can tell when the game's own skip has
                // run.
                view.gameObject.AddComponent<UIPressAnyKeyComponent>().m_ac = () => skipped = true;
                view.CreditSkip = Text("按任意键跳过", view).gameObject;
                view.CreditSkip.SetActive(false);
                Line(view, "策划", "甲");
            }))
            {
                // The first press is not checked; the first line, 策划。甲, is expected on the second.
                game.Press();
                Assert.Equal(new[] { "策划。甲" }, game.Press());
                // A name the game types out letter by letter is read once, whole.
                Text name = Line(view, "灯光", "王");
                // A press right after each change gives nothing. Set 王, then 王小, then 王小明: all
                // three presses are empty, and only the next press with no change reads the whole
                // name.
                Assert.Empty(game.Press());
                name.text = "王小";
                Assert.Empty(game.Press());
                name.text = "王小明";
                Assert.Empty(game.Press());
                Assert.Equal(new[] { "灯光。王小明" }, game.Press());
                // The line was already spoken, so it is not repeated.
                Assert.Empty(game.Press());
                view.CreditSkip.SetActive(true);
                // Once the prompt is shown, DownArrow reaches it; reaching it must not skip yet,
                // only Return does.
                Assert.Equal(new[] { "跳过制作人员名单" }, game.Press(KeyCode.DownArrow));
                Assert.False(skipped);
                game.Press(KeyCode.Return);
                Assert.True(skipped);
            }
        }

        [Fact]
        public void MainCreditsCaptionsAreSpokenOnceAndTheStartMenuArrivalAfterThem()
        {
            VideoPlayer video = null;
            using (var game = new Game("MovieEstimationScene", () =>
            {
                Canvas canvas = Canvas();
                Save(0);
                GameVideoManager videos = Add<GameVideoManager>("GameVideoManager");
                videos.m_bCreditVideo = true;
                // The player sits under an UnheardVideoPlay of a manager whose m_bCreditVideo is
                // set, and it is 120 seconds long and playing.
                video = Add<UnheardVideoPlay>("Credits", videos).gameObject.AddComponent<VideoPlayer>();
                video.length = 120;
                video.Play();
                Add<MovieEstimationCanvas>("MovieCanvas", canvas);
            }))
            {
                Assert.Equal(new[] { "片尾开始" }, game.Press());
                video.time = 10;
                // At 10 seconds the rolling state is spoken once; the next press at the same time
                // gives nothing.
                Assert.Equal(new[] { "制作人员名单滚动中" }, game.Press());
                Assert.Empty(game.Press());
                // Putting the time at the full length marks the movie as finished before the
                // StartMenu scene loads.
                video.time = 120;
                game.Load("StartMenu", () =>
                {
                    StartMenuSettingComponent owner = Add<StartMenuSettingComponent>("StartMenu", Canvas());
                    owner.StartMainMenu = Panel("MainMenu", owner);
                    UIMainMenuComponent menu = Add<UIMainMenuComponent>("Menu", owner.StartMainMenu.transform);
                    menu.IsStartMenu = true;
                    menu.ButtonLstObject = Panel("Buttons", menu);
                    UIMainMenuButton entry = Button("新游戏", menu.ButtonLstObject.transform).gameObject.AddComponent<UIMainMenuButton>();
                    // The entry's text is the child Text that Button created under it.
                    entry.TxtButton = entry.GetComponentInChildren<UnityEngine.UI.Text>();
                    entry.OnButtonClickAction = () => { };
                });
                // One press gives both the focused menu entry and the arrival notice, with the
                // entry first; the next press repeats neither.
                Assert.Equal(new[] { "开始菜单。新游戏", "已回到开始菜单" }, game.Press());
                Assert.Empty(game.Press());
            }
        }
    }
}
