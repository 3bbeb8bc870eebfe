// Test helper: an investigation map built from the stand-in game classes, with its managers, rooms,
// people, play panel, question panel, answer panel and name picker.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    /// <summary>
    /// Holds the objects that tests need after the build, so assertions can read game state and
    /// Person can add actors later.
    /// </summary>
    internal sealed class MapScene
    {
        internal GameMgr Game;
        internal UIRoot Root;
        internal OneTimeline Timeline;
        internal Player Player;
        internal GameSaveManager Save;
        internal GlobalManager Global;
        internal LocalizationManager Localization;
        /// <summary>
        /// Person fills this list in call order, and its Count gives the next actor's name.
        /// </summary>
        internal readonly List<Actor> People = new List<Actor>();
        internal readonly List<NameFrameUI> Frames = new List<NameFrameUI>();

        /// <summary>Rooms are named by the given texts; people stand in rooms 0 and 1 in turn.</summary>
        internal static MapScene Build(params string[] rooms)
        {
            var map = new MapScene();
            // Canvas also adds the event system; every panel below hangs from this canvas.
            Canvas canvas = Canvas();
            map.Save = Add<GameSaveManager>("GameSaveManager");
            map.Global = Add<GlobalManager>("GlobalManager");
            map.Localization = Add<LocalizationManager>("LocalizationManager");
            map.Timeline = Add<OneTimeline>("StoryTimeline");
            // A total of 600 seconds is what the playback tests speak as 总长10分0秒, and it is the
            // end that forward seeks stop at.
            map.Timeline.TotalTime = 600;
            // The timeline manager and GameMgr point at the same timeline, so both see a time set
            // on Timeline.
            Add<TimelineManager>("TimelineManager").CurrentTimeline = map.Timeline;
            map.Game = Add<GameMgr>("GameMgr");
            map.Game.StoryTimeline = map.Timeline;
            // Maps start paused, and Space in the playback tests moves the state to Play.
            map.Game.CurrentGameState = GameMgr.GameState.Pause;
            map.Player = Add<Player>("Player");
            map.Game.Player = map.Player;
            for (int i = 0; i < rooms.Length; i++)
            {
                // Each room carries its index and a child Text with its name, which is the name
                // the room list speaks.
                RoomController room = Add<RoomController>("Room" + i);
                room.RoomIndex = i;
                Text(rooms[i], room);
            }

            map.Root = Add<UIRoot>("UIRoot", canvas);
            map.Root.PlayPanel = Panel("PlayPanel", canvas);
            PlayPanelController play = map.Root.PlayPanel.AddComponent<PlayPanelController>();
            play.PlayBtnGO = Button("播放", play).gameObject;
            play.PauseBtnGo = Button("暂停", play).gameObject;
            play.ResumeBtnGo = Button("继续", play).gameObject;
            map.Root.QuestionPanel = Panel("QuestionPanel", canvas);
            QuestionUI question = Add<QuestionUI>("Question", map.Root.QuestionPanel.transform);
            Text("凶手是谁", question);

            // The name picker and the answer panel start inactive, so the map opens on its rooms.
            map.Root.AnswerChooseNamePanel = Panel("AnswerChooseNamePanel", canvas, false);
            var picker = map.Root.AnswerChooseNamePanel.AddComponent<ChooseAnswerPanelController>();
            string[] names = { "张三", "李四" };
            for (int i = 0; i < names.Length; i++)
            {
                AnswerNameUI name = Add<AnswerNameUI>("Name" + i, picker);
                // Each name's CurrentKey is its index, and its label goes through the localization
                // table, so Name0 reads 张三 and Name1 reads 李四.
                name.CurrentKey = i;
                Add<LocalizationUIText>("Label", name).key = "Name" + i;
                map.Localization.Texts["Name" + i] = names[i];
                picker.AnswerNameList.Add(name);
            }

            map.Root.AnswerPanel = Panel("AnswerPanel", canvas, false);
            AnswerPanelController answer = map.Root.AnswerPanel.AddComponent<AnswerPanelController>();
            NameFrameUI frame = Add<NameFrameUI>("Frame", answer);
            // The frame's NameText starts empty until a name is picked into it.
            frame.NameText = Text(string.Empty, frame);
            // 清除 is wired to the frame's own clear handler, and CloseBtn to the answer panel's
            // close handler, both as persistent listeners.
            frame.ClearBtn = Button("清除", frame, frame.OnClickClearBtn);
            map.Frames.Add(frame);
            Button("CloseBtn", answer, answer.OnClickClose);
            return map;
        }

        /// <summary>A person in the room of that index.</summary>
        internal Actor Person(int room)
        {
            // The actor is named by the count before it is added, so names run Actor0, Actor1 in
            // call order. It joins both GameMgr's ActorList and People.
            Actor actor = Add<Actor>("Actor" + People.Count);
            actor.CurrentRoomIndex = room;
            Game.ActorList.Add(actor);
            People.Add(actor);
            return actor;
        }
    }
}
