/*
 * Runs a BepInEx plugin that adds screen-reader access to the game. Awake sets up logging,
 * localization, speech, the Harmony patches and one instance of each staged handler. Update then
 * polls these handlers each frame in a fixed priority order, and the first one that returns true
 * ends the frame. LateUpdate runs chapter-title and subtitle narration after that. Each scene load
 * resets every handler and skips a frame. The Harmony patches in this file change native menu and
 * hotkey behaviour, and DlcNewGameContext holds static state that the DLC menu patches share with
 * the scene-load reset.
 */
using System;

using BepInEx;
using BepInEx.Logging;

using HarmonyLib;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnheardAccessibility
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public sealed class Main : BaseUnityPlugin
    {
        public const string PluginGuid = "com.obdaza.unheard.accessibility";
        public const string PluginName = "Unheard Accessibility";
        public const string PluginVersion = "1.0.4";

        /// <summary>
        /// Set once in Awake. It is static so that helper classes such as DlcNewGameContext can
        /// log, and they check it for null first.
        /// </summary>
        internal static ManualLogSource Log { get; private set; }
        /// <summary>
        /// Toggled by F12 in Update, which announces each change.
        /// </summary>
        internal static bool DebugMode { get; private set; }

        private Harmony harmony;
        private StartMenuHandler startMenu;
        private UiNavigationHandler uiNavigation;
        private GameInteractionHandler gameplay;
        private FatalScriptAnswerHandler _fatalAnswers;
        /// <summary>
        /// Each *OwnsFocus field holds its handler's OwnsFocus value from the previous ready frame,
        /// so Update can detect when focus is gained or lost.
        /// </summary>
        private bool _fatalAnswersOwnsFocus;
        private FatalScriptStoryHandler _fatalStory;
        private bool _fatalStoryOwnsFocus;
        private EndingCreditsHandler _endingCredits;
        private bool _endingCreditsOwnsFocus;
        private GhostFestivalHandler _ghostFestival;
        private bool _ghostOwnsFocus;
        private BlackGuanyinHandler _blackGuanyin;
        private bool _blackOwnsFocus;
        private BlackGuanyinAnswerHandler _blackAnswers;
        private bool _blackAnswersOwnsFocus;
        private BlackGuanyinEndingHandler _blackEnding;
        private bool _blackEndingOwnsFocus;
        private MainStoryOpeningHandler _mainOpening;
        private bool _mainOpeningOwnsFocus;
        /// <summary>
        /// Update and LateUpdate do nothing until this frame. It is set to one frame ahead in Awake
        /// and after each scene load. For example, a load on frame 500 sets it to 501, so frame 500
        /// is skipped.
        /// </summary>
        private int readyFrame;

        private void Awake()
        {
            Log = Logger;
            // Keeps the plugin object alive across scene loads, which also keeps the sceneLoaded
            // subscription and handler state.
            DontDestroyOnLoad(gameObject);
            Loc.Initialize();
            ScreenReader.Initialize();
            // A patching failure is only logged. The handlers are still built, and the mod runs
            // without whatever patches PatchAll did not apply.
            try
            {
                harmony = new Harmony(PluginGuid);
                harmony.PatchAll();
                Log.LogInfo("Playback hotkey patch applied.");
            }
            catch (Exception exception)
            {
                Log.LogError("Playback hotkey patch failed: " + exception);
            }
            startMenu = new StartMenuHandler();
            uiNavigation = new UiNavigationHandler();
            gameplay = new GameInteractionHandler();
            gameplay.ConfigureNavigation();
            _fatalAnswers = new FatalScriptAnswerHandler();
            _fatalStory = new FatalScriptStoryHandler();
            _endingCredits = new EndingCreditsHandler();
            _ghostFestival = new GhostFestivalHandler();
            _blackGuanyin = new BlackGuanyinHandler();
            _blackAnswers = new BlackGuanyinAnswerHandler();
            _blackEnding = new BlackGuanyinEndingHandler();
            _mainOpening = new MainStoryOpeningHandler();
            readyFrame = Time.frameCount + 1;
            // Removed again in OnDestroy.
            SceneManager.sceneLoaded += OnSceneLoaded;
            Log.LogInfo("Unheard Accessibility loaded; staged accessibility handlers are ready.");
        }

        private void Update()
        {
            if (Time.frameCount < readyFrame)
            {
                return;
            }
            // Ticks on every ready frame, before any of the early returns below.
            ChapterReplayHandler.Tick();
            if (TimeJumpHandler.Tick())
            {
                return;
            }
            // Passes gameplay.OwnsCategoryArrows to the playback key handler. A true result means
            // the key was consumed.
            if (PlaybackKeyboardHandler.HandleKey(gameplay.OwnsCategoryArrows))
            {
                return;
            }
            // While the startup transition blocks, the start menu is suspended and UI navigation
            // is reset on every frame, and nothing below runs.
            if (StartupTransitionGuard.IsBlocking)
            {
                startMenu.SuspendForTransition();
                uiNavigation.Reset();
                return;
            }

            if (gameplay.TrySwitchInvestigationList())
            {
                return;
            }

            // For most handlers, a focus change in either direction resets gameplay and UI
            // navigation. The previous value is stored only after the comparison.
            bool endingCredits = _endingCredits.OwnsFocus;
            if (endingCredits != _endingCreditsOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _endingCreditsOwnsFocus = endingCredits;

            bool fatalStory = _fatalStory.OwnsFocus;
            if (fatalStory != _fatalStoryOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _fatalStoryOwnsFocus = fatalStory;
            bool blackGuanyin = _blackGuanyin.OwnsFocus;
            bool fatalAnswers = _fatalAnswers.OwnsFocus;
            if (fatalAnswers != _fatalAnswersOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _fatalAnswersOwnsFocus = fatalAnswers;
            // Black Guanyin (and the ghost festival below) reset the other handlers only when they
            // gain focus, not when they lose it.
            if (blackGuanyin && !_blackOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _blackOwnsFocus = blackGuanyin;
            bool blackAnswers = _blackAnswers.OwnsFocus;
            if (blackAnswers != _blackAnswersOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _blackAnswersOwnsFocus = blackAnswers;
            bool blackEnding = _blackEnding.OwnsFocus;
            if (blackEnding != _blackEndingOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _blackEndingOwnsFocus = blackEnding;
            bool ghostFestival = _ghostFestival.OwnsFocus;
            if (ghostFestival && !_ghostOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _ghostOwnsFocus = ghostFestival;
            bool mainOpening = _mainOpening.OwnsFocus;
            if (mainOpening != _mainOpeningOwnsFocus)
            {
                gameplay.Reset();
                uiNavigation.Reset();
            }
            _mainOpeningOwnsFocus = mainOpening;

            // Subtitle keys are checked after the focus bookkeeping and before the F-key commands.
            if (SubtitleNarrationHandler.HandleKey())
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.F1))
            {
                ScreenReader.Say(Loc.Get("help_v2"));
                return;
            }

            if (Input.GetKeyDown(KeyCode.F2))
            {
                // Because && short-circuits, RepeatFocus is called in this order until one returns
                // true, so only the highest-priority handler with something to say repeats it. If
                // every one returns false, "focus_empty" is spoken.
                bool empty = !_endingCredits.RepeatFocus() && !_mainOpening.RepeatFocus() &&
                    !_fatalStory.RepeatFocus() && !_fatalAnswers.RepeatFocus() &&
                    !_blackGuanyin.RepeatFocus() && !_blackAnswers.RepeatFocus() &&
                    !_blackEnding.RepeatFocus() && !_ghostFestival.RepeatFocus() &&
                    !startMenu.RepeatFocus() && !gameplay.RepeatFocus() && !uiNavigation.RepeatFocus();
                if (empty)
                {
                    ScreenReader.Say(Loc.Get("focus_empty"));
                }
                return;
            }

            if (Input.GetKeyDown(KeyCode.F12))
            {
                DebugMode = !DebugMode;
                ScreenReader.Say(Loc.Get(DebugMode ? "debug_on" : "debug_off"));
                return;
            }

            // Suppression stops all handler ticks, but F1, F2, F12 and subtitle keys above still
            // work.
            if (uiNavigation.IsActivationSuppressed)
            {
                return;
            }

            // Priority chain: the first Tick that returns true ends the frame. uiNavigation.Tick
            // runs only when every earlier one returned false.
            if (_endingCredits.Tick())
            {
                return;
            }
            if (_mainOpening.Tick())
            {
                return;
            }
            if (_blackGuanyin.Tick())
            {
                return;
            }
            if (_blackAnswers.Tick())
            {
                return;
            }
            if (_blackEnding.Tick())
            {
                return;
            }
            if (_fatalStory.Tick())
            {
                return;
            }
            if (_fatalAnswers.Tick())
            {
                return;
            }
            if (_ghostFestival.Tick())
            {
                return;
            }
            if (gameplay.TickStartScene())
            {
                return;
            }
            if (startMenu.Tick())
            {
                return;
            }
            if (gameplay.Tick())
            {
                // Runs only on frames where gameplay handled input, right after it.
                _fatalStory.AnnounceInvestigation();
                return;
            }
            uiNavigation.Tick();
        }

        /// <summary>
        /// Runs after all Update calls, so narration sees the state that handlers changed during
        /// this frame.
        /// </summary>
        private void LateUpdate()
        {
            if (Time.frameCount < readyFrame)
            {
                return;
            }
            ChapterTitleHandler.Tick();
            SubtitleNarrationHandler.Tick();
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Every handler is reset and every remembered focus flag is cleared. The first ready
            // frame after the load therefore compares against false and treats any handler that
            // already owns focus as newly gaining it.
            ChapterReplayHandler.OnSceneLoaded(scene.name);
            TimeJumpHandler.Close();
            ChapterTitleHandler.Reset();
            SubtitleNarrationHandler.ResetScene();
            _mainOpening.Reset();
            _mainOpeningOwnsFocus = false;
            AccessStateManager.ForceReset();
            DlcNewGameContext.ResetForScene(scene.name);
            _ghostFestival.Reset();
            _fatalAnswers.Reset();
            _fatalAnswersOwnsFocus = false;
            _fatalStory.Reset();
            _fatalStoryOwnsFocus = false;
            _endingCredits.Reset();
            _endingCreditsOwnsFocus = false;
            _ghostOwnsFocus = false;
            _blackGuanyin.Reset();
            _blackOwnsFocus = false;
            _blackAnswers.Reset();
            _blackAnswersOwnsFocus = false;
            _blackEnding.Reset();
            _blackEndingOwnsFocus = false;
            startMenu.Reset();
            uiNavigation.Reset();
            gameplay.Reset();
            // Delays all handler work until the frame after the load.
            readyFrame = Time.frameCount + 1;
            Log.LogInfo("Scene loaded: " + scene.name);
            // Called after gameplay.Reset, so it runs on the freshly reset state.
            gameplay.ResetNavigationScene();
            DebugLogger.Log("Scene loaded: " + scene.name);
        }

        /// <summary>
        /// Reverses Awake's setup. UnpatchAll with this plugin's own id removes only patches
        /// registered under that id.
        /// </summary>
        private void OnDestroy()
        {
            TimeJumpHandler.Close();
            ChapterTitleHandler.Reset();
            SubtitleNarrationHandler.ResetScene();
            SceneManager.sceneLoaded -= OnSceneLoaded;
            if (harmony != null)
            {
                harmony.UnpatchAll(harmony.Id);
                harmony = null;
            }
            ScreenReader.Shutdown();
        }

    }

    /// <summary>
    /// Returning false from the prefix skips the original method, so the play panel's own
    /// UpdateHotKeyProcess never runs.
    /// </summary>
    [HarmonyPatch(typeof(PlayPanelController), "UpdateHotKeyProcess")]
    internal static class PlayPanelHotkeyPatch
    {
        private static bool Prefix()
        {
            return false;
        }
    }

    /// <summary>
    /// Skips the original and sets its result to false, so callers always see the menu as not in a
    /// glitch effect.
    /// </summary>
    [HarmonyPatch(typeof(UIMainMenuComponent), "IsInGlitchEffect")]
    internal static class NativeMenuEscapeGlitchGatePatch
    {
        private static bool Prefix(ref bool __result)
        {
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(UIMainMenuOption), "ApplyModify")]
    internal static class NativeDisplayModeApplyPatch
    {
        /// <summary>
        /// Runs before ApplyModify. If any needed field is null, or the full-screen toggle already
        /// matches Screen.fullScreen, it returns without change and the original runs as usual.
        /// </summary>
        private static void Prefix(UIMainMenuOption __instance)
        {
            if (__instance == null
                || __instance.BtnFullScreen == null
                || __instance.DropDownCom == null)
            {
                return;
            }

            bool fullscreen = __instance.BtnFullScreen.IsCheck();
            if (fullscreen == Screen.fullScreen)
            {
                return;
            }

            // Only when the toggle differs from the current screen mode is the dropdown's
            // m_nLastChange set to -1 through reflection.
            ReflectionHelper.SetMemberValue(__instance.DropDownCom, "m_nLastChange", -1);
        }
    }

    /// <summary>
    /// Static state shared by the DLC menu patches. pendingMenu is the DLC menu whose new-game
    /// button was last clicked. fatalNewGameStartPending is raised when a fatal-DLC new game is
    /// confirmed and is cleared by ConsumeFatalNewGameStart or by scene resets.
    /// </summary>
    internal static class DlcNewGameContext
    {
        /// <summary>
        /// Compared with the DLCAppid value read by reflection from the menu's m_dlcData.
        /// </summary>
        private const uint FatalDlcAppId = 1065280u;
        private static UIMainMenuDLCMenu pendingMenu;
        private static bool fatalNewGameStartPending;

        internal static void Mark(UIMainMenuDLCMenu menu)
        {
            pendingMenu = menu;
        }

        internal static void Clear()
        {
            pendingMenu = null;
        }

        /// <summary>
        /// Always clears the menu. The fatal start flag survives only a load into FreeDLCLevel1 or
        /// FreeDLCLevel2, and any other scene clears it.
        /// </summary>
        internal static void ResetForScene(string sceneName)
        {
            pendingMenu = null;
            if (sceneName != "FreeDLCLevel1" && sceneName != "FreeDLCLevel2")
            {
                fatalNewGameStartPending = false;
            }
        }

        internal static bool IsFatalDlc(UIMainMenuDLCMenu menu)
        {
            object data = ReflectionHelper.GetMemberValue(menu, "m_dlcData");
            object appId = ReflectionHelper.GetMemberValue(data, "DLCAppid");
            // If the value read is not a uint, or does not equal the fatal id, the result is
            // false.
            return appId is uint id && id == FatalDlcAppId;
        }

        internal static bool OpenFatalDlcNewGameConfirmation(UIMainMenuDLCMenu menu)
        {
            if (menu == null || !IsFatalDlc(menu))
            {
                return false;
            }
            return OpenDlcNewGameConfirmation(menu, true);
        }

        internal static bool IsAdditionalDlc(UIMainMenuDLCMenu menu)
        {
            object data = ReflectionHelper.GetMemberValue(menu, "m_dlcData");
            object appId = ReflectionHelper.GetMemberValue(data, "DLCAppid");
            // Matches either of the two listed app ids, and only when the value is a uint.
            return appId is uint id && (id == 1123960u || id == 1205600u);
        }

        internal static bool OpenAdditionalDlcNewGameConfirmation(UIMainMenuDLCMenu menu)
        {
            return menu != null && IsAdditionalDlc(menu) && OpenDlcNewGameConfirmation(menu, false);
        }

        /// <summary>
        /// Opens the native confirmation dialog with custom callbacks. It uses DoubleCheckCom
        /// directly when that is a Component, and otherwise searches its GameObject's children for
        /// UIMainMenuDoubleCheck.
        /// </summary>
        private static bool OpenDlcNewGameConfirmation(UIMainMenuDLCMenu menu, bool fatalDlc)
        {
            object confirm = ReflectionHelper.GetMemberValue(menu, "DoubleCheckCom");
            Component check = confirm as Component;
            if (check == null)
            {
                check = ReflectionHelper.FindComponentInChildren(
                    ReflectionHelper.GetGameObject(confirm), "UIMainMenuDoubleCheck");
            }
            var cancel = ReflectionHelper.CreateUnityAction(menu, "OnClickCancel");
            var close = ReflectionHelper.CreateUnityAction(menu, "_OnInitAction");
            // If the dialog or either native callback cannot be resolved, it logs a warning and
            // returns false, so the patch lets the original click handler run.
            if (check == null || cancel == null || close == null)
            {
                if (Main.Log != null)
                {
                    Main.Log.LogWarning("DLC confirmation could not resolve its native callbacks.");
                }
                return false;
            }

            // For the fatal DLC, the flag is set before _OnStartmenuNewGame is invoked, so it is
            // already raised during that call. If the invoke reports failure, the flag is lowered
            // again.
            UnityAction startNewGame = () =>
            {
                if (fatalDlc)
                {
                    MarkFatalNewGameStart();
                }
                if (!ReflectionHelper.InvokeNoArgs(menu, "_OnStartmenuNewGame") && fatalDlc)
                {
                    fatalNewGameStartPending = false;
                }
            };
            // The arguments go in this order: description, confirm, cancel, close. Only a
            // successful call replaces the description with the localized warning and shows the
            // dialog.
            bool opened = ReflectionHelper.Invoke(
                check,
                "SetDoubleCheckData",
                new object[] { menu.TagNewGameDesc, startNewGame, cancel, close });
            if (opened)
            {
                menu.DoubleCheckCom.m_txtDesc.text = Loc.Get("dlc_new_game_warning");
                check.gameObject.SetActive(true);
            }
            return opened;
        }

        internal static void MarkFatalNewGameStart()
        {
            fatalNewGameStartPending = true;
        }

        /// <summary>
        /// One-shot read: returns true once after MarkFatalNewGameStart, then false until the flag
        /// is marked again.
        /// </summary>
        internal static bool ConsumeFatalNewGameStart()
        {
            if (!fatalNewGameStartPending)
            {
                return false;
            }
            fatalNewGameStartPending = false;
            return true;
        }

        /// <summary>
        /// Returns null unless a menu has been marked and its DoubleCheckCom GameObject is active
        /// in the hierarchy.
        /// </summary>
        internal static GameObject GetActiveDoubleCheck()
        {
            if (pendingMenu == null)
            {
                return null;
            }
            GameObject check = ReflectionHelper.GetGameObject(
                ReflectionHelper.GetMemberValue(pendingMenu, "DoubleCheckCom"));
            return check != null && check.activeInHierarchy ? check : null;
        }

        internal static bool IsPendingDoubleCheck(GameObject doubleCheck)
        {
            GameObject active = GetActiveDoubleCheck();
            // A null argument gives false even when no dialog is active, so null never matches
            // null.
            return doubleCheck != null && active == doubleCheck;
        }
    }

    [HarmonyPatch(typeof(UIMainMenuDLCMenu), "OnClickDLCNewGame")]
    internal static class DlcNewGameContextPatch
    {
        /// <summary>
        /// Marks the menu first, whatever happens next. It then tries the fatal confirmation, then
        /// the additional one. Returning false skips the native OnClickDLCNewGame when either
        /// dialog opened; otherwise the original runs.
        /// </summary>
        private static bool Prefix(UIMainMenuDLCMenu __instance)
        {
            DlcNewGameContext.Mark(__instance);
            return !DlcNewGameContext.OpenFatalDlcNewGameConfirmation(__instance)
                && !DlcNewGameContext.OpenAdditionalDlcNewGameConfirmation(__instance);
        }
    }

    [HarmonyPatch(typeof(UIMainMenuDLCMenu), "OnClickCancel")]
    internal static class DlcNewGameCancelContextPatch
    {
        /// <summary>
        /// Runs after the native cancel, so the marked menu is dropped and GetActiveDoubleCheck
        /// returns null.
        /// </summary>
        private static void Postfix()
        {
            DlcNewGameContext.Clear();
        }
    }

    [HarmonyPatch(typeof(UIMainMenuDLCMenu), "OnClickBackToMenu")]
    internal static class DlcMenuBackContextPatch
    {
        /// <summary>
        /// Leaving the DLC menu clears the marked menu in the same way as cancelling.
        /// </summary>
        private static void Postfix()
        {
            DlcNewGameContext.Clear();
        }
    }
}
