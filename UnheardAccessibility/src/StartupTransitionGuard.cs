/*
 * Tracks one pending startup transition, set by Begin with the owning start-menu component and the
 * surface expected next. IsBlocking answers whether focus handling should wait. It first waits for
 * that surface to become usable, then for every watched key to be released. It clears its state
 * when both pass or when the owner is inactive. StartupLicenseNoticePatch starts the guard when
 * the license is declined and exposes the notice while it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using HarmonyLib;

namespace UnheardAccessibility
{
    // Holds startup focus until the game's asynchronous scene switch is ready and the
    // keys that triggered it have been released.
    internal static class StartupTransitionGuard
    {
        /// <summary>
        /// The surface a transition should reach. None skips the surface wait and leaves only the
        /// key-release wait.
        /// </summary>
        internal enum NextSurface { None, License, LicenseNotice, Disclaimer, MainMenuOrScene, Exit }

        private static StartMenuSettingComponent _owner;
        private static NextSurface _next = NextSurface.None;
        private static bool _awaitKeyRelease;

        /// <summary>
        /// Replaces any pending guard, restarting both the surface wait and the key-release wait.
        /// </summary>
        internal static void Begin(StartMenuSettingComponent owner, NextSurface next)
        {
            _owner = owner;
            _next = next;
            _awaitKeyRelease = true;
        }

        internal static void Reset()
        {
            _owner = null;
            _next = NextSurface.None;
            _awaitKeyRelease = false;
        }

        /// <summary>
        /// Polled repeatedly, and reading it changes state. After Begin(owner, Disclaimer) it
        /// returns true until the disclaimer text is ready, stays true while Enter is held, then
        /// returns false and resets.
        /// </summary>
        internal static bool IsBlocking
        {
            get
            {
                // Unity's null check also catches a destroyed owner, which releases the guard.
                if (_owner == null || !_owner.gameObject.activeInHierarchy)
                {
                    Reset();
                    return false;
                }
                if (_next != NextSurface.None)
                {
                    if (!IsNextSurfaceReady()) return true;
                    // Cleared so later polls skip the surface check while keys are still held.
                    _next = NextSurface.None;
                }

                // The Enter press that triggers a delayed scene change can be consumed
                // before the new surface accepts focus. Keep polling until keys return
                // up, ignoring auto-repeat from a held Enter, before releasing control.
                if (_awaitKeyRelease && HasStartupKeyHeld()) return true;
                Reset();
                return false;
            }
        }

        private static bool IsNextSurfaceReady()
        {
            // Exit never becomes ready, so the guard blocks until the owner goes inactive or is
            // destroyed.
            if (_next == NextSurface.Exit) return false;
            if (_next == NextSurface.LicenseNotice)
            {
                StartMenuUserLicense license = StartupLicenseNoticePatch.ActiveLicense;
                if (license == null) return false;
                foreach (Button button in license.NotifyObject.GetComponentsInChildren<Button>())
                    if (IsReady(button)) return true;
                return false;
            }
            if (_next == NextSurface.License)
            {
                StartMenuUserLicense license = _owner.UserLicenseObject;
                // && binds tighter than ||. The surface is ready when the active license's Agree
                // button is usable, or otherwise when the main menu is.
                return license != null && license.gameObject.activeInHierarchy && IsReady(license.BtnAgree) ||
                    IsMainMenuReady(_owner);
            }
            if (_next == NextSurface.Disclaimer)
            {
                var text = _owner.TxtDisclaimerText;
                // Ready once the disclaimer text is visible with content and the private fade-out
                // flag, read by reflection, is false. A missing flag reads as false.
                return text != null && text.gameObject.activeInHierarchy && !string.IsNullOrWhiteSpace(text.text) &&
                    !ReflectionHelper.GetBool(_owner, "m_bStartFadeOutDisclaimerText");
            }
            return IsMainMenuReady(_owner);
        }

        internal static bool IsMainMenuReady(StartMenuSettingComponent owner)
        {
            if (owner == null || owner.StartMainMenu == null || !owner.StartMainMenu.activeInHierarchy) return false;
            var menu = owner.StartMainMenu.GetComponentInChildren<UIMainMenuComponent>();
            if (menu == null || menu.ButtonLstObject == null || !menu.ButtonLstObject.activeInHierarchy) return false;
            object playable = ReflectionHelper.GetMemberValue(menu, "PlayableAnimation");
            // While the menu's PlayableAnimation state is Playing, the menu is ready only if
            // calling _isBtnAnimationOver returns true. With no playable, this check is skipped.
            if (playable != null && Equals(ReflectionHelper.GetMemberValue(playable, "state"), PlayState.Playing) &&
                !Equals(ReflectionHelper.InvokeResult(menu, "_isBtnAnimationOver"), true))
            {
                return false;
            }

            // At least one enabled menu button needs a click action, a non-blank label and a
            // usable Button.
            foreach (UIMainMenuButton entry in menu.ButtonLstObject.GetComponentsInChildren<UIMainMenuButton>())
            {
                if (entry.isActiveAndEnabled && entry.OnButtonClickAction != null && entry.TxtButton != null &&
                    !string.IsNullOrWhiteSpace(entry.TxtButton.text) &&
                    IsReady(entry.GetComponent<Button>()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IsInteractable also respects parent CanvasGroups that block interaction.
        /// </summary>
        private static bool IsReady(Button button)
        {
            return button != null && button.IsActive() && button.IsInteractable();
        }

        /// <summary>
        /// Input.GetKey stays true every frame while a key is down, so a held key keeps the guard
        /// blocking until release.
        /// </summary>
        internal static bool HasStartupKeyHeld()
        {
            return Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) ||
                Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow) ||
                Input.GetKey(KeyCode.Tab) || Input.GetKey(KeyCode.Home) ||
                Input.GetKey(KeyCode.End) ||
                Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter) ||
                Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Backspace) ||
                Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.C) ||
                Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.J) ||
                Input.GetKey(KeyCode.T) || Input.GetKey(KeyCode.F1) ||
                Input.GetKey(KeyCode.F2) || Input.GetKey(KeyCode.F12);
        }
    }

    // Declining the license opens a notice; remember it so startup focus waits until
    // one of its buttons is ready.
    [HarmonyPatch(typeof(StartMenuUserLicense), "OnClickDisagree")]
    internal static class StartupLicenseNoticePatch
    {
        /// <summary>
        /// The last instance whose OnClickDisagree ran. It stays set after the notice closes, so
        /// ActiveLicense rechecks visibility on each read.
        /// </summary>
        private static StartMenuUserLicense _license;

        internal static StartMenuUserLicense ActiveLicense
        {
            get
            {
                return _license != null && _license.gameObject.activeInHierarchy &&
                    _license.NotifyObject != null && _license.NotifyObject.activeInHierarchy ? _license : null;
            }
        }

        /// <summary>
        /// True only while the notice is showing and a watched key is still held.
        /// </summary>
        internal static bool OwnsKeyboard
        {
            get { return ActiveLicense != null && StartupTransitionGuard.HasStartupKeyHeld(); }
        }

        /// <summary>
        /// Runs after OnClickDisagree on any StartMenuUserLicense. It records that license and
        /// starts a guard that waits for one of the notice's buttons.
        /// </summary>
        private static void Postfix(StartMenuUserLicense __instance)
        {
            _license = __instance;
            StartupTransitionGuard.Begin(__instance.StartMenuComponent,
                StartupTransitionGuard.NextSurface.LicenseNotice);
        }
    }
}
