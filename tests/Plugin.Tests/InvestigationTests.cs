using UnityEngine;
using Xunit;

namespace UnheardAccessibility.Tests
{
    public class InvestigationTests
    {
        /// <summary>
        /// Returns the game undisposed, so each test owns it in its using block. People 0 and 1
        /// stand in rooms 0 and 1, so each room reads as holding one person.
        /// </summary>
        private static (Game, MapScene) Map()
        {
            MapScene map = null;
            var game = new Game("Level1", () =>
            {
                map = MapScene.Build("客厅", "书房");
                map.Person(0);
                map.Person(1);
            });
            return (game, map);
        }

        [Fact]
        public void TheListsMoveThePlayerAndQuickNavigationPicksAPersonByNumber()
        {
            var (game, map) = Map();
            using (game)
            {
                // The first frame reads the player's room, with 当前位置 marking where the player
                // stands.
                Assert.Equal(new[] { "客厅，1人，当前位置" }, game.Press());
                Assert.Equal(new[] { "房间列表。客厅，1人，当前位置" }, game.Press(KeyCode.Alpha1));
                Assert.Equal(new[] { "书房，1人" }, game.Press(KeyCode.DownArrow));
                // Enter on a room moves the player, which the player's CurrentRoomIndex then shows
                // as 1.
                Assert.Equal(new[] { "已前往书房" }, game.Press(KeyCode.Return));
                Assert.Equal(1, map.Player.CurrentRoomIndex);
                Assert.Equal(new[] { "人物列表。人物1，在客厅" }, game.Press(KeyCode.Alpha2));
                Assert.Equal(new[] { "人物2，在书房" }, game.Press(KeyCode.DownArrow));
                // End jumps past the people to the list's own 返回 entry.
                Assert.Equal(new[] { "返回" }, game.Press(KeyCode.End));
                // Focus stays on the list's own 返回, which goes back to the rooms list.
                Assert.Equal(new[] { "返回" }, game.Press(KeyCode.F2));
                Assert.Equal(new[] { "房间列表。书房，1人，当前位置" }, game.Press(KeyCode.Return));
                Assert.Equal(new[] { "问题列表。问题：凶手是谁" }, game.Press(KeyCode.Alpha3));
                Assert.StartsWith("快速选择人物。", game.Press(KeyCode.H)[0]);
                // After H, a keypad digit picks a person by number: 2 picks 人物2. The next digit,
                // 9, makes the number 29, and no person has that number.
                Assert.Equal(new[] { "人物2，在书房" }, game.Press(KeyCode.Keypad2));
                Assert.Equal(new[] { "没有编号29" }, game.Press(KeyCode.Keypad9));
            }
        }

        [Fact]
        public void AnAnswerSlotTakesAPickedNameThatDeleteClearsAndBackspaceClosesThePanel()
        {
            var (game, map) = Map();
            using (game)
            {
                game.Press();
                game.Press(KeyCode.Alpha3);
                // Enter on the question opens the answer panel on its first slot, still empty.
                Assert.Equal(new[] { "第1个答案：未选择" }, game.Press(KeyCode.Return));
                Assert.Equal(new[] { "1号，张三" }, game.Press(KeyCode.Return));
                game.Press(KeyCode.DownArrow);
                Assert.Equal(new[] { "已选择李四" }, game.Press(KeyCode.Return));
                Assert.Equal(new[] { "第1个答案：已选择：李四" }, game.Press(KeyCode.F2));
                // Delete clears the slot that F2 has just shown holding 李四.
                Assert.Equal(new[] { "已清除第1个答案的选择" }, game.Press(KeyCode.Delete));
                game.Press(KeyCode.Backspace);
                Assert.False(map.Root.AnswerPanel.activeSelf);
            }
        }

        [Fact]
        public void EnterFollowsAPersonAndEnterAgainStopsFollowing()
        {
            var (game, map) = Map();
            using (game)
            {
                game.Press();
                game.Press(KeyCode.Alpha2);
                game.Press(KeyCode.DownArrow);
                // Enter on a person starts following and also moves the player to that person's
                // room, room 1.
                Assert.Equal(new[] { "开始跟随人物2" }, game.Press(KeyCode.Return));
                Assert.Equal(1, map.Player.CurrentRoomIndex);
                Assert.Equal(new[] { "人物2，在书房，正在跟随" }, game.Press(KeyCode.F2));
                Assert.Equal(new[] { "停止跟随人物2" }, game.Press(KeyCode.Return));
                Assert.Null(map.Player.FollowedActor);
            }
        }
    }
}
