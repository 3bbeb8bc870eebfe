/*
 * Tests for the DLC with id 1205600: an archive movie whose title cards are read at their playback
 * times, a chapter map that reads rooms by the map's own names, an answer on a chapter map cleared
 * with Delete, and the ending quiz answered with a picked name. Each test hands Game a scene name
 * and a builder. It then presses keys and compares the lines each Press returns, and sometimes
 * checks the built objects' state afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    public class BlackGuanyinTests
    {
        [Fact]
        public void TheArchiveMovieReadsItsCardsAtTheirTimes()
        {
            // Filled in by the builder when the scene is built, so the test can move the playback
            // time afterwards.
            VideoPlayer video = null;
            using (var game = new Game("MovieEstimationScene", () =>
                MovieScene.Build(1205600u, "C:/Game/StreamingAssets_3RD_DLC/video/001_CN.webm", out video)))
            {
                // At time 0 the first Press reports the movie as playing; moving video.time to 0.1
                // and then to 70 seconds makes each later Press read the card for that time.
                Assert.Equal(new[] { "影片：播放中" }, game.Press());
                video.time = 0.1;
                Assert.Equal(new[] { "字卡：最新档案" }, game.Press());
                video.time = 70;
                Assert.Equal(new[] { "字卡：档案002" }, game.Press());
            }
        }

        [Fact]
        public void AChapterMapNamesItsRoomsByTheMapsOwnNames()
        {
            // The room is built as 客厅, yet the expected line gives map 2 and room 1, because the
            // scene is ThirdDLCLevel2 under the DLC tag.
            using (var game = new Game("ThirdDLCLevel2", () => MapScene.Build("客厅").Game.DlcVersionTag = 1205600u))
                Assert.Equal(new[] { "地图2，房间1，0人，当前位置" }, game.Press());
        }

        [Fact]
        public void AnAnswerPickedOnAChapterMapIsClearedWithDelete()
        {
            MapScene map = null;
            // Builds one name frame on a SpAnswerPanelDLC7 and keeps the map so the frame's flag
            // can be checked after Delete.
            using (var game = new Game("ThirdDLCLevel1", () => map = DlcScene.Build<SpAnswerPanelDLC7>(1205600u, 1)))
            {
                // Replies to these presses are not checked; the test only needs the first frame to
                // be read as unselected afterwards.
                game.Press();
                game.Press(KeyCode.Alpha3);
                game.Press(KeyCode.Return);
                Assert.Equal(new[] { "第1个人物，未选择" }, game.Press());
                // As in the ending test, one Return enters the name list and the next one picks
                // its only name, 张三.
                game.Press(KeyCode.Return);
                Assert.Equal(new[] { "已选择张三" }, game.Press(KeyCode.Return));
                Assert.Equal(new[] { "已清除第1个人物的选择" }, game.Press(KeyCode.Delete));
                // Delete must clear the frame's flag as well as giving the spoken confirmation.
                Assert.False(map.Frames[0].Flagged);
            }
        }

        /// <summary>
        /// Builds the ending scene for DLC 1205600. It has two room and actor roots, which make the
        /// two questions, a time label, and an ask button wired to OnClickAnswerBtn. It also has an
        /// inactive answer panel with cancel, submit (wired to GotoNextStatus), a headline and one
        /// lock frame, an inactive wrong-answer panel, and an inactive name picker with one name.
        /// </summary>
        private static ThirdDLCEndingLogic BuildEnding()
        {
            Canvas canvas = Canvas();
            GameSaveManager save = Add<GameSaveManager>("GameSaveManager");
            save.DlcGame = true;
            save.CurrentDlcID = 1205600u;
            LocalizationManager localization = Add<LocalizationManager>("LocalizationManager");
            ThirdDLCEndingLogic logic = Add<ThirdDLCEndingLogic>("EndingLogic", canvas);
            for (int i = 0; i < 2; i++)
            {
                logic.LevelRoomsRootList.Add(Panel("Room" + i, logic));
                logic.LevelActorsRootList.Add(Panel("Actors" + i, logic));
            }
            logic.LevelTime = Text("晚上8点", logic);
            Button("提问", logic, logic.OnClickAnswerBtn);
            logic.AnswerPanel = Add<ThirdDLCEndingAnswerPanel>("AnswerPanel", logic);
            Button("CancelBtn", logic.AnswerPanel);
            // The object is named SubmitBtn while its label stays 提交, which is the string
            // DownArrow later reads.
            Button("提交", logic.AnswerPanel, logic.GotoNextStatus).name = "SubmitBtn";
            Text("谁在这里？", Panel("Headline", logic.AnswerPanel).transform);
            ThirdDLCEndingFrameNameUI frame = Add<ThirdDLCEndingFrameNameUI>("LockFrame", logic.AnswerPanel);
            frame.NameText = Text(string.Empty, frame);
            logic.AnswerPanel.CurrentLockFrame = frame;
            logic.AnswerPanel.gameObject.SetActive(false);
            logic.WrongAnswerPanelGo = Panel("WrongAnswer", logic, false);
            Button("Cancel", logic.WrongAnswerPanelGo.transform);
            logic.ChooseNamePanel = Add<ThirdDLCEndingChooseNamePanel>("ChooseName", logic);
            AnswerNameUI name = Add<AnswerNameUI>("Name", logic.ChooseNamePanel);
            // The label holds only the key Name0; the name 张三 comes from the localization entry
            // added next.
            Add<LocalizationUIText>("Label", name).key = "Name0";
            localization.Texts["Name0"] = "张三";
            logic.ChooseNamePanel.AnswerNameList.Add(name);
            logic.ChooseNamePanel.gameObject.SetActive(false);
            return logic;
        }

        [Fact]
        public void TheEndingQuestionIsAnsweredWithAPickedNameThenTheNextOneIsRead()
        {
            ThirdDLCEndingLogic logic = null;
            using (var game = new Game("ThirdDLCEnding", () => logic = BuildEnding()))
            {
                // The line joins question 1 of 2, the first place, the time text, the headline and
                // the empty frame's state.
                Assert.Equal(new[] { "第1题，共2题。第1处地点，晚上8点。谁在这里？。未选择" }, game.Press());
                Assert.Equal(new[] { "人物：张三" }, game.Press(KeyCode.Return));
                Assert.Equal(new[] { "已选择张三" }, game.Press(KeyCode.Return));
                Assert.True(logic.AnswerPanel.CurrentLockFrame.Flagged);
                Assert.Equal(new[] { "提交" }, game.Press(KeyCode.DownArrow));
                // Return on submit runs GotoNextStatus, so CurrentIndex becomes 1 and the second
                // place is read with its frame empty again.
                Assert.Equal(new[] { "第2题，共2题。第2处地点，晚上8点。谁在这里？。未选择" }, game.Press(KeyCode.Return));
                Assert.Equal(1, logic.CurrentIndex);
            }
        }
    }
}
