/*
 * Tests the time jump. Ctrl+P reports that its window cannot open when none exists,
 * TrySeekAbsolute moves a map scene's timeline to a typed value and speaks the new time, and
 * TimeJumpValue.TryParse decides which typed values count.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace UnheardAccessibility.Tests
{
    public class TimeJumpTests
    {
        [Fact]
        public void CtrlPSaysTheEditorCannotOpenWithoutWindows()
        {
            using (var game = new Game("Level1", () => MapScene.Build("客厅")))
                Assert.Equal(new[] { "无法打开时间跳转窗口" }, game.Press(KeyCode.LeftControl, KeyCode.P));
        }

        [Fact]
        public void ATypedValueSeeksAndSpeaksTheTimeWithinTheStory()
        {
            MapScene map = null;
            using (var game = new Game("Level1", () => map = MapScene.Build("客厅")))
            {
                // 1.15 means 1 minute 15 seconds, so the timeline lands at 75 seconds and the time
                // is spoken in minutes and seconds.
                Assert.True(PlaybackKeyboardHandler.TrySeekAbsolute(map.Timeline, "1.15", out string error));
                Assert.Equal(75, map.Timeline.CurrentTime, 6);
                Assert.Equal(new[] { "1分15秒" }, game.Speech());
                // 10.01 is 601 seconds. The seek fails with the range error key, and the time
                // stays at 75.
                Assert.False(PlaybackKeyboardHandler.TrySeekAbsolute(map.Timeline, "10.01", out error));
                Assert.Equal("time_jump_range", error);
                Assert.Equal(75, map.Timeline.CurrentTime, 6);
            }
        }

        [Fact]
        public void TheValueIsSecondsOrMinutesDotSecondsAndNothingElse()
        {
            var accepted = new Dictionary<string, int>
            {
                ["75"] = 75, ["0"] = 0, ["1.15"] = 75, ["1.5"] = 65, ["007.09"] = 429, ["35791394.07"] = int.MaxValue,
            };
            foreach (var pair in accepted)
            {
                Assert.True(TimeJumpValue.TryParse(pair.Key, out int seconds), pair.Key);
                Assert.Equal(pair.Value, seconds);
            }
            // These are rejected: missing parts, several dots, seconds of 60 or more or of three
            // digits, signs, spaces, other separators, and one second past int.MaxValue.
            foreach (string value in new[] { null, "", "1.", ".5", "1.2.3", "1.60", "1.005", "-1", "+1", " 5", "5 ", "1,5", "1:15", "35791394.08" })
                Assert.False(TimeJumpValue.TryParse(value, out _), value);
        }
    }
}
