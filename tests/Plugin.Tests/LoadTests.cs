/*
 * Checks how the plug-in starts and its global keys. Loading logs Tolk, the playback patch and
 * readiness, with no failed patch, and disposing the game takes every Harmony patch under the
 * plug-in's id out again. F1, F2 and F12 speak help, the lack of focus and the debug-log switch.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace UnheardAccessibility.Tests
{
    public class LoadTests
    {
        [Fact]
        public void AwakeLoadsTolkAndAppliesEveryPatchWhichDestroyTakesOut()
        {
            using (var game = new Game("StartMenu"))
            {
                Assert.Contains("Tolk initialized.", game.Log);
                Assert.Contains("Playback hotkey patch applied.", game.Log);
                Assert.Contains("Unheard Accessibility loaded; staged accessibility handlers are ready.", game.Log);
                Assert.DoesNotContain("patch failed", game.Log);
                Assert.True(HarmonyLib.Harmony.HasAnyPatches(Main.PluginGuid));
            }
            // Destroying the plugin takes its patches out again.
            Assert.False(HarmonyLib.Harmony.HasAnyPatches(Main.PluginGuid));
        }

        [Fact]
        public void GlobalKeysSpeakHelpEmptyFocusAndSwitchTheDebugLog()
        {
            using (var game = new Game("StartMenu"))
            {
                Assert.StartsWith("F1：帮助", game.Press(KeyCode.F1).Single());
                Assert.Equal(new[] { "当前没有焦点" }, game.Press(KeyCode.F2));
                Assert.Equal(new[] { "调试日志已开启" }, game.Press(KeyCode.F12));
                // With the debug log on, spoken text is also written to the log with a [speech]
                // prefix, which the captured console shows.
                Assert.Contains("[speech] 调试日志已开启", game.Log);
                Assert.Equal(new[] { "调试日志已关闭" }, game.Press(KeyCode.F12));
            }
        }
    }
}
