using System.Linq;
using UnityEngine;
using Xunit;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    public class StartMenuTests
    {
        /// <summary>The start scene as it opens, on the language choice, with the licence behind it.</summary>
        private static void BuildStartScene()
        {
            Canvas canvas = Canvas();
            StartMenuSettingComponent owner = Add<StartMenuSettingComponent>("StartMenu", canvas);
            GameObject language = Panel("Language", owner);
            // Choosing the language hides its panel and calls the owner's _startFadeLanguage,
            // after which the licence is read.
            Button("简体中文", language.transform, () => { language.SetActive(false); owner._startFadeLanguage(); });
            owner.UserLicenseObject = Add<StartMenuUserLicense>("License", owner);
            StartMenuUserLicense license = owner.UserLicenseObject;
            license.StartMenuComponent = owner;
            Text("用户协议正文", license);
            // 同意 calls the owner's PlayerAgreeLicense and 不同意 calls the licence's own handler. The
            // notice below starts hidden, holding its 退出 button.
            license.BtnAgree = Button("同意", license, owner.PlayerAgreeLicense);
            Button("不同意", license, license.OnClickDisagree);
            license.NotifyObject = Panel("Notify", license, false);
            Text("必须同意协议才能开始游戏", license.NotifyObject.transform);
            Button("退出", license.NotifyObject.transform, license.OnClickCloseNotify);
            owner.TxtDisclaimerText = Text("免责声明正文", owner);
            owner.TxtDisclaimerText.gameObject.SetActive(false);
            owner.StartMainMenu = Panel("MainMenu", owner, false);
            UIMainMenuComponent menu = Add<UIMainMenuComponent>("Menu", owner.StartMainMenu.transform);
            menu.IsStartMenu = true;
            menu.ButtonLstObject = Panel("Buttons", menu);
            menu.OptionBackground = Panel("Options", menu, false);
            Text("设置", menu.OptionBackground.transform);
            Button("返回", menu.OptionBackground.transform, () => menu.OptionBackground.SetActive(false));
            // The licence is built active and then hidden, so the scene opens on the language
            // choice alone.
            license.gameObject.SetActive(false);
            foreach (string label in new[] { "新游戏", "游戏设置", "退出游戏" })
            {
                // Each main-menu entry is a Button with a UIMainMenuButton added to it, whose
                // TxtButton is the child label, found even when inactive. Only 游戏设置 does anything,
                // and it opens the options.
                UIMainMenuButton entry = Button(label, menu.ButtonLstObject.transform).gameObject.AddComponent<UIMainMenuButton>();
                entry.TxtButton = entry.GetComponentInChildren<UnityEngine.UI.Text>(true);
                entry.OnButtonClickAction = label == "游戏设置" ? () => menu.OptionBackground.SetActive(true) : (System.Action)(() => { });
            }
        }

        [Fact]
        public void TheLanguageLicenceDisclaimerAndMainMenuAreReadAndWorkedInTurn()
        {
            using (var game = new Game("StartMenu", BuildStartScene))
            {
                // The first frame reads the only visible choice, 简体中文.
                Assert.Equal(new[] { "简体中文" }, game.Press());
                game.Press(KeyCode.Return);
                Assert.Equal(new[] { "用户协议正文" }, game.Press());
                Assert.Equal(new[] { "同意" }, game.Press(KeyCode.DownArrow));
                game.Press(KeyCode.Return);
                // The disclaimer is read with a hint added to press Enter.
                Assert.Equal(new[] { "免责声明正文。按回车继续" }, game.Press());
                game.Press(KeyCode.Return);
                // The main menu is read as the title 开始菜单 followed by its first entry.
                Assert.Equal(new[] { "开始菜单。新游戏" }, game.Press());
                Assert.Equal(new[] { "游戏设置" }, game.Press(KeyCode.DownArrow));
                game.Press(KeyCode.End);
                // After End, Down still reads 退出游戏; Up then returns to 游戏设置 for the Enter below.
                Assert.Equal(new[] { "退出游戏" }, game.Press(KeyCode.DownArrow));
                game.Press(KeyCode.UpArrow);
                game.Press(KeyCode.Return);
                // Enter still held acts on nothing in the options it opened; they are read on release.
                Assert.Empty(game.Press(KeyCode.Return));
                Assert.Equal(new[] { "设置。返回" }, game.Press());
            }
        }

        [Fact]
        public void DisagreeingShowsTheNoticeOnceTheGuardLetsGo()
        {
            using (var game = new Game("StartMenu", BuildStartScene))
            {
                // Enter picks the language and an empty frame lets the licence appear. End then
                // reaches 不同意, and Enter on it brings up the notice.
                game.Press(KeyCode.Return);
                game.Press();
                game.Press(KeyCode.End);
                game.Press(KeyCode.Return);
                // The notice's text is read on the frame after Enter, followed by its 退出 button on
                // Down.
                Assert.Equal(new[] { "必须同意协议才能开始游戏" }, game.Press());
                Assert.Equal(new[] { "退出" }, game.Press(KeyCode.DownArrow));
            }
        }
    }
}
