using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    /// <summary>
    /// Reads the start screens in the game's order: language choice, licence (and the notice shown
    /// after disagreeing), disclaimer, then the main menu. StartupTransitionGuard holds focus while
    /// the game switches screens; the next screen is read once it lets go.
    /// </summary>
    internal sealed class StartMenuHandler
    {
        private readonly List<FocusItem> _items = new List<FocusItem>();
        private int _index;
        private string _surface = string.Empty;
        private AccessStateManager.State _state;

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        /// <summary>Options, confirmations and the DLC menu over the start menu belong to UiNavigationHandler.</summary>
        private static bool OverlayOpen()
        {
            UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
            return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) ||
                menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject)) ||
                Object.FindObjectOfType<UIMainMenuDLCMenu>() != null;
        }

        internal void Reset()
        {
            _items.Clear();
            _index = 0;
            _surface = string.Empty;
            StartupDisclaimerTransitionPatch.Reset();
        }

        /// <summary>
        /// Called every frame while the guard blocks. The screen is dropped, so the one that
        /// follows counts as new and is read when the guard lets go.
        /// </summary>
        internal void SuspendForTransition()
        {
            _items.Clear();
            _index = 0;
            _surface = string.Empty;
        }

        internal bool RepeatFocus()
        {
            StartMenuSettingComponent owner = Object.FindObjectOfType<StartMenuSettingComponent>();
            if (owner == null || OverlayOpen()) return false;
            Refresh(owner);
            if (_items.Count == 0) return false;
            Speak();
            return true;
        }

        internal bool Tick()
        {
            StartMenuSettingComponent owner = Object.FindObjectOfType<StartMenuSettingComponent>();
            if (owner == null || OverlayOpen())
            {
                if (_surface.Length > 0)
                {
                    SuspendForTransition();
                    AccessStateManager.Exit(_state);
                }
                return false;
            }
            AccessStateManager.SetContext(AccessStateManager.Context.TitleScreen);
            bool changed = Refresh(owner);
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            // While the start screen shows nothing readable, such as the logo video, keys stay here.
            if (_items.Count == 0) return true;
            AccessStateManager.Enter(_state);

            bool up = Input.GetKeyDown(KeyCode.UpArrow);
            if (up || Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Clamped, so an arrow past either end stays on the first or last item.
                _index = Mathf.Clamp(_index + (up ? -1 : 1), 0, _items.Count - 1);
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
            {
                _index = Input.GetKeyDown(KeyCode.Home) ? 0 : _items.Count - 1;
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Nothing acts on this Enter until it is released; a screen's own transition patch replaces the wait.
                StartupTransitionGuard.Begin(owner, StartupTransitionGuard.NextSurface.None);
                if (!_items[_index].ActivateNow())
                {
                    Main.Log.LogWarning("Start screen action failed: " + _items[_index].Id);
                    ScreenReader.Say(Loc.Get("start_action_failed"));
                }
            }
            else if (changed)
            {
                Speak(true);
                if (_surface == "menu")
                {
                    UIMainMenuComponent menu = owner.StartMainMenu.GetComponentInChildren<UIMainMenuComponent>();
                    EndingCreditsHandler.TryQueueMenuReturn(Loc.Get("start_menu_returned"), menu.ButtonLstObject);
                }
            }
            return true;
        }

        /// <summary>On arrival the main menu is named before its focused button.</summary>
        private void Speak(bool arrival = false)
        {
            string speech = _items[_index].GetSpeechText();
            ScreenReader.Say(arrival && _surface == "menu" ? Loc.Get("start_menu", speech) : speech);
        }

        private bool Refresh(StartMenuSettingComponent owner)
        {
            string previous = _index < _items.Count ? _items[_index].Id : null;
            string oldSurface = _surface;
            _items.Clear();
            StartMenuUserLicense license = owner.UserLicenseObject;
            Text disclaimer = owner.TxtDisclaimerText;
            if (StartupTransitionGuard.IsMainMenuReady(owner))
            {
                BuildMainMenu(owner);
            }
            else if (disclaimer != null && disclaimer.gameObject.activeInHierarchy &&
                !string.IsNullOrWhiteSpace(disclaimer.text) &&
                !ReflectionHelper.GetBool(owner, "m_bStartFadeOutDisclaimerText"))
            {
                _surface = "disclaimer";
                _state = AccessStateManager.State.License;
                _items.Add(new FocusItem
                {
                    Id = "start-disclaimer",
                    Describe = () => Loc.Get("start_disclaimer", disclaimer.text.Trim()),
                    Activate = () => StartupDisclaimerTransitionPatch.Continue(owner)
                });
            }
            else if (StartupLicenseNoticePatch.ActiveLicense != null)
            {
                BuildPanel("notice", StartupLicenseNoticePatch.ActiveLicense.NotifyObject, AccessStateManager.State.License);
            }
            else if (license != null && license.gameObject.activeInHierarchy)
            {
                BuildPanel("license", license.gameObject, AccessStateManager.State.License);
            }
            else if (!Shown(owner.StartMainMenu))
            {
                // No game member names the language buttons; they are the start screen's own
                // buttons while no later screen shows.
                BuildPanel("language", owner.gameObject, AccessStateManager.State.Language);
            }
            else
            {
                _surface = "waiting";
            }
            // A screen that had nothing to read before counts as new once it has.
            bool changed = oldSurface != _surface || previous == null && _items.Count > 0;
            _index = changed ? 0 : Mathf.Max(0, _items.FindIndex(item => item.Id == previous));
            return changed;
        }

        private void BuildMainMenu(StartMenuSettingComponent owner)
        {
            _surface = "menu";
            _state = AccessStateManager.State.StartMenu;
            UIMainMenuComponent menu = owner.StartMainMenu.GetComponentInChildren<UIMainMenuComponent>();
            foreach (UIMainMenuButton entry in menu.ButtonLstObject.GetComponentsInChildren<UIMainMenuButton>())
            {
                Button button = entry.GetComponent<Button>();
                if (!entry.isActiveAndEnabled || entry.OnButtonClickAction == null || entry.TxtButton == null ||
                    string.IsNullOrWhiteSpace(entry.TxtButton.text) || button == null || !button.IsInteractable())
                    continue;
                UIMainMenuButton target = entry;
                _items.Add(new FocusItem
                {
                    Id = "start-menu:" + entry.GetInstanceID(),
                    Target = entry.gameObject,
                    Describe = () => target.TxtButton.text.Trim(),
                    Activate = () => { target.OnButtonClickAction(); return true; }
                });
            }
        }

        private void BuildPanel(string surface, GameObject root, AccessStateManager.State state)
        {
            _surface = surface;
            _state = state;
            GameInteractionHandler.AddPanel(_items, root);
        }
    }
}
