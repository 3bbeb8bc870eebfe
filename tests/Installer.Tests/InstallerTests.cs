using Xunit;

namespace Installer.Tests
{
    public sealed class InstallerTests
    {
        const string Plugin = "BepInEx/plugins/UnheardAccessibility/UnheardAccessibility.dll";

        [Fact]
        public void DiscoveryFindsTheGameInAnAdditionalSteamLibrary()
        {
            using (var steam = new SteamGame())
                Assert.Contains("当前游戏目录：" + steam.Game + "\n", steam.Run("4"));
        }

        [Fact]
        public void InstallWritesThePayloadAndTheManifest()
        {
            using (var steam = new SteamGame())
            {
                Assert.Contains("安装成功", steam.Run("1", "", "4"));
                string manifest = steam.Read(".UnheardAccessibilityInstaller/manifest.json");
                foreach (string file in new[] { Plugin, "BepInEx/core/0Harmony.dll", "BepInEx/core/BepInEx.dll", "Tolk.dll", "winhttp.dll" })
                {
                    Assert.True(steam.Exists(file), file);
                    Assert.Contains("\"Path\":\"" + file.Replace("/", "\\/") + "\"", manifest);
                }
            }
        }

        [Fact]
        public void UninstallLeavesTheGamesOwnFilesAsTheyWere()
        {
            using (var steam = new SteamGame())
            {
                var before = steam.Snapshot();
                Assert.Contains("卸载成功", steam.Run("1", "", "2", "", "4"));
                Assert.Equal(before, steam.Snapshot());
            }
        }

        [Fact]
        public void AWrongEntryIsRefusedAndFourExits()
        {
            using (var steam = new SteamGame())
                Assert.Contains("输入无效，请输入1、2、3或4。", steam.Run("9", "", "4"));
        }

        [Fact]
        public void ThePickerRefusesAnInvalidFolderWithItsReasonAndTakesAValidOne()
        {
            using (var steam = new SteamGame())
            using (var screen = new Screen())
            {
                // Mono's picker opens on Desktop with nothing selected (the discovered folder is not
                // shown): Up selects Desktop, Down its Personal (HOME, no game), Right opens it and
                // Down its folder Game; Return is OK.
                string chosen = SteamGame.MakeGame(System.IO.Path.Combine(steam.Home, "Game"));
                string output = steam.Run(screen, new[] { "3", "", "4" }, "Up Down Return", "Up Down Right Down Return");
                Assert.Contains("所选文件夹不是有效的游戏目录。请选择包含 Unheard.exe 和 Unheard_Data 文件夹的游戏根目录。\n按回车重新选择游戏文件夹，输入4返回菜单。\n", output);
                Assert.Contains("当前游戏目录：" + chosen + "\n", output);
            }
        }

        [Fact]
        public void SharedFilesAreRestoredOrKeptForOtherMods()
        {
            using (var steam = new SteamGame())
            {
                // A replaced shared file is backed up and restored on uninstall.
                steam.Put("Tolk.dll", "the game's own Tolk");
                var original = steam.Snapshot();
                steam.Run("1", "", "4");
                Assert.NotEqual("the game's own Tolk", steam.Read("Tolk.dll"));
                steam.Run("2", "", "4");
                Assert.Equal(original, steam.Snapshot());
                // Kept for another mod, the replaced file keeps its backup, so a later uninstall restores it.
                steam.Run("1", "", "4");
                steam.Put("BepInEx/plugins/Other/Other.dll", "another mod");
                steam.Run("2", "", "4");
                steam.Delete("BepInEx/plugins/Other/Other.dll");
                steam.Run("2", "", "4");
                Assert.Equal(original, steam.Snapshot());
                // With another mod present, a shared file of another version blocks the install.
                steam.Put("BepInEx/plugins/Other/Other.dll", "another mod");
                var blocked = steam.Snapshot();
                Assert.Contains("检测到其他模组使用的不同版本共享组件：Tolk.dll", steam.Run("1", "", "4"));
                Assert.Equal(blocked, steam.Snapshot());
                // Without it the install goes on, and uninstall keeps the loader the other mod needs.
                steam.Delete("Tolk.dll");
                steam.Run("1", "", "2", "", "4");
                Assert.False(steam.Exists(Plugin));
                Assert.True(steam.Exists("winhttp.dll") && steam.Exists("BepInEx/core/BepInEx.dll") && steam.Exists("BepInEx/plugins/Other/Other.dll"));
            }
        }

        [Fact]
        public void AFailedWriteOrAManifestNamingAPathOutsideChangesNothing()
        {
            using (var steam = new SteamGame())
            {
                // A file stands where the manifest's folder goes: the payload is written, the
                // manifest fails, and every write is rolled back.
                steam.Put(".UnheardAccessibilityInstaller", "in the way");
                var before = steam.Snapshot();
                Assert.Contains("操作失败，已恢复操作前的文件。", steam.Run("1", "", "4"));
                Assert.Equal(before, steam.Snapshot());
                steam.Delete(".UnheardAccessibilityInstaller");
                steam.Run("1", "", "4");
                steam.Put(".UnheardAccessibilityInstaller/manifest.json", "{\"Format\":1,\"Files\":[{\"Path\":\"../outside\"}]}");
                before = steam.Snapshot();
                Assert.Contains("安装记录包含未知文件", steam.Run("2", "", "4"));
                Assert.Equal(before, steam.Snapshot());
            }
        }
    }
}
