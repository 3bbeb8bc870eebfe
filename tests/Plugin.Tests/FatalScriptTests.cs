/*
 * Checks a DLC investigation's question flow from the keys: the map opens on its room and the
 * start of the second investigation, 3 opens the question list and Enter opens its answer panel. A
 * name is then picked into the first frame, and Backspace returns focus to the question.
 */
using UnityEngine;
using Xunit;

namespace UnheardAccessibility.Tests
{
    public class FatalScriptTests
    {
        [Fact]
        public void AQuestionIsAnsweredByPickingANameAndBackspaceReturnsToIt()
        {
            MapScene map = null;
            using (var game = new Game("FreeDLCLevel2", () => map = DlcScene.Build<SpAnswerPanelDLC2>(1065280u, 2)))
            {
                Assert.Equal(new[] { "客厅，0人，当前位置", "第二次调查开始：1个房间，0个人物" }, game.Press());
                Assert.Equal(new[] { "问题列表。问题：凶手是谁" }, game.Press(KeyCode.Alpha3));
                game.Press(KeyCode.Return);
                Assert.Equal(new[] { "第1个人物，未选择" }, game.Press());
                Assert.Equal(new[] { "张三. 未选中" }, game.Press(KeyCode.Return));
                Assert.Equal(new[] { "已选择张三" }, game.Press(KeyCode.Return));
                // The pick reaches the game's own frame, not just the speech: the first frame's
                // NameText now holds 张三.
                Assert.Equal("张三", map.Frames[0].NameText.text);
                game.Press(KeyCode.Backspace);
                Assert.Equal(new[] { "问题：凶手是谁" }, game.Press());
            }
        }
    }
}
