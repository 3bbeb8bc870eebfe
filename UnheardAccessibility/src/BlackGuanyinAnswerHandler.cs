/*
 * Gives keyboard and screen-reader access to the special answer panel on three DLC level scenes.
 * Each Tick first checks that the panel is the visible, uncovered surface. It then rebuilds a list
 * of FocusItem entries, either from the name-picker dialog or from the answer frames. Arrow, Home
 * and End keys move an index through that list, and Enter runs the focused item's action. Speak
 * hovers the focused frame and reads it aloud. A static request from RequestSingleChoices is
 * completed on a later frame by AdvanceSingleChoices, which clicks the first frame of a DLC8
 * panel. Two Harmony prefixes block the game's own Button and Toggle submit whenever
 * OwnsKeyboardSubmit claims the Enter or Space press.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace UnheardAccessibility
{
    /// <summary>
    /// Focus state is per instance. The pending-choice request is static so that the static
    /// RequestSingleChoices can set it for whichever instance next calls Tick or RepeatFocus.
    /// </summary>
    internal sealed class BlackGuanyinAnswerHandler
    {
        /// <summary>
        /// Rebuilt from scratch on every Refresh, so items never outlive the UI objects they wrap.
        /// </summary>
        private readonly List<FocusItem> _items = new List<FocusItem>();
        /// <summary>
        /// Refresh resets this to 0 when no match is found, so it can be 0 while the list is empty;
        /// callers check Count before indexing.
        /// </summary>
        private int _index;

        /// <summary>
        /// Holds "picker", "opening" or "answers:" plus the panel's instance id. Refresh compares
        /// old and new values to detect a change of surface.
        /// </summary>
        private string _surface = string.Empty;
        /// <summary>
        /// Id of the frame whose activation opened the picker, so focus can return to it when the
        /// picker closes.
        /// </summary>
        private string _returnId;
        /// <summary>
        /// Set by the add and delete slot actions and consumed by exactly one Refresh, which then
        /// focuses the slot they point to.
        /// </summary>
        private string _pendingId;
        /// <summary>
        /// Tracked so that Hover can clear the previous frame's Hovered flag, leaving at most one
        /// frame marked.
        /// </summary>
        private NameFrameUI _hoveredFrame;
        /// <summary>
        /// The recorded frame count makes AdvanceSingleChoices wait at least one frame after the
        /// request, giving the panel time to build its frames.
        /// </summary>
        private static SpecialAnswerPanelController _pendingChoicePanel;
        private static int _pendingChoiceQuestion;
        private static int _pendingChoiceFrame;

        /// <summary>
        /// Both the active scene name and the DLC version tag must match; a missing GameMgr counts
        /// as not on the map.
        /// </summary>
        internal static bool IsMap()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            return (sceneName == "ThirdDLCLevel1" || sceneName == "ThirdDLCLevel2" || sceneName == "ThirdDLCLevel3")
                && GameMgr.GetInstance != null && GameMgr.GetInstance.DlcVersionTag == 1205600u;
        }

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        /// <summary>
        /// Searches the scene on every call. Any visible main-menu background, option background or
        /// double-check dialog counts as an open menu.
        /// </summary>
        private static bool MenuOpen()
        {
            UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
            return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) ||
                (menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject)));
        }

        /// <summary>
        /// The handler acts only while the special answer panel is shown with nothing above it: no
        /// fade, menu, question list, confirm, result or ending panel.
        /// </summary>
        private static bool OwnSurface()
        {
            if (!IsMap() || Initiate.IsFading || MenuOpen())
            {
                return false;
            }

            UIRoot root = UIRoot.GetInstance;
            return root != null && Shown(root.AnswerPanel) &&
                root.AnswerPanel.GetComponent<SpecialAnswerPanelController>() != null &&
                !DlcQuestionListHandler.IsList(root) && !Shown(root.ConfirmPanel) &&
                !Shown(root.ResultPanel) && !Shown(root.EndingPanel);
        }

        internal bool OwnsFocus => OwnSurface();

        /// <summary>
        /// Returns the panel only when the prefab at the question's index has an SpAnswerPanelDLC8
        /// component. An out-of-range index gives null, which callers treat as "not a question this
        /// handler describes".
        /// </summary>
        private static SpecialAnswerPanelController SingleQuestionController(UIRoot root, QuestionUI question)
        {
            if (!IsMap() || root == null || root.AnswerPanel == null || question == null)
            {
                return null;
            }
            SpecialAnswerPanelController panel = root.AnswerPanel.GetComponent<SpecialAnswerPanelController>();
            int index = question.QuestionIndex;
            return panel == null || index < 0 || index >= panel.SpcialPanelPrefabList.Count ||
                panel.SpcialPanelPrefabList[index].GetComponent<SpAnswerPanelDLC8>() == null ? null : panel;
        }

        /// <summary>
        /// Picks the first frame that is not of the Guess type. Returns null until the panel
        /// reports Inited.
        /// </summary>
        private static NameFrameUI SingleQuestionFrame(SpecialAnswerPanelController panel, int questionIndex)
        {
            if (panel == null || !panel.Inited)
            {
                return null;
            }
            SpAnswerPanelDLC8 answer = panel.GetSpAnswerPanelControllerByIndex(questionIndex) as SpAnswerPanelDLC8;
            return answer == null ? null : answer.FrameList.FirstOrDefault(frame => frame != null && frame.Type != ENameFrameType.Guess);
        }

        /// <summary>
        /// Null tells the caller to describe the question itself. A question with no usable frame
        /// reads as not selected.
        /// </summary>
        internal static string QuestionAnswerState(UIRoot root, QuestionUI question)
        {
            SpecialAnswerPanelController panel = SingleQuestionController(root, question);
            if (panel == null)
            {
                return null;
            }
            NameFrameUI frame = SingleQuestionFrame(panel, question.QuestionIndex);
            return frame == null ? Loc.Get("answer_not_selected_state") : Selection(frame);
        }

        /// <summary>
        /// Returns true for every DLC8 question, even when nothing was cleared, because speech has
        /// already been given. False means the caller should handle the clear.
        /// </summary>
        internal static bool ClearQuestionAnswer(UIRoot root, QuestionUI question, System.Action refresh)
        {
            SpecialAnswerPanelController panel = SingleQuestionController(root, question);
            if (panel == null)
            {
                return false;
            }
            NameFrameUI frame = SingleQuestionFrame(panel, question.QuestionIndex);
            if (frame == null || !frame.Flagged)
            {
                ScreenReader.Say(Loc.Get("answer_not_selected_state"));
                return true;
            }
            if (frame.ClearBtn == null || !frame.ClearBtn.IsInteractable())
            {
                ScreenReader.Say(Loc.Get("clear_failed"));
                return true;
            }
            // The refresh callback runs before Flagged is read again, so a click that left the
            // frame flagged is reported as a failure. An exception is logged and spoken, and the
            // method still returns true.
            try
            {
                frame.OnClickClearBtn();
                refresh();
                string label = SlotLabel(frame.GetComponentInParent<SpAnswerPanelDLCBase>(), frame);
                ScreenReader.Say(frame.Flagged ? Loc.Get("clear_failed") : Loc.Get("dlc_answer_selection_cleared", label));
            }
            catch (System.Exception ex)
            {
                Main.Log.LogWarning("Black Guanyin question clear failed: " + ex.Message);
                ScreenReader.Say(Loc.Get("clear_failed"));
            }
            return true;
        }

        /// <summary>
        /// The pending request is cleared first, so a call for a question without a DLC8 prefab
        /// cancels any earlier request.
        /// </summary>
        internal static void RequestSingleChoices(SpecialAnswerPanelController special, int questionIndex)
        {
            _pendingChoicePanel = null;
            if (questionIndex >= 0 && questionIndex < special.SpcialPanelPrefabList.Count &&
                special.SpcialPanelPrefabList[questionIndex].GetComponent<SpAnswerPanelDLC8>() != null)
            {
                _pendingChoicePanel = special;
                _pendingChoiceQuestion = questionIndex;
                _pendingChoiceFrame = Time.frameCount;
            }
        }

        /// <summary>
        /// True means this call was used up, either waiting or finishing the request. False means
        /// there is no request or its panel is gone, so normal key handling proceeds. Example: a
        /// request made at frame 100 waits at frame 100 and runs at frame 101 or later, once the
        /// panel is Inited.
        /// </summary>
        private bool AdvanceSingleChoices()
        {
            if (_pendingChoicePanel == null)
            {
                return false;
            }
            if (Time.frameCount <= _pendingChoiceFrame || !_pendingChoicePanel.Inited)
            {
                return true;
            }
            SpAnswerPanelDLC8 answer =
                _pendingChoicePanel.GetSpAnswerPanelControllerByIndex(_pendingChoiceQuestion) as SpAnswerPanelDLC8;
            if (answer == null || !Shown(answer.gameObject))
            {
                _pendingChoicePanel = null;
                return false;
            }
            // The request stays pending while the frame list is still empty.
            if (answer.FrameList.Count == 0)
            {
                return true;
            }
            // Setting _returnId before the click lets Refresh restore focus to this frame when the
            // picker it opens is closed.
            NameFrameUI frame = answer.FrameList[0];
            // The request is dropped before the click, so a failed click is reported once and is
            // not retried.
            _pendingChoicePanel = null;
            _returnId = FrameId(frame);
            if (!ReflectionHelper.InvokePointerClick(frame))
            {
                Main.Log.LogWarning("Black Guanyin direct choice action failed: " +
                    answer.QuestionIndex);
                ScreenReader.Say(Loc.Get("black_answer_failed"));
                return true;
            }
            // The same selection clearing is done in Tick, so no UI object keeps the EventSystem
            // selection while this handler moves focus.
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            Refresh();
            if (_items.Count > 0)
            {
                Speak();
            }
            return true;
        }

        /// <summary>
        /// Also clears the static pending request and un-hovers the last frame.
        /// </summary>
        internal void Reset()
        {
            Hover(null);
            _items.Clear();
            _index = 0;
            _surface = string.Empty;
            _returnId = null;
            _pendingId = null;
            _pendingChoicePanel = null;
        }

        /// <summary>
        /// Speaks the current item again after a rebuild. A pending choice request is advanced
        /// instead, and it announces the result itself.
        /// </summary>
        internal bool RepeatFocus()
        {
            if (!OwnSurface())
            {
                return false;
            }
            if (AdvanceSingleChoices())
            {
                return true;
            }
            Refresh();
            if (_items.Count > 0)
            {
                Speak();
            }
            return true;
        }

        /// <summary>
        /// Returns false when the surface is not owned, resetting stale items or a pending request
        /// at that point. Steps run in this order: Backspace on a pending request, advancing the
        /// request, rebuilding, then key handling.
        /// </summary>
        internal bool Tick()
        {
            if (!OwnSurface())
            {
                if (_items.Count > 0 || _pendingChoicePanel != null)
                {
                    Reset();
                }
                return false;
            }
            // Backspace abandons a pending choice and returns to the question list.
            if (_pendingChoicePanel != null && Input.GetKeyDown(KeyCode.Backspace))
            {
                _pendingChoicePanel = null;
                DlcQuestionListHandler.ReturnToList(UIRoot.GetInstance, true);
                return true;
            }
            if (AdvanceSingleChoices())
            {
                return true;
            }

            // Rebuilt on every call so the list follows changes in the game UI. The result is used
            // below to announce a new surface.
            bool changed = Refresh();
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            if (_items.Count == 0)
            {
                return true;
            }

            bool next = Input.GetKeyDown(KeyCode.DownArrow);
            bool previous = Input.GetKeyDown(KeyCode.UpArrow);
            bool activate = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            // When Enter is pressed on the picker over a DLC8 panel, the navigation keys are
            // ignored for that frame, so Enter activates the item that was already focused.
            bool protectCharacterDragText =
                _surface == "picker" &&
                (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) &&
                UIRoot.GetInstance.AnswerPanel.GetComponentInChildren<SpAnswerPanelDLC8>() != null;
            if (!protectCharacterDragText && (next || previous))
            {
                // No wrapping: with 3 items, Down at index 2 stays at 2 and Up at index 0 stays at
                // 0.
                _index = Mathf.Clamp(_index + (next ? 1 : -1), 0, _items.Count - 1);
                Speak();
                return true;
            }
            if (!protectCharacterDragText && Input.GetKeyDown(KeyCode.Home))
            {
                _index = 0; Speak(); return true;
            }
            if (!protectCharacterDragText && Input.GetKeyDown(KeyCode.End))
            {
                _index = _items.Count - 1; Speak(); return true;
            }
            // Backspace is consumed even when the list has no back item.
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                FocusItem back = _items.FirstOrDefault(i => i.Id == "black-back");
                if (back != null)
                {
                    Activate(back);
                }
                return true;
            }
            // The shared delete handler resolves the frame behind the focused item and clears it,
            // rebuilding this list through the callback.
            if (Input.GetKeyDown(KeyCode.Delete))
            {
                NameFrameUI frame = DlcAnswerDeleteHandler.FocusedFrame(_items[_index], "black");
                if (frame != null)
                {
                    DlcAnswerDeleteHandler.Clear(frame,
                        SlotLabel(frame.GetComponentInParent<SpAnswerPanelDLCBase>(), frame), () => Refresh());
                }
                return true;
            }
            if (activate)
            {
                Activate(_items[_index]);
                return true;
            }
            // With no key pressed, speech is given only when the surface changed or there was no
            // previous focus.
            if (changed)
            {
                Speak();
            }
            return true;
        }

        /// <summary>
        /// The list is rebuilt only while the surface is still owned and no choice request is
        /// pending, because a pending request announces its own result. Items with a Success text
        /// speak that text instead of the new focus.
        /// </summary>
        private void Activate(FocusItem item)
        {
            if (!item.ActivateNow())
            {
                Main.Log.LogWarning("Black Guanyin answer action failed: " + item.Id);
                ScreenReader.Say(Loc.Get("black_answer_failed"));
                return;
            }
            bool refresh = OwnSurface() && _pendingChoicePanel == null; if (refresh) Refresh();
            if (item.Success != null)
            {
                ScreenReader.Say(item.GetActivationSpeechText());
            }
            else if (refresh && _items.Count > 0)
            {
                Speak();
            }
        }

        /// <summary>
        /// Clears the previous frame's Hovered flag before setting the new one. Passing null only
        /// clears it.
        /// </summary>
        private void Hover(NameFrameUI frame)
        {
            if (_hoveredFrame != null && _hoveredFrame != frame)
            {
                _hoveredFrame.Hovered = false;
            }
            _hoveredFrame = frame;
            if (frame != null)
            {
                frame.Hovered = true;
            }
        }

        /// <summary>
        /// Hovers the frame behind the focused item, or none for buttons, so the game shows its
        /// highlight before the text is spoken.
        /// </summary>
        private void Speak()
        {
            GameObject target = _items[_index].Target; Hover(target == null ? null : target.GetComponent<NameFrameUI>()); ScreenReader.Say(_items[_index].GetSpeechText());
        }

        /// <summary>
        /// Focus is chosen in this order: _pendingId; _returnId when leaving the picker; nothing
        /// after any other surface change; otherwise the previous id. If that id is missing, focus
        /// falls to the first frame item, then to 0. Example: going from "picker" to "answers:123"
        /// selects _returnId. Returns true when the surface changed or nothing was focused before.
        /// </summary>
        private bool Refresh()
        {
            string current = _index < _items.Count ? _items[_index].Id : null;
            string oldSurface = _surface;
            _items.Clear();
            UIRoot root = UIRoot.GetInstance;
            if (Shown(root.AnswerChooseNamePanel))
            {
                BuildPicker(root);
            }
            else
            {
                BuildAnswers(root);
            }
            bool changedSurface = oldSurface != _surface;
            string desired = _pendingId ?? (changedSurface && oldSurface == "picker" ? _returnId :
                changedSurface ? null : current);
            _pendingId = null;
            _index = _items.FindIndex(i => i.Id == desired);
            if (_index < 0)
            {
                _index = _items.FindIndex(i => i.Id.StartsWith("black-frame:"));
            }
            if (_index < 0)
            {
                _index = 0;
            }
            return changedSurface || current == null;
        }

        /// <summary>
        /// Skips candidates that are not inited, are hidden or have a blank name. Ids use instance
        /// ids, so focus survives rebuilds. Name text is read when it is spoken, not when the item
        /// is built.
        /// </summary>
        private void BuildPicker(UIRoot root)
        {
            _surface = "picker";
            ChooseAnswerPanelController dialog = root.AnswerChooseNamePanel.GetComponent<ChooseAnswerPanelController>();
            foreach (AnswerNameUI candidate in dialog.AnswerNameList)
            {
                if (candidate == null || !candidate.inited || !Shown(candidate.gameObject))
                {
                    continue;
                }
                AnswerNameUI option = candidate;
                LocalizationUIText name = candidate.GetComponentInChildren<LocalizationUIText>();
                if (name == null || string.IsNullOrWhiteSpace(name.GetText()))
                {
                    continue;
                }
                _items.Add(new FocusItem
                {
                    Id = "black-name:" + option.GetInstanceID(),
                    Target = option.gameObject,
                    Success = () => Loc.Get("selection_success", name.GetText()),
                    Describe = () => DlcQuestionListHandler.DescribeChoice(root, option, name.GetText()),
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () =>
                    {
                        // After a successful pick on a DLC8 panel, focus goes straight back to the
                        // question list.
                        bool clicked = ReflectionHelper.InvokePointerClick(option);
                        if (clicked && root.AnswerPanel.GetComponentInChildren<SpAnswerPanelDLC8>() != null)
                        {
                            DlcQuestionListHandler.ReturnToList(root, false);
                        }
                        return clicked;
                    }
                });
            }
            // The back item is always added last, so the picker list is never empty.
            _items.Add(new FocusItem
            {
                Id = "black-back", Label = Loc.Get("back"), Hint = Loc.Get("press_to_interact"),
                Activate = () =>
                {
                    // On a DLC8 panel, back returns to the question list instead of just closing
                    // the dialog.
                    if (root.AnswerPanel.GetComponentInChildren<SpAnswerPanelDLC8>() != null)
                    {
                        return DlcQuestionListHandler.ReturnToList(root, true);
                    }
                    root.OnCloseAnswerChooseNamePanel();
                    return true;
                }
            });
        }

        /// <summary>
        /// With no answer panel the surface becomes "opening" and the list stays empty. Each
        /// visible frame adds a slot item, followed by optional add and delete items.
        /// </summary>
        private void BuildAnswers(UIRoot root)
        {
            SpAnswerPanelDLCBase panel = root.AnswerPanel.GetComponentInChildren<SpAnswerPanelDLCBase>();
            if (panel == null)
            {
                _surface = "opening";
                return;
            }
            _surface = "answers:" + panel.GetInstanceID();
            List<NameFrameUI> frames = Frames(panel);
            if (frames != null)
            {
                foreach (NameFrameUI candidate in frames)
                {
                    if (candidate == null || !Shown(candidate.gameObject))
                    {
                        continue;
                    }
                    NameFrameUI frame = candidate;
                    string id = FrameId(frame);
                    // Evaluated when spoken, so the slot number reflects the frame's current
                    // Index.
                    System.Func<string> context = () => SlotLabel(panel, frame);
                    _items.Add(new FocusItem
                    {
                        Id = id, Target = frame.gameObject,
                        Describe = () => Loc.Get("black_answer_slot", context(), Selection(frame)),
                        Hint = Loc.Get("press_to_interact"),
                        Activate = () => { _returnId = id; return ReflectionHelper.InvokePointerClick(frame); }
                    });
                    // Adding is offered only while the frame's count is below its maximum.
                    if (frame.AddBtn != null && frame.AddBtn.IsInteractable() && frame.CurrentCount < frame.MaxCount)
                    {
                        AddSlotAction("black-add:", frame, "black_answer_add_slot", context, () =>
                        {
                            // Focus moves to the slot after the clicked one. For example, adding
                            // at index 2 focuses updated[3] if it exists.
                            int old = frame.Index;
                            frame.OnClickAddBtn();
                            List<NameFrameUI> updated = Frames(panel);
                            if (old + 1 < updated.Count)
                            {
                                _pendingId = FrameId(updated[old + 1]);
                            }
                        });
                    }
                    // Deleting is offered only while more than one slot remains.
                    if (frame.DeleteBtn != null && frame.DeleteBtn.IsInteractable() && frame.CurrentCount > 1)
                    {
                        AddSlotAction("black-delete:", frame, "black_answer_delete_slot", context, () =>
                        {
                            int old = frame.Index;
                            frame.OnClickDeleteBtn();
                            List<NameFrameUI> updated = Frames(panel);
                            if (updated.Count > 0)
                            {
                                // Focus stays at the same position, or on the last slot. For
                                // example, deleting index 4 of 5 leaves 4 frames and focuses index
                                // 3.
                                _pendingId = FrameId(updated[System.Math.Min(old, updated.Count - 1)]);
                            }
                        });
                    }
                }
            }
            // Back is listed only when the panel's cancel button is active and interactable.
            AddButton(panel.CancelBtn, "black-back", "back", () =>
                DlcQuestionListHandler.ReturnToList(root, true));
        }

        /// <summary>
        /// The id combines the prefix with the frame's instance id. The frame is hovered before the
        /// action runs so the game sees it as current.
        /// </summary>
        private void AddSlotAction(string prefix, NameFrameUI frame, string labelKey, System.Func<string> context,
            System.Action action)
        {
            _items.Add(new FocusItem
            {
                Id = prefix + frame.GetInstanceID(), Target = frame.gameObject,
                Describe = () => Loc.Get(labelKey, context()), Hint = Loc.Get("press_to_interact"),
                Activate = () => { Hover(frame); action(); return true; }
            });
        }

        /// <summary>
        /// Inactive or non-interactable buttons are left out of the list entirely.
        /// </summary>
        private void AddButton(Button button, string id, string labelKey, System.Action action)
        {
            if (button == null || !button.IsActive() || !button.IsInteractable())
            {
                return;
            }
            _items.Add(new FocusItem
            {
                Id = id, Target = button.gameObject, Label = Loc.Get(labelKey), Hint = Loc.Get("press_to_interact"),
                Activate = () => { action(); return true; }
            });
        }

        /// <summary>
        /// Only DLC7 and DLC8 panels expose frames. Any other panel gives null, which leaves only
        /// the back button.
        /// </summary>
        private static List<NameFrameUI> Frames(SpAnswerPanelDLCBase panel)
        {
            if (panel is SpAnswerPanelDLC7 character)
            {
                return character.FrameList;
            }
            return panel is SpAnswerPanelDLC8 quantity ? quantity.FrameList : null;
        }

        /// <summary>
        /// Refresh relies on the "black-frame:" prefix to find its fallback focus.
        /// </summary>
        private static string FrameId(NameFrameUI frame)
        {
            return "black-frame:" + frame.GetInstanceID();
        }

        private static string Selection(NameFrameUI frame)
        {
            return frame.Flagged ? Loc.Get("answer_selected_state", frame.NameText.text) :
                Loc.Get("answer_not_selected_state");
        }

        /// <summary>
        /// DLC7 slots are numbered from 1. Other panels are labelled by frame type: quantity or
        /// single person.
        /// </summary>
        private static string SlotLabel(SpAnswerPanelDLCBase panel, NameFrameUI frame)
        {
            if (panel is SpAnswerPanelDLC7)
            {
                return Loc.Get("black_answer_person_slot", frame.Index + 1);
            }
            return Loc.Get(frame.Type == ENameFrameType.Quantity ? "black_answer_quantity_slot" :
                "black_answer_single_person_slot");
        }

        /// <summary>
        /// Prefers the localized text component over a plain Text component, and returns empty when
        /// the component has neither.
        /// </summary>
        private static string NativeText(Component component)
        {
            if (component == null)
            {
                return string.Empty;
            }
            LocalizationUIText localized = component.GetComponent<LocalizationUIText>();
            if (localized != null)
            {
                return localized.GetText();
            }
            Text text = component.GetComponent<Text>();
            return text == null ? string.Empty : text.text;
        }

        /// <summary>
        /// Claims only an Enter or Space press made this frame, on the map, with no fade or menu.
        /// It covers buttons inside a visible confirm or result panel, and anything under a
        /// SpecialAnswerPanelController while the surface is owned.
        /// </summary>
        internal static bool OwnsKeyboardSubmit(Selectable target)
        {
            if (target == null || !Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.KeypadEnter) &&
                !Input.GetKeyDown(KeyCode.Space) ||
                !IsMap() || Initiate.IsFading || MenuOpen())
            {
                return false;
            }
            UIRoot root = UIRoot.GetInstance;
            if (root == null)
            {
                return false;
            }
            if (Shown(root.ConfirmPanel) && target.transform.IsChildOf(root.ConfirmPanel.transform) ||
                Shown(root.ResultPanel) && target.transform.IsChildOf(root.ResultPanel.transform))
            {
                return true;
            }
            return OwnSurface() && target.GetComponentInParent<SpecialAnswerPanelController>() != null;
        }
    }

    /// <summary>
    /// A Harmony prefix that returns false skips Button.OnSubmit, so the game's submit does not run
    /// alongside this handler's Enter handling.
    /// </summary>
    [HarmonyPatch(typeof(Button), nameof(Button.OnSubmit))]
    internal static class BlackAnswerButtonKeyboardSubmitPatch
    {
        private static bool Prefix(Button __instance) =>
            !BlackGuanyinAnswerHandler.OwnsKeyboardSubmit(__instance);
    }

    /// <summary>
    /// The same suppression applies to Toggle submit.
    /// </summary>
    [HarmonyPatch(typeof(Toggle), nameof(Toggle.OnSubmit))]
    internal static class BlackAnswerTabKeyboardSubmitPatch
    {
        private static bool Prefix(Toggle __instance) =>
            !BlackGuanyinAnswerHandler.OwnsKeyboardSubmit(__instance);
    }
}
