/*
 * Gives keyboard and screen-reader access to one DLC's map answer panels, its movie scene and its
 * credits scene. Each frame Tick asks OwnSurface whether this handler should take input. If it
 * should, Refresh rebuilds a flat list of FocusItem entries through the builder for the current
 * scene and keeps the cursor on the same item id where it can. Keys then speak or activate the
 * item under the cursor. The single-person question passes a panel through static state:
 * RequestSingleChoices records it, and AdvanceSingleChoices clicks its answer frame on a later
 * frame. The Harmony prefixes hold back native submit and any-key handling while this handler owns
 * those keys.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    internal sealed class GhostFestivalHandler
    {
        /// <summary>
        /// Video times in seconds for the intro cards, paired by index with _cardKeys.
        /// AnnounceMovieText walks both with one counter and stops at the first time not yet
        /// reached, so both arrays must be the same length and the times must rise.
        /// </summary>
        private static readonly double[] _cardTimes = { 78.0, 98.0, 108.0 };
        private static readonly string[] _cardKeys = { "ghost_intro_title", "ghost_intro_legend", "ghost_intro_poem" };
        /// <summary>
        /// Times for the ending video, paired by index with _endingCardKeys under the same rules.
        /// </summary>
        private static readonly double[] _endingCardTimes = { 181.043, 183.643, 186.523, 189.243 };
        private static readonly string[] _endingCardKeys = { "ghost_ending_festival", "ghost_ending_pardon", "ghost_ending_reunion", "ghost_ending_family" };
        /// <summary>
        /// Cursor into _items. Refresh re-points it after each rebuild and falls back to 0.
        /// </summary>
        private int _index;
        /// <summary>
        /// Id of the answer frame last activated. When the screen changes away from "picker",
        /// Refresh puts the cursor back on this frame.
        /// </summary>
        private string _answerReturnId;
        /// <summary>
        /// One-shot focus id that Refresh prefers over every other choice and then clears.
        /// </summary>
        private string _pendingFocusId;
        /// <summary>
        /// The frame whose Hovered flag this handler turned on. Speak and Reset switch it off
        /// again, so at most one frame shows hover.
        /// </summary>
        private NameFrameUI _hoveredFrame;
        /// <summary>
        /// Static because the static RequestSingleChoices writes it. It is read together with
        /// _pendingChoiceFrame.
        /// </summary>
        private static SpecialAnswerPanelController _pendingChoicePanel;
        private static int _pendingChoiceFrame;
        /// <summary>
        /// Canvas that _announcedCards counts for. A different canvas restarts the count at 0.
        /// </summary>
        private MovieEstimationCanvas _narratedCanvas;
        private int _announcedCards;
        private readonly List<FocusItem> _items = new List<FocusItem>();
        /// <summary>
        /// Screen the items were built for: "movie", "credits", "story", "picker", or "answers:"
        /// followed by the panel's instance id. It is empty after Reset. Refresh compares the old
        /// and new value to detect a screen change.
        /// </summary>
        private string _surface = string.Empty;
        private readonly GhostFestivalCreditsNarrator _creditsNarrator = new GhostFestivalCreditsNarrator();

        /// <summary>
        /// True only in scene SecondDLCLevel1 while the game manager reports the tag compared here.
        /// IsMovie and IsCredits check the same id through the save manager instead.
        /// </summary>
        internal static bool IsMap() => SceneManager.GetActiveScene().name == "SecondDLCLevel1" && GameMgr.GetInstance != null && GameMgr.GetInstance.DlcVersionTag == 1123960u;
        internal static bool CanOpenQuestions(QuestionPanelController questions)
        {
            // The question list may open only on the map, outside forced story, with no menu up,
            // no fade running, and the question panel active with submit enabled and its text
            // present. The Button holding that text must also be active and interactable.
            if (!IsMap() || IsForcedStory() || MenuOpen() || Initiate.IsFading || questions == null || !questions.isActiveAndEnabled || !questions.IsSubmitBtnEnable() || questions.TxtSubmitBtn == null)
                return false;
            Button submit = questions.TxtSubmitBtn.GetComponentInParent<Button>();
            return submit != null && submit.IsActive() && submit.IsInteractable();
        }
        internal static bool IsMovie()
        {
            if (SceneManager.GetActiveScene().name != "MovieEstimationScene")
                return false;
            GameSaveManager save = GameSaveManager.GetInstance;
            return save != null && save.IsDlcGame() && save.GetCurrentDlcID() == 1123960u;
        }
        internal static bool IsCredits()
        {
            if (SceneManager.GetActiveScene().name != "CreditScene")
                return false;
            GameSaveManager save = GameSaveManager.GetInstance;
            return save != null && save.IsDlcGame() && save.GetCurrentDlcID() == 1123960u;
        }
        /// <summary>
        /// Forced story means the map is loaded and the current flow status is Story.
        /// </summary>
        private static bool IsForcedStory()
        {
            if (!IsMap())
                return false;
            FlowStatusLogic flow = GlobalManager.GetInstance.GetCurrentFlowStatusLogic();
            return flow != null && flow.StatusType == EFlowStatusType.Story;
        }
        /// <summary>
        /// Searches the loaded scenes for the first active component of type T on every call and
        /// returns null when there is none.
        /// </summary>
        private static T Active<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();
        private static bool Shown(GameObject target) => target != null && target.activeInHierarchy;
        /// <summary>
        /// The main menu counts as open when its background, its option background or its
        /// double-check dialog is visible.
        /// </summary>
        private static bool MenuOpen()
        {
            UIMainMenuComponent menu = Active<UIMainMenuComponent>();
            return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) || menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject));
        }
        /// <summary>
        /// Decides whether this handler takes input. The menu test comes first so an open menu
        /// always wins. Fading returns true so keys are swallowed during transitions. On the map,
        /// the handler owns only the special answer panel, and only while the DLC question list,
        /// the confirm panel and the result panel are not shown.
        /// </summary>
        private static bool OwnSurface()
        {
            if ((!IsMap() && !IsMovie() && !IsCredits()) || MenuOpen())
                return false;
            if (Initiate.IsFading)
                return true;
            if (IsMovie())
                return Active<MovieEstimationCanvas>() != null;
            if (IsCredits())
                return Active<UICreditViewComponent>() != null;
            if (IsForcedStory())
                return true;
            UIRoot root = UIRoot.GetInstance;
            return root != null && Shown(root.AnswerPanel) && root.AnswerPanel.GetComponent<SpecialAnswerPanelController>() != null && !DlcQuestionListHandler.IsList(root) && !Shown(root.ConfirmPanel) && !Shown(root.ResultPanel);
        }
        internal bool OwnsFocus => OwnSurface();
        /// <summary>
        /// The single-person question is index 2 on the map whose prefab at that index carries
        /// SpAnswerPanelDLC5. The Count check keeps the index in range.
        /// </summary>
        private static bool IsSingleQuestion(SpecialAnswerPanelController panel, int questionIndex) =>
            IsMap() && questionIndex == 2 && panel != null && panel.SpcialPanelPrefabList.Count > questionIndex && panel.SpcialPanelPrefabList[questionIndex].GetComponent<SpAnswerPanelDLC5>() != null;
        /// <summary>
        /// Returns the first NameFrameUI that is not a clear button, inactive ones included. It
        /// returns null before the panel is Inited.
        /// </summary>
        private static NameFrameUI SingleAnswerFrame(SpecialAnswerPanelController panel)
        {
            if (!IsSingleQuestion(panel, 2) || !panel.Inited)
                return null;
            SpAnswerPanelDLC5 answers = panel.GetSpAnswerPanelControllerByIndex(2) as SpAnswerPanelDLC5;
            return answers == null ? null : answers.GetComponentsInChildren<NameFrameUI>(true).FirstOrDefault(frame => frame.Type != ENameFrameType.BTN_Clear);
        }
        /// <summary>
        /// Unlike IsSingleQuestion, this checks the live answer panel child rather than the prefab
        /// list.
        /// </summary>
        private static bool IsSingleAnswer(UIRoot root)
        {
            if (!IsMap() || root == null || root.AnswerPanel == null)
                return false;
            SpAnswerPanelDLC5 answers = root.AnswerPanel.GetComponentInChildren<SpAnswerPanelDLC5>();
            return answers != null && answers.QuestionIndex == 2;
        }
        /// <summary>
        /// Returns null for any other question. For the single question it returns the flagged
        /// name, or the not-selected state.
        /// </summary>
        internal static string QuestionAnswerState(UIRoot root, QuestionUI question)
        {
            SpecialAnswerPanelController panel = root == null || root.AnswerPanel == null ? null : root.AnswerPanel.GetComponent<SpecialAnswerPanelController>();
            if (question == null || !IsSingleQuestion(panel, question.QuestionIndex))
                return null;
            NameFrameUI frame = SingleAnswerFrame(panel);
            return frame != null && frame.Flagged ? Loc.Get("answer_selected_state", frame.NameText.text) : Loc.Get("answer_not_selected_state");
        }
        /// <summary>
        /// Returns false only for questions other than the single-person one; otherwise it always
        /// speaks some result. Flagged is read again after the native clear and refresh, so the
        /// announcement reflects the real state. An exception is logged and announced as a failure.
        /// </summary>
        internal static bool ClearQuestionAnswer(UIRoot root, QuestionUI question, Action refresh)
        {
            SpecialAnswerPanelController panel = root == null || root.AnswerPanel == null ? null : root.AnswerPanel.GetComponent<SpecialAnswerPanelController>();
            if (question == null || !IsSingleQuestion(panel, question.QuestionIndex))
                return false;
            NameFrameUI frame = SingleAnswerFrame(panel);
            string slot = Loc.Get("ghost_answer_single_person_slot");
            if (frame == null || !frame.Flagged)
                ScreenReader.Say(slot + "。" + Loc.Get("answer_not_selected_state"));
            else if (frame.ClearBtn == null || !frame.ClearBtn.IsInteractable())
                ScreenReader.Say(Loc.Get("clear_failed"));
            else
            {
                try { frame.OnClickClearBtn(); refresh(); ScreenReader.Say(frame.Flagged ? Loc.Get("clear_failed") : Loc.Get("dlc_answer_selection_cleared", slot)); }
                catch (Exception ex) { Main.Log.LogWarning("Ghost Festival question clear failed: " + ex.Message); ScreenReader.Say(Loc.Get("clear_failed")); }
            }
            return true;
        }
        /// <summary>
        /// A panel that is not the single question stores null, which cancels any pending request.
        /// The frame count makes the click wait for a later frame.
        /// </summary>
        internal static void RequestSingleChoices(SpecialAnswerPanelController panel, int questionIndex)
        {
            _pendingChoicePanel = IsSingleQuestion(panel, questionIndex) ? panel : null;
            _pendingChoiceFrame = Time.frameCount;
        }
        /// <summary>
        /// Returns true while a request is pending, even if it is only waiting, so callers skip
        /// normal handling that frame. Example: a request made in frame 100 waits through frame 100
        /// and clicks in frame 101 once the panel is Inited. The request is cleared before the
        /// click, so a failure is not retried; instead the list returns without an announcement and
        /// the failure is spoken.
        /// </summary>
        private bool AdvanceSingleChoices()
        {
            if (_pendingChoicePanel == null)
                return false;
            if (Time.frameCount <= _pendingChoiceFrame || !_pendingChoicePanel.Inited)
                return true;
            NameFrameUI frame = SingleAnswerFrame(_pendingChoicePanel);
            _pendingChoicePanel = null;
            if (frame == null || !Shown(frame.gameObject) || !ReflectionHelper.InvokePointerClick(frame))
            {
                DlcQuestionListHandler.ReturnToList(UIRoot.GetInstance, false);
                ScreenReader.Say(Loc.Get("ghost_action_failed"));
                return true;
            }
            // Clears the native selection so no UI element stays selected while this handler
            // drives focus.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
            Refresh();
            if (_items.Count > 0)
                Speak();
            return true;
        }
        /// <summary>
        /// True when, on the map, Return, Space or keypad Enter went down this frame and the target
        /// sits in the special answer panel, or is the play panel's play, pause or resume button.
        /// The confirm and result panels are excluded so their buttons keep native submit.
        /// </summary>
        internal static bool OwnsKeyboardSubmit(Selectable target)
        {
            if (target == null || !IsMap() || MenuOpen() || !Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.KeypadEnter))
                return false;
            UIRoot root = UIRoot.GetInstance;
            if (root != null && (Shown(root.ConfirmPanel) || Shown(root.ResultPanel)))
                return false;
            if (target.GetComponentInParent<SpecialAnswerPanelController>() != null)
                return true;
            PlayPanelController play = target.GetComponentInParent<PlayPanelController>();
            return play != null && (target.gameObject == play.PlayBtnGO || target.gameObject == play.PauseBtnGo || target.gameObject == play.ResumeBtnGo);
        }
        /// <summary>
        /// Besides clearing the list, this removes the hover flag and cancels any pending
        /// single-choice request.
        /// </summary>
        internal void Reset()
        {
            if (_hoveredFrame != null)
                _hoveredFrame.Hovered = false;
            _hoveredFrame = null;
            _items.Clear();
            _index = 0;
            _surface = string.Empty;
            _answerReturnId = null;
            _pendingFocusId = null;
            _pendingChoicePanel = null;
        }
        /// <summary>
        /// Returns false when the screen is not owned. Otherwise it finishes a pending choice, or
        /// rebuilds and speaks the current item again.
        /// </summary>
        internal bool RepeatFocus()
        {
            if (!OwnSurface())
                return false;
            if (AdvanceSingleChoices())
                return true;
            Refresh();
            if (_items.Count > 0)
                Speak();
            return true;
        }
        /// <summary>
        /// Runs every frame. The credits end is observed before the ownership test, so it is seen
        /// even when the handler does not own the screen. When ownership is lost, queued credit
        /// speech is dropped and the state is reset once.
        /// </summary>
        internal bool Tick()
        {
            _creditsNarrator.ObserveNativeEnd();
            if (!OwnSurface())
            {
                _creditsNarrator.ClearPendingSpeech();
                if (_items.Count > 0 || _pendingChoicePanel != null)
                    Reset();
                return false;
            }
            // Backspace while a choice is pending cancels the request and returns to the list with
            // an announcement.
            if (_pendingChoicePanel != null && Input.GetKeyDown(KeyCode.Backspace))
            {
                _pendingChoicePanel = null;
                DlcQuestionListHandler.ReturnToList(UIRoot.GetInstance, announce: true);
                return true;
            }
            if (AdvanceSingleChoices())
                return true;
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
            bool changed = Refresh();
            if (_items.Count == 0)
                return true;
            // Home, End and Delete apply only to the name picker and the answer frames.
            bool answerChoice = _surface == "picker" || _surface.StartsWith("answers:", StringComparison.Ordinal);
            bool next = Input.GetKeyDown(KeyCode.DownArrow), previous = Input.GetKeyDown(KeyCode.UpArrow);
            // The arrows move only when the screen did not change this frame; after a change, the
            // rebuilt cursor is spoken as it is. Example: with 4 items and the cursor at 3, Down
            // clamps 4 to 3 and repeats the last item.
            if (next || previous) { if (!changed) _index = Mathf.Clamp(_index + (previous ? -1 : 1), 0, _items.Count - 1); Speak(); }
            else if (answerChoice && Input.GetKeyDown(KeyCode.Home)) { _index = 0; Speak(); }
            else if (answerChoice && Input.GetKeyDown(KeyCode.End)) { _index = _items.Count - 1; Speak(); }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // Backspace activates the back item when there is one. In the movie, credits or
                // forced story, it opens the game menu instead.
                FocusItem back = _items.FirstOrDefault(i => i.Id == "ghost-back");
                if (back != null)
                    Activate(back);
                else if ((IsMovie() || IsCredits() || IsForcedStory()) && !OpenGameMenu())
                    ScreenReader.Say(Loc.Get("ghost_action_failed"));
            }
            else if (answerChoice && Input.GetKeyDown(KeyCode.Delete))
            {
                // Delete clears the frame under the cursor and then rebuilds the items.
                NameFrameUI frame = DlcAnswerDeleteHandler.FocusedFrame(_items[_index], "ghost");
                if (frame != null)
                    DlcAnswerDeleteHandler.Clear(frame, AnswerContext(frame), () => Refresh());
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                Activate(_items[_index]);
            else if (changed && !IsCredits())
                Speak(!IsForcedStory());
            // Movie cards and credit lines run after the key handling. Ownership is checked again
            // because an activation above may have changed the screen.
            AnnounceMovieText();
            if (IsCredits() && OwnSurface())
                _creditsNarrator.AnnouncePendingLines();
            return true;
        }
        /// <summary>
        /// A failed activation is logged with its id and announced. After a success, the items are
        /// rebuilt only if the screen is still owned, and an item's Success text takes priority
        /// over repeating the focus.
        /// </summary>
        private void Activate(FocusItem item)
        {
            if (!item.ActivateNow())
            {
                Main.Log.LogWarning("Ghost Festival native activation failed: " + item.Id);
                ScreenReader.Say(Loc.Get("ghost_action_failed"));
                return;
            }
            bool owned = OwnSurface();
            if (owned)
                Refresh();
            if (item.Success != null)
                ScreenReader.Say(item.GetActivationSpeechText());
            else if (owned && _items.Count > 0)
                Speak();
        }
        /// <summary>
        /// Moves the hover flag to the frame behind the new item. Speaking the current credit item
        /// first drops the narrator's queued lines. With interrupt set to false, the text is queued
        /// rather than spoken at once.
        /// </summary>
        private void Speak(bool interrupt = true)
        {
            NameFrameUI frame = _items[_index].Target == null ? null : _items[_index].Target.GetComponent<NameFrameUI>();
            if (_hoveredFrame != null && _hoveredFrame != frame)
                _hoveredFrame.Hovered = false;
            _hoveredFrame = frame;
            if (frame != null)
                frame.Hovered = true;
            string speech = _items[_index].GetSpeechText();
            if (_items[_index].Id == "ghost-credit-current")
                _creditsNarrator.ClearPendingSpeech();
            if (interrupt)
                ScreenReader.Say(speech);
            else
                ScreenReader.Queue(speech);
        }
        /// <summary>
        /// During a fade this resets and returns false. Otherwise the target id is the pending
        /// focus id, then the answer-return id when leaving "picker", then the previous id, and a
        /// missing id gives 0. Example: leaving the picker with _answerReturnId "ghost-frame:45"
        /// puts the cursor on that frame. BuildAnswers leaves _surface unchanged when it finds no
        /// panel.
        /// </summary>
        private bool Refresh()
        {
            if (Initiate.IsFading)
            {
                Reset();
                _creditsNarrator.ClearPendingSpeech();
                return false;
            }
            string wanted = _items.Count > _index ? _items[_index].Id : null, oldSurface = _surface;
            _items.Clear();
            if (IsMovie())
                BuildMovie();
            else if (IsCredits() || IsForcedStory())
                BuildAutomaticScene();
            else
                BuildAnswers();
            bool changed = oldSurface != _surface;
            wanted = _pendingFocusId ?? (changed && oldSurface == "picker" ? _answerReturnId : wanted);
            _pendingFocusId = null;
            _index = _items.FindIndex(i => i.Id == wanted);
            if (_index < 0)
                _index = 0;
            return changed;
        }
        /// <summary>
        /// The status item appears whenever both the video and the canvas exist. The skip item
        /// appears only while CanSkip holds, and its activation checks again because the flags can
        /// change between the rebuild and Enter.
        /// </summary>
        private void BuildMovie()
        {
            _surface = "movie";
            UnityEngine.Video.VideoPlayer video = GameVideoManager.GetInstance.GetComponent<UnityEngine.Video.VideoPlayer>();
            MovieEstimationCanvas canvas = Active<MovieEstimationCanvas>();
            if (video == null || canvas == null)
                return;
            _items.Add(new FocusItem { Id = "ghost-movie-status", Target = canvas.gameObject, Describe = () => Loc.Get("ghost_movie_status", Loc.Get(video.isPlaying ? "ghost_movie_playing" : "ghost_movie_paused")), Activate = () => true });
            if (CanSkip(canvas))
                _items.Add(new FocusItem { Id = "ghost-movie-skip", Target = canvas.gameObject, Label = Loc.Get("ghost_movie_skip"), Hint = Loc.Get("press_to_interact"), Activate = () => CanSkip(canvas) && ReflectionHelper.InvokeNoArgs(canvas, "_OverVideo") });
        }
        /// <summary>
        /// Credits give the current-line item, plus a skip item when the skip text is shown and the
        /// wait callback is set; that item calls the callback directly. Story gives one status item
        /// whose activation does nothing.
        /// </summary>
        private void BuildAutomaticScene()
        {
            bool credits = IsCredits();
            _surface = credits ? "credits" : "story";
            if (credits)
            {
                UICreditViewComponent view = Active<UICreditViewComponent>();
                _creditsNarrator.Refresh(view);
                _items.Add(new FocusItem { Id = "ghost-credit-current", Target = view.gameObject, Describe = () => _creditsNarrator.GetCurrentSpeech(false), Activate = () => true });
                Text skip = view.CreditSkip == null ? null : view.CreditSkip.GetComponent<Text>();
                UIPressAnyKeyComponent wait = view.GetComponent<UIPressAnyKeyComponent>();
                if (skip != null && skip.isActiveAndEnabled && wait != null && wait.m_ac != null)
                    _items.Add(new FocusItem { Id = "ghost-credit-skip", Label = Loc.Get("ghost_credit_skip"), Hint = Loc.Get("press_to_interact"), Activate = () => { wait.m_ac(); return true; } });
            }
            else
                _items.Add(new FocusItem { Id = "ghost-auto-status", Label = Loc.Get("ghost_story_status"), Activate = () => true });
        }
        /// <summary>
        /// In the movie, playback is reset before the menu's escape handler is invoked through
        /// reflection. Returns false when no menu exists.
        /// </summary>
        private static bool OpenGameMenu()
        {
            UIMainMenuComponent menu = Active<UIMainMenuComponent>();
            if (menu == null)
                return false;
            if (IsMovie())
                GameVideoManager.GetInstance.ResetToPlay(false);
            return ReflectionHelper.Invoke(menu, "_escapeClick", true);
        }
        /// <summary>
        /// Matches on the end of the file path, ignoring case.
        /// </summary>
        private static bool IsChineseIntro(UnityEngine.Video.VideoPlayer video) => video.url != null && video.url.EndsWith("/SecondDLCTitle_CN.webm", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Reads two private canvas flags through reflection: skipping is allowed while skip is
        /// shown and the video is not over.
        /// </summary>
        private static bool CanSkip(MovieEstimationCanvas canvas) => canvas != null && ReflectionHelper.GetBool(canvas, "m_bShowSkip") && !ReflectionHelper.GetBool(canvas, "m_bIsOvered");
        /// <summary>
        /// Runs only for the two video files checked below, once the video is prepared. One frame
        /// can catch up several cards. Example: on the intro at time 100 with the count at 0, the
        /// cards at 78 and 98 are joined with a newline and the count becomes 2. Intro cards
        /// interrupt speech; ending cards are queued.
        /// </summary>
        private void AnnounceMovieText()
        {
            if (!IsMovie() || !OwnSurface())
                return;
            MovieEstimationCanvas canvas = Active<MovieEstimationCanvas>();
            UnityEngine.Video.VideoPlayer video = GameVideoManager.GetInstance.GetComponent<UnityEngine.Video.VideoPlayer>();
            if (canvas == null || video == null || !video.isPrepared)
                return;
            bool chineseIntro = IsChineseIntro(video);
            bool chineseEnding = video.url != null && video.url.EndsWith("/DLC_Level01_CN.webm", StringComparison.OrdinalIgnoreCase);
            if (!chineseIntro && !chineseEnding)
                return;
            if (_narratedCanvas != canvas)
            {
                _narratedCanvas = canvas;
                _announcedCards = 0;
            }
            double[] times = chineseIntro ? _cardTimes : _endingCardTimes;
            string[] keys = chineseIntro ? _cardKeys : _endingCardKeys;
            var lines = new List<string>();
            while (_announcedCards < times.Length && video.time >= times[_announcedCards])
                lines.Add(Loc.Get(keys[_announcedCards++]));
            if (lines.Count == 0)
                return;
            string text = string.Join("\n", lines.ToArray());
            if (chineseIntro)
                ScreenReader.Say(text);
            else
                ScreenReader.Queue(text);
        }
        /// <summary>
        /// The picker branch lists visible, inited candidates whose localized text is not blank. A
        /// candidate without native localization is logged, announced as a failure and skipped.
        /// </summary>
        private void BuildAnswers()
        {
            UIRoot root = UIRoot.GetInstance;
            if (Shown(root.AnswerChooseNamePanel))
            {
                _surface = "picker";
                foreach (AnswerNameUI candidate in root.AnswerChooseNamePanel.GetComponent<ChooseAnswerPanelController>().AnswerNameList)
                {
                    if (candidate == null || !candidate.inited || !Shown(candidate.gameObject))
                        continue;
                    LocalizationUIText localized = candidate.GetComponentInChildren<LocalizationUIText>();
                    if (localized == null)
                    {
                        Main.Log.LogWarning("Ghost Festival answer candidate has no native localization: " + candidate.name);
                        ScreenReader.Say(Loc.Get("ghost_action_failed"));
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(localized.GetText()))
                        continue;
                    AnswerNameUI target = candidate;
                    _items.Add(new FocusItem
                    {
                        Id = "ghost-name:" + candidate.GetInstanceID(),
                        Target = candidate.gameObject,
                        Describe = () => DlcQuestionListHandler.DescribeChoice(root, target, localized.GetText()),
                        Success = () => Loc.Get("selection_success", localized.GetText()),
                        Hint = Loc.Get("press_to_interact"),
                        Activate = () =>
                        {
                            // For the single-person question, picking a name also returns to the
                            // question list without an announcement.
                            bool clicked = ReflectionHelper.InvokePointerClick(target);
                            if (clicked && IsSingleAnswer(root))
                                DlcQuestionListHandler.ReturnToList(root, false);
                            return clicked;
                        }
                    });
                }
                // Back returns to the list for the single question; otherwise it closes the
                // picker.
                _items.Add(new FocusItem
                {
                    Id = "ghost-back",
                    Label = Loc.Get("back"),
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () =>
                    {
                        if (IsSingleAnswer(root))
                            return DlcQuestionListHandler.ReturnToList(root, true);
                        root.OnCloseAnswerChooseNamePanel();
                        return true;
                    }
                });
                return;
            }
            // Frames are listed in Index order and clear-button frames are skipped. Activating a
            // frame records its id before clicking, so the cursor comes back to it when the picker
            // closes.
            SpecialAnswerPanelController panel = root.AnswerPanel.GetComponent<SpecialAnswerPanelController>();
            SpAnswerPanelDLCBase answer = root.AnswerPanel.GetComponentInChildren<SpAnswerPanelDLCBase>();
            if (panel == null || answer == null)
                return;
            _surface = "answers:" + answer.GetInstanceID();
            foreach (NameFrameUI frame in answer.GetComponentsInChildren<NameFrameUI>().OrderBy(f => f.Index).ToArray())
            {
                if (frame.Type == ENameFrameType.BTN_Clear)
                    continue;
                NameFrameUI target = frame;
                Func<string> context = () => AnswerContext(target);
                string id = "ghost-frame:" + frame.GetInstanceID();
                _items.Add(new FocusItem
                {
                    Id = id,
                    Target = frame.gameObject,
                    Describe = () => Loc.Get("ghost_answer_frame", context(), target.Flagged ? Loc.Get("answer_selected_state", ReflectionHelper.GetText(target.NameText)) : Loc.Get("answer_not_selected_state")),
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () => { _answerReturnId = id; return ReflectionHelper.InvokePointerClick(target); }
                });
            }
            // The back item is added only when the cancel button is shown and interactable.
            AddButton(answer.CancelBtn, "ghost-back", "back", () => DlcQuestionListHandler.ReturnToList(root, true));
        }
        /// <summary>
        /// The single question gets its slot label. Other frames use the text of the clear-button
        /// frame whose Index is one lower, or else a 1-based position. Example: Index 2 with no
        /// clear frame at Index 1 gives position 3.
        /// </summary>
        private static string AnswerContext(NameFrameUI frame)
        {
            SpAnswerPanelDLCBase owner = frame.GetComponentInParent<SpAnswerPanelDLCBase>();
            if (IsMap() && owner is SpAnswerPanelDLC5 && owner.QuestionIndex == 2)
                return Loc.Get("ghost_answer_single_person_slot");
            NameFrameUI clearFrame = owner == null ? null : owner.GetComponentsInChildren<NameFrameUI>().FirstOrDefault(candidate => candidate.Type == ENameFrameType.BTN_Clear && candidate.Index == frame.Index - 1);
            return clearFrame == null ? Loc.Get("ghost_answer_position", frame.Index + 1) : ReflectionHelper.GetText(clearFrame.NameText);
        }
        /// <summary>
        /// Hidden or non-interactable buttons are skipped, and activation always reports success.
        /// </summary>
        private void AddButton(Button button, string id, string labelKey, Action action)
        {
            if (button == null || !Shown(button.gameObject) || !button.IsInteractable())
                return;
            _items.Add(new FocusItem { Id = id, Target = button.gameObject, Label = Loc.Get(labelKey), Hint = Loc.Get("press_to_interact"), Activate = () => { action(); return true; } });
        }
        /// <summary>
        /// Prefers a LocalizationManager lookup by the text's key and falls back to the raw text.
        /// </summary>
        private static string QuestionText(SpAnswerPanelDLCBase panel)
        {
            LocalizationUIText localized = panel.QuestionText.GetComponent<LocalizationUIText>();
            return localized == null ? panel.QuestionText.text : LocalizationManager.GetInstance.GetText(localized.key);
        }
    }

    /// <summary>
    /// A prefix that returns false skips WaitKey. For this DLC's movie canvas or credit view,
    /// WaitKey runs only on a left mouse release or a controller button or command release;
    /// keyboard keys are not among these checks. Every other instance runs natively.
    /// </summary>
    [HarmonyPatch(typeof(UIPressAnyKeyComponent), "WaitKey")]
    internal static class GhostMovieKeyboardSkipPatch
    {
        private static bool Prefix(UIPressAnyKeyComponent __instance)
        {
            bool movie = GhostFestivalHandler.IsMovie() && __instance.GetComponent<MovieEstimationCanvas>() != null;
            bool credits = GhostFestivalHandler.IsCredits() && __instance.GetComponent<UICreditViewComponent>() != null;
            if (!movie && !credits)
                return true;
            return Input.GetMouseButtonUp(0) || InControl.InputManager.ActiveDevice.AnyButtonWasReleased || InControl.InputManager.ActiveDevice.CommandWasReleased;
        }
    }

    /// <summary>
    /// Skips Button.OnSubmit whenever OwnsKeyboardSubmit claims the key, so Enter is handled only
    /// through Tick's activation.
    /// </summary>
    [HarmonyPatch(typeof(Button), "OnSubmit")]
    internal static class GhostButtonKeyboardSubmitPatch
    {
        private static bool Prefix(Button __instance) => !GhostFestivalHandler.OwnsKeyboardSubmit(__instance);
    }

    /// <summary>
    /// The same rule applied to Toggle.OnSubmit.
    /// </summary>
    [HarmonyPatch(typeof(Toggle), "OnSubmit")]
    internal static class GhostTabKeyboardSubmitPatch
    {
        private static bool Prefix(Toggle __instance) => !GhostFestivalHandler.OwnsKeyboardSubmit(__instance);
    }
}
