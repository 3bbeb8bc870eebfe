/*
 * Drives keyboard focus and speech for the investigation screens. Each frame, Tick checks that a
 * game is running outside menus, fades and quick-time events. Refresh then rebuilds a flat list of
 * FocusItem entries for whichever surface is showing and puts focus back on the item with the same
 * Id. Surfaces are tried in a fixed order: confirm or result panel, DLC question list, name picker
 * or answer slots, then the map. The chosen surface is kept in _surface so that a change of screen
 * can be spoken. On the map and name picker, list and number keys go first to
 * InvestigationListsHandler, which also reshapes the built lists and can ask for a fresh
 * announcement; ConfigureNavigation hands it the current-room and return-to-map callbacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    /// <summary>
    /// The investigation itself: the map's rooms, people and questions (lists 1, 2 and 3 through
    /// InvestigationListsHandler, with G, H and numbers through its quick navigation), the answer
    /// panel with its name picker, the DLC question list, and the confirm and result panels.
    /// </summary>
    internal sealed class GameInteractionHandler
    {
        /// <summary>
        /// Shared by every surface. It projects the built items, remembers focus per list and
        /// reports through RefreshRequested when a key has changed the lists so that Announce must
        /// run.
        /// </summary>
        private readonly InvestigationListsHandler _lists = new InvestigationListsHandler();
        private List<FocusItem> _items = new List<FocusItem>();
        /// <summary>
        /// Position in _items. Refresh keeps it in range whenever the list is non-empty, but it may
        /// point past the end while the list is empty, so readers check Count first.
        /// </summary>
        private int _index;
        /// <summary>
        /// One of "panel", "questions", "names", "answer" or "map", or empty when no surface is up.
        /// Tick compares it before and after Refresh to detect a change of screen.
        /// </summary>
        private string _surface = string.Empty;
        /// <summary>Set when focus came back to a DLC question row: whether that return is read.</summary>
        private bool? _returnAnnounce;

        /// <summary>
        /// Passed straight through from the lists handler, so other handlers can tell whether the
        /// map's lists are using the category arrow keys.
        /// </summary>
        internal bool OwnsCategoryArrows { get { return _lists.OwnsCategoryArrows; } }

        /// <summary>
        /// activeInHierarchy is false when the object or any of its parents is inactive, so a panel
        /// under a hidden parent counts as not shown.
        /// </summary>
        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        /// <summary>
        /// True while the main menu background, its options background or its double-check dialog
        /// is visible. A main menu component that exists but is hidden does not block gameplay.
        /// </summary>
        private static bool MenuOpen()
        {
            UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
            return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) ||
                menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject));
        }

        /// <summary>
        /// Reads the current flow status from the global manager. A missing manager or flow counts
        /// as not being in a quick-time event.
        /// </summary>
        private static bool InQte()
        {
            GlobalManager global = GlobalManager.GetInstance;
            FlowStatusLogic flow = global == null ? null : global.GetCurrentFlowStatusLogic();
            return flow != null && flow.StatusType == EFlowStatusType.QTE;
        }

        /// <summary>
        /// All of these must hold: a game manager, a UI root, no fade in progress, no open menu and
        /// no start menu setting component in the scene. Refresh relies on this check for a
        /// non-null UIRoot.
        /// </summary>
        private static bool InGame()
        {
            return GameMgr.GetInstance != null && UIRoot.GetInstance != null && !Initiate.IsFading && !MenuOpen() &&
                Object.FindObjectOfType<StartMenuSettingComponent>() == null;
        }

        /// <summary>
        /// Matches by GameObject name and returns null when the answer panel has no button named
        /// "CloseBtn". In that case ReturnToMap cannot close the panel.
        /// </summary>
        private static Button CloseButton(UIRoot root)
        {
            return root.AnswerPanel.GetComponentsInChildren<Button>().FirstOrDefault(button => button.name == "CloseBtn");
        }

        /// <summary>
        /// Hands the lists two callbacks: one reads the player's room, and the other closes the
        /// answer panel so the list keys can go back to the map.
        /// </summary>
        internal void ConfigureNavigation()
        {
            _lists.Configure(CurrentRoom, ReturnToMap);
        }

        /// <summary>
        /// Gives -1 when there is no game or player, so no room index matches.
        /// </summary>
        private static int CurrentRoom()
        {
            GameMgr game = GameMgr.GetInstance;
            return game == null || game.Player == null ? -1 : game.Player.CurrentRoomIndex;
        }

        /// <summary>Closes the name picker and the answer panel, so the map shows again.</summary>
        private static bool ReturnToMap()
        {
            UIRoot root = UIRoot.GetInstance;
            if (root == null) return false;
            // The picker is closed first because it sits over the answer panel. The close button
            // is only clicked afterwards.
            if (Shown(root.AnswerChooseNamePanel)) root.OnCloseAnswerChooseNamePanel();
            Button close = Shown(root.AnswerPanel) ? CloseButton(root) : null;
            if (close != null) ReflectionHelper.InvokePointerClick(close);
            // Success means the answer panel is hidden now, not that a click happened. If the
            // panel was already closed, the method still returns true.
            return !Shown(root.AnswerPanel);
        }

        /// <summary>
        /// On the Fatal Script maps Space and Enter start and pause the story here, so the play
        /// panel's own buttons must not take the same key.
        /// </summary>
        internal static bool ShouldSuppressFatalPlaybackSubmit(Button target)
        {
            // Because && binds tighter than ||, the key test returns false only when none of
            // Return, Space or KeypadEnter went down this frame.
            if (target == null || !FatalScriptAnswerHandler.IsMap() || !Input.GetKeyDown(KeyCode.Return) &&
                !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.KeypadEnter)) return false;
            PlayPanelController play = target.GetComponentInParent<PlayPanelController>();
            return play != null && (target.gameObject == play.PlayBtnGO || target.gameObject == play.PauseBtnGo ||
                target.gameObject == play.ResumeBtnGo);
        }

        /// <summary>
        /// The first scene of a Fatal Script new game confirmed from the DLC menu: the start is
        /// announced once, and nothing remembered from an earlier play of these maps is kept.
        /// </summary>
        internal bool TickStartScene()
        {
            // The new-game flag is only consulted after the game is up and a Fatal Script map is
            // loaded, so it is not used up while a fade or a menu is still showing.
            if (!InGame() || !FatalScriptAnswerHandler.IsMap() || !DlcNewGameContext.ConsumeFatalNewGameStart()) return false;
            _lists.ResetScene();
            ScreenReader.Say(Loc.Get("fatal_new_game_started"));
            return true;
        }

        internal void Reset()
        {
            _lists.Reset();
            _items = new List<FocusItem>();
            _index = 0;
            _surface = string.Empty;
        }

        internal void ResetNavigationScene()
        {
            _lists.ResetScene();
        }

        internal bool RepeatFocus()
        {
            // Returns true whenever a surface is up, even an empty one. Nothing is spoken then,
            // but the key is still taken.
            if (!InGame() || InQte() || Refresh() == null) return false;
            if (_items.Count > 0) Speak(null);
            return true;
        }

        /// <summary>1, 2, 3, G and H switch the map's lists before any other handler reads the keys.</summary>
        internal bool TrySwitchInvestigationList()
        {
            // The cheap key check runs first. Switching is only allowed on the map surface, and
            // Refresh before HandleKeys makes _items and _index current.
            if (!InvestigationListsHandler.HasSwitchKey || !InGame() || InQte() || Refresh() != "map") return false;
            if (!_lists.HandleKeys(_items, _index, Select)) return false;
            Announce();
            return true;
        }

        internal bool Tick()
        {
            if (!InGame() || InQte())
            {
                // During a quick-time event the game's own keys act; it is only tracked here.
                if (InGame()) AccessStateManager.Enter(AccessStateManager.State.Qte);
                else AccessStateManager.Exit(AccessStateManager.State.Qte);
                // The map coming back from a menu is a change of surface, so it is read again.
                if (MenuOpen()) _surface = string.Empty;
                AccessStateManager.Exit(AccessStateManager.State.Gameplay);
                return false;
            }
            // Saved before Refresh overwrites _surface, so the comparison near the end of Tick can
            // tell a new screen from the same one.
            string oldSurface = _surface;
            if (Refresh() == null)
            {
                AccessStateManager.Exit(AccessStateManager.State.Gameplay);
                return false;
            }
            AccessStateManager.SetContext(AccessStateManager.Context.Game);
            AccessStateManager.Enter(AccessStateManager.State.Gameplay);
            // Clearing Unity's selection leaves the EventSystem's move and submit events with no
            // target, so only this handler acts on the arrows and Enter.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            // A surface with no items still claims the frame, so other handlers do not act on it.
            if (_items.Count == 0) return true;

            // G, H, numbers and the quick people list's arrows belong to the lists.
            if ((_surface == "map" || _surface == "names") && _lists.HandleKeys(_items, _index, Select))
            {
                if (_lists.RefreshRequested) Announce();
                return true;
            }
            bool up = Input.GetKeyDown(KeyCode.UpArrow);
            if (up || Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Clamped, not wrapped. At index 0 Up gives Clamp(-1, 0, n-1) = 0, and Select
                // reads the first item again.
                Select(Mathf.Clamp(_index + (up ? -1 : 1), 0, _items.Count - 1));
            }
            else if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
            {
                Select(Input.GetKeyDown(KeyCode.Home) ? 0 : _items.Count - 1);
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // _index is valid here because the empty list returned earlier.
                Activate(_items[_index]);
            }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // The first item found among these Ids is activated; they come from the lists
                // handler, the name picker and the answer panel's close button. When none exists,
                // Backspace does nothing.
                FocusItem back = _items.FirstOrDefault(item => item.Id == "list:return-map" || item.Id == "quick:back" ||
                    item.Id == "answer-name-back" || item.Id == "answer-close");
                if (back != null) Activate(back);
            }
            else if (Input.GetKeyDown(KeyCode.Delete))
            {
                Clear(_items[_index]);
            }
            else if (_returnAnnounce ?? oldSurface != _surface)
            {
                // Runs only when no key acted. After a DLC return, its own flag decides whether to
                // speak; otherwise speech happens when Refresh moved to a different surface.
                Speak(null);
            }
            // Covers a list change that came from an activation, such as ReturnToMap. Activate
            // left that announcement to happen here.
            if (_lists.RefreshRequested) Announce();
            return true;
        }

        private void Select(int index)
        {
            _index = index;
            // The lists remember the chosen item, so that switching back to this list restores it
            // through TakeFocus.
            _lists.Remember(_items[_index]);
            Speak(null);
        }

        /// <summary>Rebuilds the lists after a switch and speaks the list's name with its focused item.</summary>
        private void Announce()
        {
            Refresh();
            string announcement = _lists.TakeAnnouncement();
            if (_items.Count > 0) Speak(announcement);
            else if (!string.IsNullOrEmpty(announcement)) ScreenReader.Say(announcement);
        }

        private void Speak(string announcement)
        {
            string speech = _items[_index].GetSpeechText();
            // Any trailing full stops on the announcement are replaced by exactly one. For
            // example, "List 2。" and "Room A" become "List 2。Room A".
            ScreenReader.Say(string.IsNullOrEmpty(announcement) ? speech : announcement.TrimEnd('。') + "。" + speech);
        }

        /// <summary>A held item (a person being followed) is released by Enter; any other is activated.</summary>
        private void Activate(FocusItem item)
        {
            // When the action reports false, the item's own failure text is spoken, or the generic
            // failure when that text is empty. No refresh follows.
            if (!(item.Hold ? item.ReleaseNow() : item.ActivateNow()))
            {
                string failure = item.GetFailureText();
                ScreenReader.Say(failure.Length > 0 ? failure : Loc.Get("game_action_failed"));
                return;
            }
            // Returns early when the lists want to re-announce, so Tick's final check speaks once,
            // or when the action left the game, for example by opening a menu.
            if (_lists.RefreshRequested || !InGame()) return;
            Refresh();
            // Refresh runs first, so an item that has a Success text reports the outcome and any
            // other item rereads whatever now has focus.
            if (item.Success != null) ScreenReader.Say(item.GetActivationSpeechText());
            else if (_items.Count > 0) Speak(null);
        }

        private void Clear(FocusItem item)
        {
            UIRoot root = UIRoot.GetInstance;
            // Given to the delete helpers so that they can rebuild the items once the slot is
            // cleared.
            System.Action refresh = () => Refresh();
            QuestionUI question = item.Target == null ? null : item.Target.GetComponent<QuestionUI>();
            // The Ghost Festival helper tries first. When it reports false, the question is passed
            // on to the Black Guanyin helper.
            if (question != null && item.Id.StartsWith("question:", System.StringComparison.Ordinal))
            {
                if (!GhostFestivalHandler.ClearQuestionAnswer(root, question, refresh))
                    BlackGuanyinAnswerHandler.ClearQuestionAnswer(root, question, refresh);
                return;
            }
            NameFrameUI frame = DlcAnswerDeleteHandler.FocusedFrame(item, "answer");
            // The slot name is one-based, so frame Index 0 is read as slot 1. Any other item is
            // left alone.
            if (frame != null) DlcAnswerDeleteHandler.Clear(frame, Loc.Get("answer_slot_name", frame.Index + 1), refresh);
        }

        /// <summary>Builds the items of the current surface, or returns null when none is up.</summary>
        private string Refresh()
        {
            // The Id focused before the rebuild, or null when the list was empty.
            string previous = _index < _items.Count ? _items[_index].Id : null;
            string oldSurface = _surface;
            int oldIndex = _index;
            UIRoot root = UIRoot.GetInstance;
            var source = new List<FocusItem>();
            _lists.BeginScan();
            AnswerPanelController answer = root.AnswerPanel == null ? null : root.AnswerPanel.GetComponent<AnswerPanelController>();
            // The checks run in priority order. A confirm or result panel hides everything else,
            // and the map counts only when the answer panel is closed and the play panel is
            // showing.
            if (Shown(root.ConfirmPanel) || Shown(root.ResultPanel))
            {
                _surface = "panel";
                AddPanel(source, Shown(root.ConfirmPanel) ? root.ConfirmPanel : root.ResultPanel);
            }
            else if (Shown(root.AnswerPanel) && DlcQuestionListHandler.IsList(root))
            {
                _surface = "questions";
                DlcQuestionListHandler.AddQuestionItems(source, root);
                // The lists reshape these rows, as they do for the names and the map items.
                source = _lists.ProjectQuestions(source);
            }
            else if (Shown(root.AnswerPanel) && answer != null)
            {
                _surface = Shown(root.AnswerChooseNamePanel) ? "names" : "answer";
                // The name picker takes precedence over the answer slots while it is showing.
                if (Shown(root.AnswerChooseNamePanel)) source = _lists.ProjectNames(Names(root));
                else AddAnswer(source, root);
            }
            else if (!Shown(root.AnswerPanel) && Shown(root.PlayPanel))
            {
                _surface = "map";
                AddMap(source, root);
                // Project narrows the full map list to the list currently chosen with the number
                // and G and H keys.
                source = _lists.Project(source);
            }
            else
            {
                _surface = string.Empty;
                _items = new List<FocusItem>();
                return null;
            }
            _items = source;
            // On the map and the DLC question list, the lists can name a remembered item to focus.
            // Other surfaces keep the previous Id.
            string wanted = _surface == "map" || _surface == "questions" ? _lists.TakeFocus(previous) : previous;
            string returned;
            bool announce;
            // Back from a DLC question, its row takes focus; it is read only when the return asks so.
            _returnAnnounce = null;
            if (DlcQuestionListHandler.TakeReturnFocus(root, out returned, out announce))
            {
                wanted = returned;
                _returnAnnounce = announce;
            }
            // FindIndex gives -1 when no item has the wanted Id, including a null Id.
            _index = _items.FindIndex(item => item.Id == wanted);
            // A vanished item leaves focus at the same position on the same surface; a list that
            // remembers nothing starts at its first item.
            if (_index < 0) _index = oldSurface == _surface && wanted == previous ? Mathf.Clamp(oldIndex, 0, Mathf.Max(0, _items.Count - 1)) : 0;
            return _surface;
        }

        private static string RoomName(RoomController room)
        {
            // Black Guanyin maps take names from their own handler. Elsewhere, an empty room text
            // falls back to a one-based number.
            if (BlackGuanyinHandler.IsMap()) return BlackGuanyinHandler.GetRoomName(room.RoomIndex);
            string text = ReflectionHelper.GetText(room);
            return text.Length > 0 ? text : Loc.Get("room_number", room.RoomIndex + 1);
        }

        /// <summary>The name a frame or a person carries: its position in the picker's names.</summary>
        private static string NameAt(UIRoot root, int index)
        {
            ChooseAnswerPanelController picker = root.AnswerChooseNamePanel == null ? null
                : root.AnswerChooseNamePanel.GetComponent<ChooseAnswerPanelController>();
            // Gives an empty string when the picker panel or its controller is missing. Callers
            // then use a numbered fallback.
            return picker == null ? string.Empty
                : AnswerNameResolver.ResolveByAnswerIndex(picker.AnswerNameList, index, name => NameText((AnswerNameUI)name));
        }

        private static string NameText(AnswerNameUI name)
        {
            // The true argument also finds an inactive LocalizationUIText child.
            LocalizationUIText localized = name.GetComponentInChildren<LocalizationUIText>(true);
            return localized != null ? localized.GetText() : ReflectionHelper.GetText(name);
        }

        private void AddMap(List<FocusItem> items, UIRoot root)
        {
            GameMgr game = GameMgr.GetInstance;
            Player player = game.Player;
            // Rooms are sorted by RoomIndex so their order and numbers do not depend on scene
            // order. People can later find their room in this same array.
            RoomController[] rooms = Object.FindObjectsOfType<RoomController>().OrderBy(room => room.RoomIndex).ToArray();
            foreach (RoomController room in rooms)
            {
                int index = room.RoomIndex;
                string name = RoomName(room);
                // Activate and NavigateDirectly share one move, so Enter and a direct number jump
                // behave alike.
                System.Func<bool> move = () => player != null && player.MoveToRoom(index);
                items.Add(new FocusItem
                {
                    Id = "room:" + index,
                    Target = room.gameObject,
                    NavigationNumber = index + 1,
                    Describe = () => Loc.Get(player != null && player.CurrentRoomIndex == index ? "room_current" : "room_item",
                        name, game.ActorList.Count(actor => actor != null && actor.CurrentRoomIndex == index)),
                    DescribeDirectly = () => Loc.Get("room_numbered", index + 1, name),
                    Activate = move,
                    NavigateDirectly = move,
                    Success = () => Loc.Get("room_entered", name),
                    Failure = () => Loc.Get("room_move_failed", name)
                });
            }
            for (int i = 0; i < game.ActorList.Count; i++)
            {
                Actor actor = game.ActorList[i];
                if (actor == null || !actor.isActiveAndEnabled) continue;
                // Copied into a local so each closure keeps its own number. Numbers follow
                // ActorList positions, so a skipped actor leaves a gap: with the third actor
                // inactive, people read as 1, 2, 4.
                int number = i + 1;
                // Fixed while the item is built. After a follow or a release, Activate's Refresh
                // rebuilds the item with the new state.
                bool followed = player != null && player.FollowedActor == actor;
                // Uses the picker's name for the actor's KeyIndex when one resolves. Otherwise the
                // actor is read by its number.
                System.Func<string> label = () => actor.KeyIndex >= 0 && NameAt(root, actor.KeyIndex).Length > 0
                    ? NameAt(root, actor.KeyIndex) : Loc.Get("person_number", number);
                // The room is looked up when the item is built. An actor in no listed room is read
                // as being in an unknown room.
                RoomController place = rooms.FirstOrDefault(room => room.RoomIndex == actor.CurrentRoomIndex);
                items.Add(new FocusItem
                {
                    Id = "actor:" + actor.GetInstanceID(),
                    Target = actor.gameObject,
                    NavigationNumber = number,
                    Hold = followed,
                    Describe = () => Loc.Get(followed ? "person_followed" : "person_item", label(),
                        place == null ? Loc.Get("room_unknown") : RoomName(place)),
                    Activate = () => player != null && player.FollowActor(actor),
                    Release = () => player != null && player.StopFollowing(),
                    Success = () => Loc.Get(followed ? "follow_stopped" : "follow_started", label())
                });
            }
            // DLC maps replace the question panel with their own question rows.
            if (DlcQuestionListHandler.IsMap) DlcQuestionListHandler.AddQuestionItems(items, root);
            else if (Shown(root.QuestionPanel))
            {
                foreach (QuestionUI question in root.QuestionPanel.GetComponentsInChildren<QuestionUI>().OrderBy(q => q.QuestionIndex))
                {
                    QuestionUI target = question;
                    items.Add(new FocusItem
                    {
                        Id = "question:" + question.GetInstanceID(),
                        Target = question.gameObject,
                        Describe = () => Loc.Get("question", ReflectionHelper.GetText(target)),
                        Activate = () => ReflectionHelper.InvokePointerClick(target)
                    });
                }
            }
            // Added last on every map list. It has no action and reads the timeline position and
            // length, or zero when there is no timeline.
            items.Add(new FocusItem
            {
                Id = "playback:status",
                Describe = () => Loc.Get("playback_position", PlaybackKeyboardHandler.FormatTime(game.StoryTimeline == null ? 0 : game.StoryTimeline.GetCurrentTime()),
                    PlaybackKeyboardHandler.FormatTime(game.StoryTimeline == null ? 0 : game.StoryTimeline.GetTotalTime()))
            });
        }

        private void AddAnswer(List<FocusItem> items, UIRoot root)
        {
            // Slots are sorted by Index. A flagged slot reads the name chosen for its
            // CurrentKeyIndex.
            foreach (NameFrameUI frame in root.AnswerPanel.GetComponentsInChildren<NameFrameUI>().OrderBy(f => f.Index))
            {
                NameFrameUI target = frame;
                items.Add(new FocusItem
                {
                    Id = "answer-frame:" + frame.GetInstanceID(),
                    Target = frame.gameObject,
                    Describe = () => Loc.Get("answer_slot", Loc.Get("answer_slot_name", target.Index + 1), target.Flagged
                        ? Loc.Get("answer_selected_state", NameAt(root, target.CurrentKeyIndex))
                        : Loc.Get("answer_not_selected_state")),
                    Activate = () => ReflectionHelper.InvokePointerClick(target)
                });
            }
            // Buttons inside a name frame are skipped, since the frame item already clicks them.
            // The button named CloseBtn gets the fixed Id "answer-close", which Backspace looks
            // for.
            foreach (Button button in ReflectionHelper.GetButtons(root.AnswerPanel))
            {
                if (button.GetComponentInParent<NameFrameUI>() != null) continue;
                Button target = button;
                items.Add(new FocusItem
                {
                    Id = button.name == "CloseBtn" ? "answer-close" : "answer-button:" + button.GetInstanceID(),
                    Target = button.gameObject,
                    Label = button.name == "CloseBtn" ? Loc.Get("back") : ReflectionHelper.GetButtonLabel(button),
                    Activate = () => ReflectionHelper.InvokePointerClick(target)
                });
            }
        }

        private static List<FocusItem> Names(UIRoot root)
        {
            var items = new List<FocusItem>();
            List<AnswerNameUI> names = root.AnswerChooseNamePanel.GetComponent<ChooseAnswerPanelController>().AnswerNameList;
            for (int i = 0; i < names.Count; i++)
            {
                AnswerNameUI name = names[i];
                int number = i + 1;
                // Skipped names keep their list position as the number. That number is also the
                // one used for direct navigation, so the numbers can have gaps.
                if (name == null || !name.inited || !Shown(name.gameObject) || NameText(name).Length == 0) continue;
                items.Add(new FocusItem
                {
                    Id = "answer-name:" + name.GetInstanceID(),
                    Target = name.gameObject,
                    NavigationNumber = number,
                    Describe = () => Loc.Get("name_numbered", number, NameText(name)),
                    Activate = () => ReflectionHelper.InvokePointerClick(name),
                    Success = () => Loc.Get("selection_success", NameText(name))
                });
            }
            // Always added, even when no name qualifies. Its action closes the picker and reports
            // success.
            items.Add(new FocusItem
            {
                Id = "answer-name-back",
                Label = Loc.Get("back"),
                Activate = () => { root.OnCloseAnswerChooseNamePanel(); return true; }
            });
            return items;
        }

        /// <summary>A panel read through the engine's UI: its own text, when it has any, then its buttons.</summary>
        internal static void AddPanel(List<FocusItem> items, GameObject panel)
        {
            string text = ReflectionHelper.GetPanelText(panel);
            // The text item's action does nothing and reports success, so Enter on it never speaks
            // a failure.
            if (text.Length > 0) items.Add(new FocusItem { Id = "panel-text:" + panel.GetInstanceID(), Label = text, Activate = () => true });
            // Each button clicks through a simulated pointer click, in the order ReflectionHelper
            // returns them.
            foreach (Button button in ReflectionHelper.GetButtons(panel))
            {
                Button target = button;
                items.Add(new FocusItem
                {
                    Id = "panel-button:" + button.GetInstanceID(),
                    Target = button.gameObject,
                    Label = ReflectionHelper.GetButtonLabel(button),
                    Activate = () => ReflectionHelper.InvokePointerClick(target)
                });
            }
        }
    }
}
