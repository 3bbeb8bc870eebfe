/*
 * Drives the pause menu and a DLC menu with the keys. BuildPauseMenu lays a closed pause menu with
 * display options over a one-room map. BuildDlcMenu builds a DLC menu, with its credits and
 * confirmation box hidden, over a save marked as that DLC's game. The tests cover reading a title
 * with its first entry, opening options with Enter and toggling a check with Right. They also
 * cover reading credits line by line, confirming a DLC new game into its first level, and opening
 * an install page for an unowned DLC.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    public class MenuTests
    {
        /// <summary>The pause menu, closed, over an investigation map; its options hold the display settings.</summary>
        private static UIMainMenuOption BuildPauseMenu()
        {
            // The map underneath is what the pause test reads again once the menu closes.
            MapScene.Build("客厅");
            UIMainMenuComponent menu = Add<UIMainMenuComponent>("MainMenu");
            // Background and the options start inactive; among the buttons built here, only 设置
            // shows the options.
            menu.Background = Panel("Background", menu, false);
            // The title and the first button are labelled by TextMeshPro.
            Add<TextMeshProUGUI>("Title", menu.Background.transform).text = "暂停";
            Button resume = Add<Button>("BtnResume", menu.Background.transform);
            Add<TextMeshProUGUI>("Label", resume).text = "继续游戏";
            resume.onClick.AddPersistentListener(menu.OnClickReturnToGame);
            menu.OptionBackground = Panel("Options", menu, false);
            Button("设置", menu.Background.transform, () => menu.OptionBackground.SetActive(true));
            Text("设置", menu.OptionBackground.transform);
            UIMainMenuOption option = Add<UIMainMenuOption>("Option", menu.OptionBackground.transform);
            option.BtnFullScreen = Add<UIMainMenuCheckButton>("FullScreen", option);
            Text("全屏", option.BtnFullScreen);
            option.DropDownCom = Add<UIMainMenuDropDown>("DisplayMode", option);
            option.DropDownCom.options.AddRange(new[] { new Dropdown.OptionData("全屏"), new Dropdown.OptionData("窗口") });
            Button("应用", option, option.ApplyModify);
            return option;
        }

        /// <summary>The Fatal Script DLC's menu over the start menu, with its credits closed.</summary>
        private static UIMainMenuDLCMenu BuildDlcMenu()
        {
            Canvas canvas = Canvas();
            GameSaveManager save = Add<GameSaveManager>("GameSaveManager");
            // The save is marked as a DLC game with the same id as the menu's DLC data, and the
            // new-game test's log line carries that id.
            save.DlcGame = true;
            save.CurrentDlcID = 1065280u;
            UIMainMenuDLCMenu menu = Add<UIMainMenuDLCMenu>("DLCMenu", canvas);
            menu.m_dlcData.DLCAppid = 1065280u;
            Text("致命DLC", menu);
            Button("新游戏", menu, menu.OnClickDLCNewGame);
            menu.CreditCom = Add<UICreditComponent>("Credits", menu);
            // The credits start hidden and 制作人员 shows them. Each credit line is an element whose
            // texts are read joined, as 策划。甲.
            menu.CreditCom.gameObject.SetActive(false);
            Button("制作人员", menu, () => menu.CreditCom.gameObject.SetActive(true));
            Button("返回", menu, menu.OnClickBackToMenu);
            menu.CreditCom.CreditViewCom = Add<UICreditViewComponent>("View", menu.CreditCom);
            foreach (var line in new[] { new[] { "策划", "甲" }, new[] { "程序", "乙" } })
            {
                UICreditElementComponent element = Add<UICreditElementComponent>("Line", menu.CreditCom.CreditViewCom);
                foreach (string text in line) Text(text, element);
            }
            menu.CreditCom.ObjCloseButton = Button("关闭", menu.CreditCom).gameObject;
            menu.DoubleCheckCom = Add<UIMainMenuDoubleCheck>("DoubleCheck", menu);
            menu.DoubleCheckCom.m_txtDesc = Text(string.Empty, menu.DoubleCheckCom);
            menu.DoubleCheckCom.BtnConfirm = Button("确定", menu.DoubleCheckCom);
            menu.DoubleCheckCom.BtnCancel = Button("取消", menu.DoubleCheckCom);
            // The confirmation box starts hidden with an empty description. The new-game test
            // expects a warning there, ending with the focused 确定.
            menu.DoubleCheckCom.gameObject.SetActive(false);
            return menu;
        }

        [Fact]
        public void ThePauseMenuOpensTheOptionsWhoseCheckChangesWithRightAndBackspaceCloses()
        {
            UIMainMenuOption option = null;
            using (var game = new Game("Level1", () => option = BuildPauseMenu()))
            {
                Assert.Equal(new[] { "客厅，0人，当前位置" }, game.Press());
                game.Press(KeyCode.Escape);
                // The menu is read one frame after the Escape that opened it, as its title and
                // then the focused button.
                Assert.Equal(new[] { "暂停。继续游戏" }, game.Press());
                Assert.Equal(new[] { "设置" }, game.Press(KeyCode.DownArrow));
                game.Press(KeyCode.Return);
                // Enter still held acts on nothing in the options it opened.
                Assert.Empty(game.Press(KeyCode.Return));
                // Once Enter is released, the options are read as their title and then the first
                // control, the full-screen check, which is off.
                Assert.Equal(new[] { "设置。全屏：关" }, game.Press());
                Assert.Equal(new[] { "全屏：开" }, game.Press(KeyCode.RightArrow));
                // Right toggles the check itself, not just the speech.
                Assert.True(option.BtnFullScreen.IsCheck());
                game.Press(KeyCode.Backspace);
                // Backspace closes the options, and the pause menu is read again.
                Assert.Equal(new[] { "暂停。继续游戏" }, game.Press());
                // The map coming back after the menu closes is read once.
                game.Press(KeyCode.Backspace);
                Assert.Equal(new[] { "客厅，0人，当前位置" }, game.Press());
                Assert.Empty(game.Press());
            }
        }

        [Fact]
        public void TheDlcMenuCreditsAreReadLineByLine()
        {
            using (var game = new Game("StartMenu", () => BuildDlcMenu()))
            {
                Assert.Equal(new[] { "致命DLC。新游戏" }, game.Press());
                game.Press(KeyCode.DownArrow);
                game.Press(KeyCode.Return);
                // Down and Enter on 制作人员 open the credits, and the next frame reads their first
                // line.
                Assert.Equal(new[] { "策划。甲" }, game.Press());
                Assert.Equal(new[] { "程序。乙" }, game.Press(KeyCode.DownArrow));
                Assert.Equal(new[] { "返回" }, game.Press(KeyCode.DownArrow));
            }
        }

        [Fact]
        public void TheDlcNewGameIsConfirmedWithTheModsWarningThenStarts()
        {
            using (var game = new Game("StartMenu", () => BuildDlcMenu()))
            {
                game.Press();
                // Enter on 新游戏 opens the confirmation, whose text is read a frame later.
                game.Press(KeyCode.Return);
                string confirmation = game.Press().Single();
                Assert.StartsWith("开始新游戏会从头开始这个DLC", confirmation);
                Assert.EndsWith("。确定", confirmation);
                // The DLC id is logged when the confirmation opens.
                Assert.Contains("DLC new game confirmation opened: 1065280", game.Log);
                game.Press(KeyCode.Return);
                // Confirming loads the DLC's first level scene.
                Assert.Equal("FreeDLCLevel1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
                // The new scene's map is built here and tagged with the DLC's id, as the loaded
                // level's objects would be.
                MapScene.Build("客厅").Game.DlcVersionTag = 1065280u;
                // The load swallows input until the Enter that caused it is released.
                game.Press();
                game.Press();
                // The start is announced once, on the third frame after the load, and is not
                // repeated.
                Assert.Equal(new[] { "DLC新游戏已开始" }, game.Press());
                Assert.DoesNotContain("DLC新游戏已开始", game.Press());
            }
        }

        [Fact]
        public void DownloadingTheUnownedFreeDlcOpensItsInstallPage()
        {
            using (var game = new Game("StartMenu", () => BuildDlcMenu()))
            {
                game.Press();
                // End reaches 下载或购买DLC, an entry that is not among the buttons this menu builds.
                Assert.Equal(new[] { "下载或购买DLC" }, game.Press(KeyCode.End));
                Assert.Equal(new[] { "已打开DLC的安装页面" }, game.Press(KeyCode.Return));
                // The install URL is checked through the last entry of
                // DlcOwnershipService.OpenedUrls, which ends in the DLC id.
                Assert.Equal("steam://install/1065280", DlcOwnershipService.OpenedUrls.Last());
                Assert.Contains("DLC 1065280 download request: dlc_store_opened", game.Log);
            }
        }
    }
}
