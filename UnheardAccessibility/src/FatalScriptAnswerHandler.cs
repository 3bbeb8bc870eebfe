/*
 * Gives keyboard and screen-reader access to the answer panels of one DLC map level. When its
 * surface is on screen, Tick rebuilds a flat list of focus items, from either the name picker or
 * the answer frames, and handles arrow, Home, End, Backspace, Delete and Enter keys against it.
 * Item ids are built from instance IDs, so focus can be found again after each rebuild. _returnId
 * and _pendingId carry the wanted focus across a picker round-trip or an add or delete action.
 * Harmony prefixes keep the game's submit handlers off keys this handler owns and gate the movie's
 * key wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using InControl;

namespace UnheardAccessibility
{
    internal sealed class FatalScriptAnswerHandler
    {
        /// <summary>
        /// Flat focus list, rebuilt by Refresh on every Tick, RepeatFocus and successful
        /// activation.
        /// </summary>
        private readonly List<FocusItem> _items = new List<FocusItem>();
        /// <summary>
        /// Position in _items; Refresh resets it after each rebuild, so it is never left pointing
        /// past the end of a non-empty list.
        /// </summary>
        private int _index;
        /// <summary>
        /// Names the surface the list was built from: "picker", "opening" or "answers:" plus the
        /// panel's instance ID, so a change of panel counts as a change of surface.
        /// </summary>
        private string _surface = string.Empty;
        /// <summary>
        /// Id of the answer frame that opened the picker; Refresh returns focus to it once the
        /// picker closes.
        /// </summary>
        private string _returnId;
        /// <summary>
        /// One-shot focus target set by add and delete actions; the next Refresh uses it ahead of
        /// any other choice and then clears it.
        /// </summary>
        private string _pendingId;
        /// <summary>
        /// Frame whose Hovered flag this handler turned on, kept so the flag can be turned off
        /// again.
        /// </summary>
        private NameFrameUI _hoveredFrame;

        /// <summary>
        /// True only in the two named scenes while the game manager's DLC tag matches the story
        /// handler's id.
        /// </summary>
        internal static bool IsMap()
        {
            var scene = SceneManager.GetActiveScene().name;
            if (scene != "FreeDLCLevel1" && scene != "FreeDLCLevel2")
                return false;
            return GameMgr.GetInstance != null
                && GameMgr.GetInstance.DlcVersionTag == FatalScriptStoryHandler.FatalId;
        }

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        /// <summary>
        /// Any visible main-menu background, options background or double-check dialog makes the
        /// handler stand down.
        /// </summary>
        private static bool MenuOpen()
        {
            var controller = Object.FindObjectOfType<UIMainMenuComponent>();
            return controller != null && (Shown(controller.Background)
                || Shown(controller.OptionBackground)
                || controller.DoubleCheckCom != null
                    && Shown(controller.DoubleCheckCom.gameObject));
        }

        /// <summary>
        /// Owns input only on the special answer panel, outside the question list, with no confirm,
        /// result or ending panel over it.
        /// </summary>
        private static bool OwnSurface()
        {
            if (!IsMap() || Initiate.IsFading || MenuOpen())
                return false;
            var root = UIRoot.GetInstance;
            return root != null && Shown(root.AnswerPanel)
                && root.AnswerPanel.GetComponent<SpecialAnswerPanelController>() != null
                && !DlcQuestionListHandler.IsList(root)
                && !Shown(root.ConfirmPanel) && !Shown(root.ResultPanel)
                && !Shown(root.EndingPanel);
        }

        internal bool OwnsFocus { get { return OwnSurface(); } }

        /// <summary>
        /// Hover(null) runs first so the game frame's Hovered flag is cleared before the reference
        /// is dropped.
        /// </summary>
        internal void Reset()
        {
            Hover(null);
            _items.Clear();
            _index = 0;
            _surface = string.Empty;
            _returnId = null;
            _pendingId = null;
        }

        /// <summary>
        /// Returns true whenever the surface is owned, even when the list is empty, so the caller
        /// treats the request as handled.
        /// </summary>
        internal bool RepeatFocus()
        {
            if (!OwnSurface()) return false;
            Refresh();
            if (_items.Count > 0) Speak();
            return true;
        }

        internal bool Tick()
        {
            if (!OwnSurface())
            {
                // Clearing on leave keeps stale ids from steering focus when the surface next
                // opens.
                if (_items.Count > 0) Reset();
                return false;
            }
            var changed = Refresh();

            // Keeps the EventSystem selection empty while this list drives focus.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
            if (_items.Count == 0) return true;

            var down = Input.GetKeyDown(KeyCode.DownArrow);
            var up = Input.GetKeyDown(KeyCode.UpArrow);
            if (down || up)
            {
                // No wrap-around: at index 0, Up gives -1, which is clamped to 0, and the same
                // item is spoken again.
                _index = Mathf.Clamp(_index + (up ? -1 : 1), 0, _items.Count - 1);
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Home))
            {
                _index = 0;
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.End))
            {
                _index = _items.Count - 1;
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                // Acts only when the current list has a back item.
                var back = _items.FirstOrDefault(
                    item => item.Id == "fatal-back");
                if (back != null) Activate(back);
            }
            else if (Input.GetKeyDown(KeyCode.Delete))
            {
                // The Delete key clears a frame only when the focused item maps to one; the
                // refresh callback then rebuilds the list.
                var frame = DlcAnswerDeleteHandler.FocusedFrame(
                    _items[_index], "fatal");
                if (frame != null)
                    DlcAnswerDeleteHandler.Clear(
                        frame,
                        SlotLabel(frame.GetComponentInParent<
                            SpAnswerPanelDLCBase>(), frame),
                        () => Refresh());
            }
            else if (Input.GetKeyDown(KeyCode.Return)
                || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Activate(_items[_index]);
            }
            else if (changed) Speak();
            return true;
        }

        /// <summary>
        /// A false result from ActivateNow means the action failed, so it is logged and announced.
        /// After success, the activation may have closed the surface, so speech only follows while
        /// the surface is still owned.
        /// </summary>
        private void Activate(FocusItem item)
        {
            if (!item.ActivateNow())
            {
                Main.Log.LogWarning(
                    "Fatal Script answer action failed: " + item.Id);
                ScreenReader.Say(Loc.Get("fatal_answer_failed"));
                return;
            }
            if (OwnSurface())
            {
                Refresh();
                if (item.Success != null)
                    ScreenReader.Say(item.GetActivationSpeechText());
                else if (_items.Count > 0) Speak();
            }
        }

        /// <summary>
        /// Turns off the old frame's flag only when it differs from the new one, so re-hovering the
        /// same frame never flickers it off.
        /// </summary>
        private void Hover(NameFrameUI frame)
        {
            if (_hoveredFrame != null && _hoveredFrame != frame)
                _hoveredFrame.Hovered = false;
            _hoveredFrame = frame;
            if (frame != null) frame.Hovered = true;
        }

        /// <summary>
        /// Hovers the item's frame, if it has one, so the game's highlight follows spoken focus.
        /// </summary>
        private void Speak()
        {
            var target = _items[_index].Target;
            Hover(target == null ? null : target.GetComponent<NameFrameUI>());
            ScreenReader.Say(_items[_index].GetSpeechText());
        }

        /// <summary>
        /// The focus target is _pendingId if set; otherwise, on leaving the picker, _returnId;
        /// otherwise, on any other surface change, nothing; else the old id. Example: activating
        /// frame X stores its id, and the picker opens with no frame items, so focus falls to index
        /// 0. Closing the picker changes the surface from "picker" and focus returns to X. The
        /// fallbacks are the first frame item, then index 0. Returns true on a surface change or
        /// when nothing was focused before, which makes Tick speak.
        /// </summary>
        private bool Refresh()
        {
            var oldId = _index < _items.Count ? _items[_index].Id : null;
            var oldSurface = _surface;
            _items.Clear();
            var root = UIRoot.GetInstance;
            if (Shown(root.AnswerChooseNamePanel)) BuildPicker(root);
            else BuildAnswers(root);

            var changed = oldSurface != _surface;
            var desired = _pendingId ?? (changed && oldSurface == "picker"
                ? _returnId : changed ? null : oldId);
            _pendingId = null;
            _index = _items.FindIndex(i => i.Id == desired);
            if (_index < 0)
                _index = _items.FindIndex(i => i.Id.StartsWith("fatal-frame:"));
            if (_index < 0) _index = 0;
            return changed || oldId == null;
        }

        /// <summary>
        /// Skips names that are null, not yet inited, hidden or without text; the back item is
        /// always added last.
        /// </summary>
        private void BuildPicker(UIRoot root)
        {
            _surface = "picker";
            var picker = root.AnswerChooseNamePanel.GetComponent<
                ChooseAnswerPanelController>();
            foreach (var source in picker.AnswerNameList)
            {
                if (source == null || !source.inited
                    || !Shown(source.gameObject)) continue;
                var target = source;
                var localized = source
                    .GetComponentInChildren<LocalizationUIText>();
                if (localized == null
                    || string.IsNullOrWhiteSpace(localized.GetText()))
                    continue;
                // The text is read inside the lambdas, so speech uses the label current at the
                // moment it is spoken.
                _items.Add(new FocusItem {
                    Id = "fatal-name:" + source.GetInstanceID(),
                    Target = source.gameObject,
                    Describe = () => DlcQuestionListHandler.DescribeChoice(
                        root, target, localized.GetText()),
                    Success = () => Loc.Get("selection_success",
                        localized.GetText()),
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () => ReflectionHelper.InvokePointerClick(target)
                });
            }
            _items.Add(new FocusItem { Id = "fatal-back",
                Label = Loc.Get("back"),
                Hint = Loc.Get("press_to_interact"),
                Activate = () => { root.OnCloseAnswerChooseNamePanel(); return true; }
            });
        }

        /// <summary>
        /// With no DLC answer panel under AnswerPanel, the surface is "opening" and the list stays
        /// empty.
        /// </summary>
        private void BuildAnswers(UIRoot root)
        {
            var panel = root.AnswerPanel.GetComponentInChildren<
                SpAnswerPanelDLCBase>();
            if (panel == null)
            {
                _surface = "opening";
                return;
            }
            _surface = "answers:" + panel.GetInstanceID();
            var frames = Frames(panel);
            if (frames != null)
            {
                foreach (var source in frames)
                {
                    if (source == null || !Shown(source.gameObject)) continue;
                    var target = source;
                    var id = FrameId(target);
                    // The slot label is computed lazily, so it reflects the frame's Index at
                    // speech time.
                    Func<string> context = () => SlotLabel(panel, target);
                    _items.Add(new FocusItem {
                        Id = id,
                        Target = target.gameObject,
                        Describe = () => Loc.Get("fatal_answer_slot",
                            context(), Selection(target)),
                        Hint = Loc.Get("press_to_interact"),
                        Activate = () => {
                            // Remembers this frame so that closing the picker it opens returns
                            // focus here.
                            _returnId = id;
                            return ReflectionHelper.InvokePointerClick(target);
                        }
                    });
                    // Adds an add-slot item only while the add button is interactable and the
                    // count is below its maximum.
                    if (target.AddBtn != null
                        && target.AddBtn.IsInteractable()
                        && target.CurrentCount < target.MaxCount)
                        AddSlotAction("fatal-add:", target,
                            "fatal_add_slot", context, () => {
                                // The index is captured before the click. Example: adding from
                                // Index 2 gives next 3; if the updated list has at least four
                                // frames, focus moves to the frame at 3.
                                var next = target.Index + 1;
                                target.OnClickAddBtn();
                                var updated = Frames(panel);
                                if (next < updated.Count)
                                    _pendingId = FrameId(updated[next]);
                            });
                    // A delete item is offered only while more than one slot exists.
                    if (target.DeleteBtn != null
                        && target.DeleteBtn.IsInteractable()
                        && target.CurrentCount > 1)
                        AddSlotAction("fatal-delete:", target,
                            "fatal_delete_slot", context, () => {
                                // Focus moves to the frame now at the removed position, or to the
                                // last one. Example: removing Index 4 of five leaves four frames,
                                // and Math.Min(4, 3) picks 3.
                                var removed = target.Index;
                                target.OnClickDeleteBtn();
                                var remaining = Frames(panel);
                                if (remaining.Count > 0)
                                    _pendingId = FrameId(remaining[Math.Min(
                                        removed, remaining.Count - 1)]);
                            });
                }
            }
            // AddButton drops the cancel button unless it is active and interactable.
            AddButton(panel.CancelBtn, "fatal-back", "back",
                () => DlcQuestionListHandler.ReturnToList(root, true));
        }

        /// <summary>
        /// The item's target is the frame itself; Hover runs before the action so the game sees the
        /// frame highlighted when its button is pressed.
        /// </summary>
        private void AddSlotAction(string prefix, NameFrameUI frame,
            string labelKey, Func<string> context, Action action)
        {
            _items.Add(new FocusItem {
                Id = prefix + frame.GetInstanceID(),
                Target = frame.gameObject,
                Describe = () => Loc.Get(labelKey, context()),
                Hint = Loc.Get("press_to_interact"),
                Activate = () => { Hover(frame); action(); return true; }
            });
        }

        private void AddButton(Button button, string id, string labelKey,
            Action action)
        {
            if (button == null || !button.IsActive()
                || !button.IsInteractable()) return;
            _items.Add(new FocusItem { Id = id,
                Target = button.gameObject,
                Label = Loc.Get(labelKey),
                Hint = Loc.Get("press_to_interact"),
                Activate = () => { action(); return true; }
            });
        }

        /// <summary>
        /// Returns null for any other panel type, which leaves only the back item.
        /// </summary>
        private static List<NameFrameUI> Frames(SpAnswerPanelDLCBase panel)
        {
            var dlc1Panel = panel as SpAnswerPanelDLC1;
            if (dlc1Panel != null) return dlc1Panel.FrameList;
            var dlc2Panel = panel as SpAnswerPanelDLC2;
            if (dlc2Panel != null) return dlc2Panel.FrameList;
            var dlc3Panel = panel as SpAnswerPanelDLC3;
            return dlc3Panel == null ? null : dlc3Panel.FrameList;
        }

        private static string FrameId(NameFrameUI frame)
        {
            return "fatal-frame:" + frame.GetInstanceID();
        }

        /// <summary>
        /// A flagged frame reads out its chosen name; otherwise the frame is announced as
        /// unselected.
        /// </summary>
        private static string Selection(NameFrameUI frame)
        {
            return frame.Flagged
                ? Loc.Get("answer_selected_state", frame.NameText.text)
                : Loc.Get("answer_not_selected_state");
        }

        /// <summary>
        /// DLC1 slots come in pairs: even indexes are actors and odd ones are roles, numbered Index
        /// / 2 + 1, so Index 3 is the role of pair 2. Other panels number people Index + 1.
        /// </summary>
        private static string SlotLabel(SpAnswerPanelDLCBase panel,
            NameFrameUI frame)
        {
            return panel is SpAnswerPanelDLC1
                ? Loc.Get(frame.Index % 2 == 0 ? "fatal_pair_actor"
                    : "fatal_pair_role", frame.Index / 2 + 1)
                : Loc.Get("fatal_sequence_person", frame.Index + 1);
        }

        /// <summary>
        /// Prefers localized text and falls back to a plain Text component; otherwise returns an
        /// empty string.
        /// </summary>
        private static string NativeText(Component component)
        {
            if (component == null) return string.Empty;
            var localized = component
                .GetComponent<LocalizationUIText>();
            if (localized != null) return localized.GetText();
            var text = component.GetComponent<Text>();
            return text == null ? string.Empty : text.text;
        }

        /// <summary>
        /// Only on a frame where Return, keypad Enter or Space went down. True for targets inside a
        /// visible confirm or result panel, or on the owned answer surface.
        /// </summary>
        internal static bool OwnsKeyboardSubmit(Selectable target)
        {
            if (target == null || (!Input.GetKeyDown(KeyCode.Return)
                && !Input.GetKeyDown(KeyCode.KeypadEnter)
                && !Input.GetKeyDown(KeyCode.Space))) return false;
            if (!IsMap() || Initiate.IsFading || MenuOpen()) return false;
            var root = UIRoot.GetInstance;
            if (root == null) return false;
            if (Shown(root.ConfirmPanel) && target.transform
                .IsChildOf(root.ConfirmPanel.transform)) return true;
            if (Shown(root.ResultPanel) && target.transform
                .IsChildOf(root.ResultPanel.transform)) return true;
            return OwnSurface()
                && target.GetComponentInParent<SpecialAnswerPanelController>()
                    != null;
        }
    }

    [HarmonyPatch(typeof(Button), "OnSubmit")]
    internal static class FatalAnswerButtonKeyboardSubmitPatch
    {
        /// <summary>
        /// Returning false skips the game's OnSubmit, so a key this handler owns is not acted on
        /// twice.
        /// </summary>
        private static bool Prefix(Button __instance)
        {
            return !FatalScriptAnswerHandler.OwnsKeyboardSubmit(__instance);
        }
    }

    [HarmonyPatch(typeof(Toggle), "OnSubmit")]
    internal static class FatalAnswerTabKeyboardSubmitPatch
    {
        private static bool Prefix(Toggle __instance)
        {
            return !FatalScriptAnswerHandler.OwnsKeyboardSubmit(__instance);
        }
    }

    [HarmonyPatch(typeof(UIPressAnyKeyComponent), "WaitKey")]
    internal static class FatalScriptMovieKeyboardSkipPatch
    {
        /// <summary>
        /// Outside the movie, or on a component without the movie canvas, WaitKey runs as usual.
        /// There, it runs only on frames where the left mouse button or a controller button or
        /// command was released.
        /// </summary>
        private static bool Prefix(UIPressAnyKeyComponent __instance)
        {
            if (!FatalScriptStoryHandler.IsMovie()
                || __instance.GetComponent<MovieEstimationCanvas>() == null)
                return true;
            return Input.GetMouseButtonUp(0)
                || InputManager.ActiveDevice.AnyButtonWasReleased
                || InputManager.ActiveDevice.CommandWasReleased;
        }
    }
}
