/*
 * Gives keyboard focus and speech to one DLC's ending scene by rebuilding, on each Tick, a list of
 * focus items from whichever native panel is visible: the wrong-answer panel, the name picker, or
 * the current question with its submit button. Focus is kept by item id across rebuilds and reset
 * to the first item when the surface changes. Static fields are shared with the two Harmony
 * patches below. One marks a status switch so no items are offered until the switch settles. The
 * other stops Button.OnSubmit on the ending's own buttons so a key does not act twice.
 */
namespace UnheardAccessibility;

using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
/// <summary>
/// Keyboard focus and speech for the ending scene: the room question and its submit button,
/// the name picker, and the wrong-answer panel.
/// </summary>
internal sealed class BlackGuanyinEndingHandler {
    /// <summary>
    /// Rebuilt from scratch by every Refresh; _index always points into it, or is 0 when it is
    /// empty.
    /// </summary>
    private readonly List<FocusItem> _items = new();
    /// <summary>
    /// Static because the patches reach this state through static methods; _logic is cached until
    /// Reset, and Unity's null check makes a destroyed instance be looked up again.
    /// </summary>
    private static ThirdDLCEndingLogic _logic, _switchingLogic;
    private static int _switchingIndex;
    private int _index;
    /// <summary>
    /// Names the visible panel plus question index, such as "question:2"; a different value on the
    /// next Refresh sends focus back to item 0.
    /// </summary>
    private string _surface = string.Empty;
    private ThirdDLCEndingLogic _boundLogic;
    private ThirdDLCEndingFrameNameUI _hoveredFrame;
    private Button _questionButton, _cancelButton, _submitButton, _wrongBackButton;
    private Text _questionText;
    private static bool Shown(GameObject target) { return target != null && target.activeInHierarchy; }
    /// <summary>
    /// Returns null unless both the scene name and the current DLC id match, so every caller treats
    /// null as "not in this ending".
    /// </summary>
    private static ThirdDLCEndingLogic CurrentLogic() {
        if (SceneManager.GetActiveScene().name != "ThirdDLCEnding") return null;
        GameSaveManager save = MonoSingleton<GameSaveManager>.GetInstance;
        if (save == null || !save.IsDlcGame() || save.GetCurrentDlcID() != 1205600u) return null;
        if (_logic == null) _logic = Object.FindObjectOfType<ThirdDLCEndingLogic>();
        return _logic;
    }
    /// <summary>
    /// Focus is given back while the main menu, its options or its confirm dialog is visible.
    /// </summary>
    private static bool MenuOpen() {
        UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
        return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) ||
            menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject));
    }
    internal bool OwnsFocus { get { return CurrentLogic() != null && !MenuOpen(); } }

    internal void Reset() {
        ResetFocus();
        _logic = null; _switchingLogic = null; _boundLogic = null;
        _hoveredFrame = null;
        _questionButton = _cancelButton = _submitButton = _wrongBackButton = null;
        _questionText = null;
    }
    /// <summary>
    /// Unhovers the highlighted frame before the list is dropped, so no frame is left marked
    /// Hovered.
    /// </summary>
    private void ResetFocus() { Hover(null); _items.Clear(); _index = 0; _surface = string.Empty; }
    /// <summary>Marks the logic as switching when the native GotoNextStatus call begins.</summary>
    internal static void BeginTransition(ThirdDLCEndingLogic logic) {
        // Records the index at the moment of switching so Transitioning can tell when it has moved
        // on.
        if (CurrentLogic() != logic) return;
        _switchingLogic = logic; _switchingIndex = logic.CurrentIndex;
    }
    private static bool Transitioning(ThirdDLCEndingLogic logic) {
        bool blackFade = logic.FadeImage != null && logic.FadeImage.color.a > 0f;
        // The switch counts as finished only when the index differs from the recorded one, is
        // still inside LevelActorsRootList and the fade is clear; for example, recorded 2, now 3
        // with 5 entries and alpha 0 clears it, while index 5 keeps it switching.
        if (_switchingLogic == logic && logic.CurrentIndex != _switchingIndex &&
            logic.CurrentIndex < logic.LevelActorsRootList.Count && !blackFade) _switchingLogic = null;
        return Initiate.IsFading || blackFade || _switchingLogic == logic;
    }
    /// <summary>
    /// Claims the key whenever this handler owns focus, even if there is nothing to speak.
    /// </summary>
    internal bool RepeatFocus() {
        if (!OwnsFocus) return false;
        Refresh();
        if (_items.Count > 0) Speak();
        return true;
    }
    internal bool Tick() {
        // Returning false lets other handlers take the frame; the list is cleared once so stale
        // items are not spoken later.
        if (!OwnsFocus) {
            if (_items.Count > 0) ResetFocus();
            return false;
        }
        bool changed = Refresh();
        // This scene has no stable EventSystem selection and Unity otherwise reports focus forever.
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        // During a transition the list is empty, but the frame is still claimed.
        if (_items.Count == 0) return true;
        bool previous = Input.GetKeyDown(KeyCode.UpArrow), next = Input.GetKeyDown(KeyCode.DownArrow);
        // Clamped, not wrapped: at either end the same item is spoken again.
        if (previous || next) { _index = Mathf.Clamp(_index + (previous ? -1 : 1), 0, _items.Count - 1); Speak(); }
        else if (Input.GetKeyDown(KeyCode.Home)) { _index = 0; Speak(); }
        else if (Input.GetKeyDown(KeyCode.End)) { _index = _items.Count - 1; Speak(); }
        else if (Input.GetKeyDown(KeyCode.Backspace)) {
            // Backspace works only where a "black-ending-back" item exists, which is the picker or
            // the wrong-answer panel.
            FocusItem item = _items.FirstOrDefault(i => i.Id == "black-ending-back");
            if (item != null) Activate(item);
        } else if (Input.GetKeyDown(KeyCode.Delete)) {
            // Delete acts only on the question item; it opens the answer panel if needed and
            // clears the locked frame, then rebuilds the list.
            FocusItem item = _items[_index];
            ThirdDLCEndingLogic logic = CurrentLogic();
            if (item.Id == "black-ending-question" && EnsureAnswerPanel(logic)) {
                DlcAnswerDeleteHandler.Clear(logic.AnswerPanel.CurrentLockFrame, Loc.Get("black_answer_single_person_slot"), () => Refresh());
            }
        } else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) Activate(_items[_index]);
        else if (changed) Speak();
        return true;
    }
    private void Activate(FocusItem item) {
        // After success, focus may have been handed away, for example by a menu opening, and then
        // nothing more is said.
        if (!item.ActivateNow()) { Fail(item.Id); return; }
        if (!OwnsFocus) return;
        Refresh();
        // Items with a Success text speak that confirmation in place of their description.
        if (item.Success != null) ScreenReader.Say(item.GetActivationSpeechText());
        else if (_items.Count > 0) Speak();
    }
    private static void Fail(string action) {
        Main.Log.LogWarning("Black Guanyin ending action unavailable: " + action);
        ScreenReader.Say(Loc.Get("black_answer_failed"));
    }
    private void Hover(ThirdDLCEndingFrameNameUI frame) {
        if (_hoveredFrame != null && _hoveredFrame != frame) _hoveredFrame.Hovered = false;
        _hoveredFrame = frame;
        if (frame != null) frame.Hovered = true;
    }
    private void Speak() {
        FocusItem item = _items[_index];
        Hover(item.Target == null ? null : item.Target.GetComponent<ThirdDLCEndingFrameNameUI>());
        ScreenReader.Say(item.GetSpeechText());
    }
    /// <summary>
    /// Binding is redone only when the logic instance changes; for the same instance it returns the
    /// earlier result, so a failed bind is logged once and not retried.
    /// </summary>
    private bool Bind(ThirdDLCEndingLogic logic) {
        if (_boundLogic == logic) return _questionButton != null && _cancelButton != null && _submitButton != null && _wrongBackButton != null && _questionText != null;
        _boundLogic = logic;
        // The question button has no fixed path, so it is found by its persistent onClick listener
        // that calls OnClickAnswerBtn on this logic.
        _questionButton = Object.FindObjectsOfType<Button>().FirstOrDefault(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount()).Any(
            i => b.onClick.GetPersistentTarget(i) == logic && b.onClick.GetPersistentMethodName(i) == "OnClickAnswerBtn"));
        if (logic.AnswerPanel != null) {
            Transform answer = logic.AnswerPanel.transform;
            _cancelButton = Child<Button>(answer, "CancelBtn");
            _submitButton = Child<Button>(answer, "SubmitBtn");
            _questionText = Child<Text>(answer, "Headline/Text");
        }
        if (logic.WrongAnswerPanelGo != null) _wrongBackButton = Child<Button>(logic.WrongAnswerPanelGo.transform, "Cancel");
        bool ready = _questionButton != null && _cancelButton != null && _submitButton != null && _wrongBackButton != null && _questionText != null;
        if (!ready) Fail("native ending bindings");
        return ready;
    }
    private static T Child<T>(Transform parent, string path) where T : Component {
        Transform child = parent.Find(path);
        return child == null ? null : child.GetComponent<T>();
    }
    /// <summary>
    /// Panels are checked in priority order: wrong answer, then picker, then question. Returns true
    /// when the surface changed or nothing was focused before.
    /// </summary>
    private bool Refresh() {
        string previousSurface = _surface;
        string previousId = _index < _items.Count ? _items[_index].Id : null;
        _items.Clear();
        ThirdDLCEndingLogic logic = CurrentLogic();
        if (logic == null || !Bind(logic)) return false;
        // During a transition the surface is still recorded, so the first surface after it counts
        // as changed and is announced.
        if (Transitioning(logic)) { _surface = "transition"; Hover(null); return false; }
        if (Shown(logic.WrongAnswerPanelGo)) { _surface = "wrong"; AddButton(_wrongBackButton, "black-ending-back", () => Loc.Get("black_answer_slot", ReflectionHelper.GetPanelText(logic.WrongAnswerPanelGo), NativeText(_wrongBackButton.GetComponentInChildren<Text>()))); }
        else if (Shown(logic.ChooseNamePanel.gameObject)) BuildPicker(logic);
        else BuildQuestions(logic);
        bool surfaceChanged = previousSurface != _surface;
        // If the previous id is gone from the new list, FindIndex gives -1, which falls back to 0.
        _index = surfaceChanged ? 0 : _items.FindIndex(i => i.Id == previousId);
        if (_index < 0) _index = 0;
        return surfaceChanged || previousId == null;
    }
    private bool EnsureAnswerPanel(ThirdDLCEndingLogic logic) {
        if (logic == null || logic.AnswerPanel == null) return false;
        // The native panel is opened only on an explicit command.
        if (!Shown(logic.AnswerPanel.gameObject)) _questionButton.onClick.Invoke();
        ThirdDLCEndingFrameNameUI frame = logic.AnswerPanel.CurrentLockFrame;
        if (frame == null || !Shown(frame.gameObject)) return false;
        // Init is run on the locked frame each time before it is used or cleared.
        frame.Init();
        return true;
    }
    private void BuildQuestions(ThirdDLCEndingLogic logic) {
        _surface = "question:" + logic.CurrentIndex;
        // Activation opens the answer panel, then sends a pointer click to the current locked
        // frame through ReflectionHelper.
        _items.Add(new FocusItem { Id = "black-ending-question", Target = _questionButton.gameObject, Describe = () => DescribeQuestion(logic), Hint = Loc.Get("press_to_interact"), Activate = () => EnsureAnswerPanel(logic) && ReflectionHelper.InvokePointerClick(logic.AnswerPanel.CurrentLockFrame) });
        _items.Add(new FocusItem { Id = "black-ending-submit", Target = _submitButton.gameObject, Label = Loc.Get("submit"), Hint = Loc.Get("press_to_interact"), Activate = () => { if (!EnsureAnswerPanel(logic) || !_submitButton.IsActive() || !_submitButton.IsInteractable()) return false; _submitButton.onClick.Invoke(); return true; } });
    }
    /// <summary>
    /// The question number is 1-based; index 0 with 3 rooms gives "1" of "3" and the place key
    /// "black_ending_place_0". The selection state follows after "。".
    /// </summary>
    private string DescribeQuestion(ThirdDLCEndingLogic logic) {
        ThirdDLCEndingFrameNameUI frame = logic.AnswerPanel.CurrentLockFrame;
        string state = frame != null && frame.Flagged ? Loc.Get("answer_selected_state", frame.NameText.text) : Loc.Get("answer_not_selected_state");
        return Loc.Get("black_ending_question", logic.CurrentIndex + 1, logic.LevelRoomsRootList.Count,
            Loc.Get("black_ending_place_" + logic.CurrentIndex), NativeText(logic.LevelTime), NativeText(_questionText)) + "。" + state;
    }
    private void BuildPicker(ThirdDLCEndingLogic logic) {
        _surface = "picker:" + logic.CurrentIndex;
        foreach (AnswerNameUI answer in logic.ChooseNamePanel.AnswerNameList) {
            // Uninitialised, hidden or unlabeled names are skipped so no empty entry is spoken.
            if (answer == null || !answer.inited || !Shown(answer.gameObject)) continue;
            LocalizationUIText label = answer.GetComponentInChildren<LocalizationUIText>();
            if (label == null || string.IsNullOrWhiteSpace(label.GetText())) continue;
            AnswerNameUI target = answer;
            // Ids use the instance id, so focus stays on the same name across rebuilds; picking a
            // name also hides the picker.
            _items.Add(new FocusItem { Id = "black-ending-name:" + answer.GetInstanceID(), Target = answer.gameObject, Describe = () => Loc.Get("black_answer_choose_person", label.GetText()), Success = () => Loc.Get("selection_success", label.GetText()), Hint = Loc.Get("press_to_interact"), Activate = () => { if (!ReflectionHelper.InvokePointerClick(target)) return false; logic.OnHideChooseNamePanel(); return true; } });
        }
        // Back is always appended last and only hides the picker.
        _items.Add(new FocusItem { Id = "black-ending-back", Label = Loc.Get("back"), Hint = Loc.Get("press_to_interact"), Activate = () => { logic.OnHideChooseNamePanel(); return true; } });
    }
    private void AddButton(Button button, string id, System.Func<string> describe) {
        // Hidden or non-interactable buttons are left out, so the wrong-answer panel can yield
        // zero items.
        if (button == null || !button.IsActive() || !button.IsInteractable()) return;
        _items.Add(new FocusItem { Id = id, Target = button.gameObject, Describe = describe, Hint = Loc.Get("press_to_interact"), Activate = () => { button.onClick.Invoke(); return true; } });
    }
    /// <summary>
    /// Prefers the localization component's text over the raw Text value.
    /// </summary>
    private static string NativeText(Text text) { if (text == null) return string.Empty; LocalizationUIText localized = text.GetComponent<LocalizationUIText>(); return localized == null ? text.text : localized.GetText(); }
    internal static bool OwnsKeyboardSubmit(Button target) {
        // Acts only on the frame a submit key goes down, so other submit paths pass through
        // untouched.
        if (target == null || !Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.KeypadEnter)) return false;
        ThirdDLCEndingLogic logic = CurrentLogic();
        if (logic == null || MenuOpen()) return false;
        // True for buttons inside the answer panel, the name picker or the wrong-answer panel, or
        // for the question button found by its listener.
        return target.GetComponentInParent<ThirdDLCEndingAnswerPanel>() == logic.AnswerPanel ||
            target.GetComponentInParent<ThirdDLCEndingChooseNamePanel>() == logic.ChooseNamePanel ||
            target.transform.IsChildOf(logic.WrongAnswerPanelGo.transform) ||
            Enumerable.Range(0, target.onClick.GetPersistentEventCount()).Any(i => target.onClick.GetPersistentTarget(i) == logic &&
                target.onClick.GetPersistentMethodName(i) == "OnClickAnswerBtn");
    }
}

/// <summary>
/// Skips the native keyboard submit on the ending's own buttons, whose keys the handler
/// already turns into actions.
/// </summary>
[HarmonyPatch(typeof(Button), nameof(Button.OnSubmit))]
internal static class BlackEndingKeyboardSubmitPatch {
    /// <summary>
    /// A Harmony prefix that returns false skips the native OnSubmit.
    /// </summary>
    private static bool Prefix(Button __instance) { return !BlackGuanyinEndingHandler.OwnsKeyboardSubmit(__instance); }
}

/// <summary>Marks the ending as switching just before its status swaps and fade begin.</summary>
[HarmonyPatch(typeof(ThirdDLCEndingLogic), "GotoNextStatus")]
internal static class BlackEndingTransitionPatch {
    /// <summary>
    /// Runs before GotoNextStatus, so BeginTransition records the index from before the switch.
    /// </summary>
    private static void Prefix(ThirdDLCEndingLogic __instance) { BlackGuanyinEndingHandler.BeginTransition(__instance); }
}
