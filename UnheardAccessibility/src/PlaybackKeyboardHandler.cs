using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnheardAccessibility
{
    internal static class PlaybackKeyboardHandler
    {
        // Space/arrows are shared by investigation keyboard paths and by any UI
        // that is already focused. Only their own gates may interpret them here.
        internal static bool IsPlaybackKey
        {
            get { return Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.LeftArrow)
                || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.P); }
        }

        internal static string FormatTime(double time)
        {
            long seconds = (long)Math.Floor(Math.Max(0, time) + 0.0001);
            return Loc.Get("playback_time", seconds / 60, seconds % 60);
        }

        internal static bool HandleKey(bool peopleListOwnsArrows = false)
        {
            if (!IsPlaybackKey) return false;
            if (peopleListOwnsArrows && (Input.GetKeyDown(KeyCode.LeftArrow)
                || Input.GetKeyDown(KeyCode.RightArrow))) return false;
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    return ChapterReplayHandler.Request();
                return ToggleChapterRecording();
            }

            bool announcePosition = Input.GetKeyDown(KeyCode.P);
            if (!CanSeekInvestigation()) return false;
            int direction = Input.GetKeyDown(KeyCode.LeftArrow) ? -1 : 1;
            double step = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                ? 10 : 5;

            // Use the core game's own progress API, not Timeline.DoProgress.
            // DoProgress moves tracks directly and bypasses the pause-matched
            // sound, action, wait, and cue state that normal playback restores.
            GameMgr mgr = GameMgr.GetInstance;
            TimelineManager manager = TimelineManager.GetInstance;
            UIRoot root = UIRoot.GetInstance;
            if (mgr == null || manager == null || mgr.StoryTimeline == null
                || manager.CurrentTimeline != mgr.StoryTimeline || root == null) return true;
            if (announcePosition)
            {
                ScreenReader.Say(Loc.Get("playback_position",
                    FormatTime(manager.GetCurrentTime()), FormatTime(mgr.StoryTimeline.GetTotalTime())));
                return true;
            }

            OneTimeline timeline = mgr.StoryTimeline;
            double total = timeline.GetTotalTime();
            if (total <= 0) return true;
            double target = Math.Max(0, Math.Min(total, manager.GetCurrentTime() + direction * step));
            root.DestoryBullets();
            mgr.SetTimelineProgress(target / total);
            BulletDataManager bullets = MonoSingleton<BulletDataManager>.GetInstance;
            if (bullets != null) bullets.CurrentTimePos = -1;
            ScreenReader.Say(FormatTime(timeline.GetCurrentTime()));
            return true;
        }

        private static bool Shown(GameObject panel)
        {
            return panel != null && panel.activeInHierarchy;
        }

        // Exactly the investigation phase: frozen core game objects, no selection,
        // no reading/conversation, no savepoint, end panel, or settings overlay.
        internal static bool CanSeekInvestigation()
        {
            GameMgr mgr = GameMgr.GetInstance;
            UIRoot root = UIRoot.GetInstance;
            if (mgr == null || root == null || mgr.StoryTimeline == null || Initiate.IsFading
                || UnityEngine.Object.FindObjectOfType<StartMenuSettingComponent>() != null)
                return false;
            if (mgr.CurrentGameState != GameMgr.GameState.Play
                && mgr.CurrentGameState != GameMgr.GameState.Pause) return false;
            UIMainMenuComponent menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();

            if (menu != null && (menu.Background != null && menu.Background.activeSelf
                || Shown(menu.OptionBackground)
                || menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject))) return false;

            if (Shown(root.AnswerPanel) || Shown(root.AnswerChooseNamePanel)
                || Shown(root.SpecialAnswerPanel) || Shown(root.ConfirmPanel)
                || Shown(root.ResultPanel) || Shown(root.EndingPanel) || Shown(root.EndingAnswerPanel))
                return false;

            GlobalManager global = MonoSingleton<GlobalManager>.GetInstance;
            if (global != null)
            {
                if (global.IsPaused) return false;
                FlowStatusLogic flow = global.GetCurrentFlowStatusLogic();
                if (flow != null && flow.StatusType == EFlowStatusType.NOTIFICATION) return false;
            }
            TimelineManager manager = TimelineManager.GetInstance;
            return manager != null && manager.CurrentTimeline == mgr.StoryTimeline;
        }

        internal static bool TrySeekAbsolute(OneTimeline expected, string value, out string error)
        {
            error = null;
            int seconds;
            if (!TimeJumpValue.TryParse(value, out seconds)) { error = "time_jump_invalid"; return false; }
            if (!CanSeekInvestigation() || GameMgr.GetInstance.StoryTimeline != expected)
            { error = "time_jump_unavailable"; return false; }
            double total = expected.GetTotalTime();
            if (double.IsNaN(total) || double.IsInfinity(total) || total <= 0 || seconds > total)
            { error = "time_jump_range"; return false; }

            // Same public/core path as the slider and repair: clear speech, set
            // all events, then let normal play/pause event transitions restore or
            // hold timeline-matched sound, cue, and action state.
            UIRoot.GetInstance.DestoryBullets();
            GameMgr.GetInstance.SetTimelineProgress(seconds / total);
            BulletDataManager bullets = MonoSingleton<BulletDataManager>.GetInstance;
            if (bullets != null) bullets.CurrentTimePos = -1;
            ScreenReader.Say(FormatTime(expected.GetCurrentTime()));
            return true;
        }

        // Starts, pauses or resumes the story timeline through the game's own
        // UI root actions, unless a settings, menu or confirmation overlay is open.
        private static bool ToggleChapterRecording()
        {
            GameMgr mgr = GameMgr.GetInstance;
            UIRoot root = UIRoot.GetInstance;
            if (mgr == null || root == null || mgr.StoryTimeline == null
                || Initiate.IsFading
                || UnityEngine.Object.FindObjectOfType<StartMenuSettingComponent>() != null)
                return true;
            UIMainMenuComponent menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();
            if (menu != null && ((menu.Background != null && menu.Background.activeSelf)
                || (menu.OptionBackground != null && menu.OptionBackground.activeInHierarchy)
                || (menu.DoubleCheckCom != null && menu.DoubleCheckCom.gameObject.activeInHierarchy)))
                return true;
            GlobalManager global = MonoSingleton<GlobalManager>.GetInstance;
            if (global != null && global.IsPaused) return true;

            if (mgr.CurrentGameState == GameMgr.GameState.Menu) root.OnPressPlay();
            else
            {
                TimelineManager manager = TimelineManager.GetInstance;
                if (manager == null || manager.CurrentTimeline != mgr.StoryTimeline) return true;
                if (mgr.CurrentGameState == GameMgr.GameState.Play) root.OnPressPause();
                else if (mgr.CurrentGameState == GameMgr.GameState.Pause) root.OnPressResume();
                else return true;
            }
            AnswerPlaybackStateHandler.RememberPlaybackChoice();
            return true;
        }
    }

    // Arrow keys are game-level chapter controls even when another UI object is
    // selected. Suppress only the module's selected-action dispatch; mouse,
    // WASD/D-pad, gamepads, and the native Move path remain intact.
    [HarmonyPatch(typeof(StandaloneInputModule), "SendMoveEventToSelectedObject")]
    internal static class KeyboardNavigationOwnershipPatch
    {
        private static bool Prefix(ref bool __result)
        {
            if (!TimeJumpHandler.IsBlocking
                && !Input.GetKey(KeyCode.UpArrow) && !Input.GetKey(KeyCode.DownArrow)
                && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKey(KeyCode.RightArrow)
                && !Input.GetKey(KeyCode.Tab))
                return true;
            __result = false;
            return false;
        }
    }

    // Space, Return and keypad Enter are consumed directly or by focused UI.
    // Suppress the duplicate generic value-key submit so neither path happens.
    [HarmonyPatch(typeof(StandaloneInputModule), "SendSubmitEventToSelectedObject")]
    internal static class PlaybackSubmitOwnershipPatch
    {
        private static bool Prefix(ref bool __result)
        {
            if (!TimeJumpHandler.IsBlocking
                && !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.Return)
                && !Input.GetKeyDown(KeyCode.KeypadEnter))
                return true;
            __result = false;
            return false;
        }
    }

    // WaitKey consumes any non-space/enter key. Space, arrows and P are owned by
    // this module and must not also select the skip control. Mouse and real
    // non-keyboard controller buttons still request the ordinary movie skip.
    [HarmonyPatch(typeof(UIPressAnyKeyComponent), "WaitKey")]
    internal static class PlaybackMovieSkipOwnershipPatch
    {
        private static bool Prefix()
        {
            return !Input.GetKey(KeyCode.Space) && !Input.GetKeyUp(KeyCode.Space)
                && !Input.GetKey(KeyCode.LeftArrow) && !Input.GetKeyUp(KeyCode.LeftArrow)
                && !Input.GetKey(KeyCode.RightArrow) && !Input.GetKeyUp(KeyCode.RightArrow)
                && !Input.GetKey(KeyCode.P) && !Input.GetKeyUp(KeyCode.P);
        }
    }
}
