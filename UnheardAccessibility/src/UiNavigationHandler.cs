/*
 * Turns whichever menu or dialog is on top into a list that the keys walk and the screen reader
 * speaks. Each frame Tick calls Refresh, which rebuilds the list, the root and the Backspace
 * action from the first open surface in a fixed order, keeping the cursor on the same item by Id
 * while the root stays the same. Tick then routes keys to Move, the item's Adjust, Activate or the
 * back action. On a new root's first frame it reads the panel's text before the item. Activate
 * sets a flag that IsActivationSuppressed holds until Enter is released.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    /// <summary>
    /// Reads the game's menus and dialogs: the pause menu, the options, confirmations, and the DLC
    /// menu with its credits. The topmost open one becomes the focus list; its own text is read
    /// when it opens.
    /// </summary>
    internal sealed class UiNavigationHandler
    {
        /// <summary>
        /// Rebuilt from empty by every Refresh, in the order the controls appear in the panel's
        /// hierarchy.
        /// </summary>
        private readonly List<FocusItem> _items = new List<FocusItem>();
        private int _index;
        /// <summary>
        /// The panel the current list was built from. It is null when no menu or dialog is open,
        /// which is how Tick and RepeatFocus tell that nothing is open.
        /// </summary>
        private GameObject _root;
        /// <summary>
        /// The root last seen by Tick. While it differs from _root the panel counts as just opened;
        /// it returns to null when every panel closes, so the same panel opening again is read
        /// again.
        /// </summary>
        private GameObject _announced;
        private System.Action _back;
        /// <summary>
        /// Credit items kept across frames, rebuilt only when the credits root changes or the cache
        /// is empty.
        /// </summary>
        private List<FocusItem> _credits;
        /// <summary>
        /// Set by Activate before the activation runs, and cleared by IsActivationSuppressed once
        /// Enter is no longer held.
        /// </summary>
        private bool _awaitRelease;

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        private static bool SubmitKeyDown
        {
            // Space counts here alongside both Enter keys, while Tick's own activation listens
            // only to the Enter keys.
            get { return Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space); }
        }

        /// <summary>
        /// After an item is activated, activation stays suppressed until Enter is released, so one
        /// press never also acts on the menu or screen that the activation opened.
        /// </summary>
        internal bool IsActivationSuppressed
        {
            get
            {
                if (_awaitRelease && (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))) return true;
                // Only a held Enter key keeps the suppression; Space does not. Reading the
                // property is what clears the flag, so suppression ends on the first read after
                // the release.
                _awaitRelease = false;
                return false;
            }
        }

        /// <summary>
        /// The fullscreen check of the options is changed here with Enter, Left and Right, so the
        /// native submit on it would flip it a second time.
        /// </summary>
        internal static bool ShouldSuppressDisplayModeSubmit(Button button)
        {
            if (button == null || !SubmitKeyDown) return false;
            UIMainMenuOption option = button.GetComponentInParent<UIMainMenuOption>();
            // True only for the options' own BtnFullScreen, found through an active, enabled
            // UIMainMenuOption above the button, and only on a frame when a submit key went down.
            return option != null && option.isActiveAndEnabled && option.BtnFullScreen == button;
        }

        internal void Reset()
        {
            // Clears the list and caches but leaves _awaitRelease, so a pending Enter release
            // still holds activation back.
            _items.Clear();
            _index = 0;
            _root = null;
            _announced = null;
            _back = null;
            _credits = null;
        }

        internal bool RepeatFocus()
        {
            // Refresh runs first, so the repeat reads the current state. The method returns true
            // whenever a panel is open, even one with no items, and false only when none is.
            if (Refresh() == null) return false;
            if (_items.Count > 0) Speak(false);
            return true;
        }

        internal void Tick()
        {
            if (Refresh() == null)
            {
                // On closing, the state is left only if a panel had been announced, so this
                // happens once per opening; clearing _announced lets a reopened panel be read as
                // new.
                if (_announced != null) AccessStateManager.Exit(AccessStateManager.State.UiNavigation);
                _announced = null;
                return;
            }
            AccessStateManager.Enter(AccessStateManager.State.UiNavigation);
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            // Returning before _announced is set means a panel that opens empty is still announced
            // on the first frame it has items.
            if (_items.Count == 0) return;
            bool opened = _root != _announced;
            // Set before the keys are read. If a key is handled on the opening frame, its speech
            // takes the place of the opening announcement, which is never made later.
            _announced = _root;

            bool up = Input.GetKeyDown(KeyCode.UpArrow);
            bool left = Input.GetKeyDown(KeyCode.LeftArrow);
            if (up || Input.GetKeyDown(KeyCode.DownArrow))
            {
                Move(Mathf.Clamp(_index + (up ? -1 : 1), 0, _items.Count - 1));
            }
            else if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
            {
                Move(Input.GetKeyDown(KeyCode.Home) ? 0 : _items.Count - 1);
            }
            else if (left || Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (_items[_index].AdjustNow(left ? -1 : 1)) Speak(false);
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Activate(_items[_index]);
            }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                if (_back != null) _back();
            }
            else if (opened)
            {
                Speak(true);
            }
        }

        private void Move(int index)
        {
            _index = index;
            FocusItem item = _items[_index];
            if (DlcMenuCreditsHandler.OwnsTarget(item.Target)) DlcMenuCreditsHandler.Reveal(_root, item.Target);
            Speak(false);
        }

        private void Activate(FocusItem item)
        {
            // Raised before the call, so even a failed activation waits for Enter to be released.
            _awaitRelease = true;
            if (!item.ActivateNow())
            {
                string failure = item.GetFailureText();
                ScreenReader.Say(failure.Length > 0 ? failure : Loc.Get("ui_action_failed"));
                return;
            }
            // A panel that the activation opened is read on the next frame; on the same panel the
            // item tells its result.
            if (Refresh() == _announced && _items.Count > 0)
            {
                string success = item.GetActivationSpeechText();
                // Items with a Success text or no Adjust speak their activation text. An
                // adjustable item without Success, like a toggle, is read afresh from the rebuilt
                // list, so after a click it says its label followed by ：开 or ：关.
                ScreenReader.Say(item.Success != null || item.Adjust == null ? success : _items[_index].GetSpeechText());
            }
        }

        private void Speak(bool opened)
        {
            string speech = _items[_index].GetSpeechText();
            // The panel's own text comes first only on opening, and never for the credits root. It
            // is joined to the item with a Chinese full stop: panel text, 。, then the item.
            string text = opened && DlcMenuCreditsHandler.ForRoot(_root) == null ? ReflectionHelper.GetPanelText(_root) : string.Empty;
            ScreenReader.Say(text.Length > 0 ? text + "。" + speech : speech);
        }

        /// <summary>Builds the items of the topmost open menu or dialog, or returns null when none is open.</summary>
        private GameObject Refresh()
        {
            string previous = _index < _items.Count ? _items[_index].Id : null;
            GameObject oldRoot = _root;
            _items.Clear();
            _back = null;
            _root = null;
            UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
            UIMainMenuDLCMenu dlc = Object.FindObjectOfType<UIMainMenuDLCMenu>();
            UICreditComponent credits = DlcMenuCreditsHandler.GetOpenPanel();
            GameObject pending = DlcNewGameContext.GetActiveDoubleCheck();
            // The branches run in priority order and only the first match builds, so a
            // confirmation wins over the menu beneath it and the options win over the background.
            if (pending != null)
            {
                if (!DlcNewGameContext.IsPendingDoubleCheck(oldRoot))
                    DebugLogger.LogDlcAudit("DLC new game confirmation opened: " + DlcAppId(dlc));
                BuildPanel(pending, () => dlc.OnClickCancel());
            }
            else if (credits != null)
            {
                // The list is read once per opening of the credits.
                if (oldRoot != credits.gameObject || _credits == null) _credits = DlcMenuCreditsHandler.BuildItems(credits);
                _root = credits.gameObject;
                _items.AddRange(_credits);
                _back = () => DlcMenuCreditsHandler.Close(credits);
            }
            else if (dlc != null && dlc.DoubleCheckCom != null && Shown(dlc.DoubleCheckCom.gameObject))
            {
                BuildPanel(dlc.DoubleCheckCom.gameObject, () => dlc.OnClickCancel());
            }
            else if (menu != null && menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject))
            {
                BuildPanel(menu.DoubleCheckCom.gameObject, () => Escape(menu));
            }
            else if (dlc != null)
            {
                BuildPanel(dlc.gameObject, () => dlc.OnClickBackToMenu());
                AddDownload(dlc);
            }
            else if (menu != null && Shown(menu.OptionBackground))
            {
                BuildPanel(menu.OptionBackground, () => Escape(menu));
            }
            else if (menu != null && Shown(menu.Background))
            {
                BuildPanel(menu.Background, () => Escape(menu));
            }
            // On the same root the cursor goes to the previous Id's new position, or to 0 when
            // that item is gone, since FindIndex gives -1 and Max lifts it. A new root always
            // starts at 0.
            _index = _root == oldRoot ? Mathf.Max(0, _items.FindIndex(item => item.Id == previous)) : 0;
            return _root;
        }

        private static void Escape(UIMainMenuComponent menu)
        {
            if (!ReflectionHelper.Invoke(menu, "_escapeClick", true)) ScreenReader.Say(Loc.Get("ui_action_failed"));
        }

        /// <summary>The panel's controls in hierarchy order: buttons, toggles, sliders and drop-downs.</summary>
        private void BuildPanel(GameObject root, System.Action back)
        {
            _root = root;
            _back = back;
            List<Button> buttons = ReflectionHelper.GetButtons(root);
            // Without includeInactive, controls on inactive objects are skipped. Each control
            // takes the first type test it passes, so the check-button test comes before the plain
            // Button test.
            foreach (Selectable control in root.GetComponentsInChildren<Selectable>())
            {
                string id = "ui:" + control.GetInstanceID();
                if (control is UIMainMenuCheckButton check && check.IsActive())
                {
                    // Enter and both arrows all send a click, so either arrow flips the check; the
                    // direction is not used.
                    _items.Add(new FocusItem
                    {
                        Id = id, Target = check.gameObject,
                        Describe = () => Loc.Get("ui_toggle", ReflectionHelper.GetButtonLabel(check), Loc.Get(check.IsCheck() ? "ui_on" : "ui_off")),
                        Activate = () => ReflectionHelper.InvokePointerClick(check),
                        Adjust = direction => ReflectionHelper.InvokePointerClick(check)
                    });
                }
                else if (control is Button button && buttons.Contains(button))
                {
                    _items.Add(new FocusItem
                    {
                        Id = id, Target = button.gameObject, Label = ReflectionHelper.GetButtonLabel(button),
                        Activate = () => ReflectionHelper.InvokePointerClick(button)
                    });
                }
                else if (control is Toggle toggle && toggle.IsActive())
                {
                    // A toggle that cannot be interacted with is still listed and marked Disabled,
                    // whereas sliders and drop-downs that cannot be interacted with are left out.
                    _items.Add(new FocusItem
                    {
                        Id = id, Target = toggle.gameObject, Disabled = !toggle.IsInteractable(),
                        Describe = () => Loc.Get("ui_toggle", ReflectionHelper.GetText(toggle), Loc.Get(toggle.isOn ? "ui_on" : "ui_off")),
                        Activate = () => ReflectionHelper.InvokePointerClick(toggle),
                        Adjust = direction => ReflectionHelper.InvokePointerClick(toggle)
                    });
                }
                else if (control is Slider slider && slider.IsActive() && slider.IsInteractable())
                {
                    // Reads the value as a whole percent of the range and clamps it to 0–100: with
                    // min 0, max 1 and value 0.35 this gives 35, spoken as 百分之35.
                    _items.Add(new FocusItem
                    {
                        Id = id, Target = slider.gameObject,
                        Describe = () => Loc.Get("ui_slider", ReflectionHelper.GetText(slider),
                            Mathf.Clamp((int)System.Math.Round((slider.value - slider.minValue) * 100 / (slider.maxValue - slider.minValue)), 0, 100)),
                        Adjust = direction =>
                        {
                            // Whole-number sliders move 1 per press, others a tenth of their
                            // range, for example 0.1 for 0–1. Unity's Slider clamps the value it
                            // is set to, and the item always reports a change so it is read again.
                            float step = slider.wholeNumbers ? 1f : (slider.maxValue - slider.minValue) / 10f;
                            slider.value += direction * step;
                            return true;
                        }
                    });
                }
                else if (control is Dropdown dropdown && dropdown.IsActive() && dropdown.IsInteractable() && dropdown.options.Count > 0)
                {
                    _items.Add(new FocusItem
                    {
                        Id = id, Target = dropdown.gameObject,
                        Describe = () => Loc.Get("ui_dropdown", ReflectionHelper.GetText(dropdown), dropdown.options[dropdown.value].text),
                        Adjust = direction =>
                        {
                            dropdown.value = Mathf.Clamp(dropdown.value + direction, 0, dropdown.options.Count - 1);
                            return true;
                        }
                    });
                }
            }
        }

        private static uint DlcAppId(UIMainMenuDLCMenu menu)
        {
            // m_dlcData and its DLCAppid are read by reflection, and anything that is not a uint
            // comes back as 0, which AddDownload takes as no DLC.
            object appId = ReflectionHelper.GetMemberValue(ReflectionHelper.GetMemberValue(menu, "m_dlcData"), "DLCAppid");
            return appId is uint id ? id : 0u;
        }

        /// <summary>
        /// Downloads the menu's DLC: the free one installs when owned and otherwise opens the
        /// platform's install page; a paid one goes to purchase.
        /// </summary>
        private void AddDownload(UIMainMenuDLCMenu menu)
        {
            uint app = DlcAppId(menu);
            if (app == 0) return;
            // Captured by the lambdas below. Each path sets its key just before calling the
            // service, so Success speaks the path that ran; an owned free DLC, for example, gives
            // 正在安装DLC.
            string outcome = "dlc_download_failed";
            _items.Add(new FocusItem
            {
                Id = "ui-dlc-download:" + app,
                Label = Loc.Get("dlc_download"),
                Activate = () =>
                {
                    bool requested = DlcDownloadAction.Request(app, DlcNewGameContext.IsFatalDlc(menu), DlcOwnershipService.IsDlcOwned,
                        id => { outcome = "dlc_installing"; return DlcOwnershipService.InstallDlc(id); },
                        url => { outcome = "dlc_store_opened"; return DlcOwnershipService.OpenOverlayUrl(url); },
                        () => { outcome = "dlc_purchase_opened"; return DlcOwnershipService.PurchaseDlc(app); });
                    DebugLogger.LogDlcAudit("DLC " + app + " download request: " + outcome + (requested ? "" : " refused"));
                    return requested;
                },
                Success = () => Loc.Get(outcome),
                Failure = () => Loc.Get("dlc_download_failed")
            });
        }
    }
}
