using UnityEngine;
using Xunit;

namespace UnheardAccessibility.Tests
{
    public class InvestigationTests
    {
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
                Assert.Equal(new[] { "客厅，1人，当前位置" }, game.Press());
                Assert.Equal(new[] { "房间列表。客厅，1人，当前位置" }, game.Press(KeyCode.Alpha1));
                Assert.Equal(new[] { "书房，1人" }, game.Press(KeyCode.DownArrow));
                Assert.Equal(new[] { "已前往书房" }, game.Press(KeyCode.Return));
                Assert.Equal(1, map.Player.CurrentRoomIndex);
                Assert.Equal(new[] { "人物列表。人物1，在客厅" }, game.Press(KeyCode.Alpha2));
                Assert.Equal(new[] { "问题列表。问题：凶手是谁" }, game.Press(KeyCode.Alpha3));
                Assert.StartsWith("快速选择人物。", game.Press(KeyCode.H)[0]);
                Assert.Equal(new[] { "人物2，在书房" }, game.Press(KeyCode.Keypad2));
                Assert.Equal(new[] { "没有编号29" }, game.Press(KeyCode.Keypad9));
            }
        }
    }
}
