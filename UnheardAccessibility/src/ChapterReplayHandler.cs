/*
 * Restarts the current chapter through the game's own reset and then starts it with the game's
 * play command. Request records the active scene name and a 60-second deadline before calling
 * RestartGame. OnSceneLoaded confirms that the same scene came back, or drops the request if
 * another scene loaded. Tick is polled afterwards; it waits out fades and pauses and presses play
 * once the game is in the Prologue state with the play button enabled. The pending scene name is
 * the shared state, and while it is set new requests are ignored.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace UnheardAccessibility
{
    /// <summary>Reuses the game's complete chapter reset and native play command.</summary>
    internal static class ChapterReplayHandler
    {
        static string _pendingScene;
        static bool _loaded;
        static float _deadline;

        internal static bool Request()
        {
            // While a replay is in flight further requests do nothing; every path returns true, so
            // callers cannot tell a refused request from a started one.
            if (_pendingScene != null) return true;
            GameMgr game = GameMgr.GetInstance;
            UIRoot ui = UIRoot.GetInstance;
            if (game == null || ui == null || game.StoryTimeline == null || game.Player == null ||
                Object.FindObjectOfType<RoomController>() == null || Initiate.IsFading ||
                game.IsLevelEnding1() || game.IsLevelEnding2() || game.IsLevelEnding3() ||
                Object.FindObjectOfType<StartMenuSettingComponent>() != null) return true;
            GlobalManager manager = GlobalManager.GetInstance;
            FlowStatusLogic status = manager == null ? null : manager.GetCurrentFlowStatusLogic();
            if (status != null && status.StatusType == EFlowStatusType.BlackGuanyin) return true;

            UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
            // Resumes from the pause menu before restarting, because Tick will not press play
            // while the manager reports a pause.
            if (menu != null && manager != null && manager.IsPaused) menu.OnClickReturnToGame();
            _pendingScene = SceneManager.GetActiveScene().name;
            _loaded = false;
            // The matching scene load refreshes this deadline, so loading gets 60 seconds and
            // reaching playback readiness gets another 60.
            _deadline = Time.unscaledTime + 60f;
            game.RestartGame();
            return true;
        }

        internal static void OnSceneLoaded(string scene)
        {
            if (_pendingScene == null) return;
            if (_pendingScene != scene)
            {
                Clear();
                return;
            }
            _loaded = true;
            _deadline = Time.unscaledTime + 60f;
        }

        /// <summary>Presses the native play control once the restored timeline can resume.</summary>
        internal static void Tick()
        {
            if (_pendingScene == null) return;
            if (Time.unscaledTime > _deadline)
            {
                Clear();
                Main.Log.LogWarning("Chapter replay did not reach native playback readiness.");
                ScreenReader.Say(Loc.Get("replay_not_started"));
                return;
            }
            if (!_loaded || Initiate.IsFading) return;
            GameMgr game = GameMgr.GetInstance;
            UIRoot ui = UIRoot.GetInstance;
            if (game == null || ui == null || game.StoryTimeline == null || ui.PlayPanel == null) return;
            TimelineManager timelineManager = TimelineManager.GetInstance;
            // If the story timeline is already current in the StoryPlaying state, playback started
            // without help and the request simply ends.
            if (game.CurrentGameState == GameMgr.GameState.StoryPlaying &&
                timelineManager != null && timelineManager.CurrentTimeline != null &&
                timelineManager.CurrentTimeline == game.StoryTimeline)
            {
                Clear();
                return;
            }
            GlobalManager manager = GlobalManager.GetInstance;
            FlowStatusLogic status = manager == null ? null : manager.GetCurrentFlowStatusLogic();
            if ((manager != null && manager.IsPaused) ||
                (status != null && status.StatusType == EFlowStatusType.BlackGuanyin)) return;
            if (game.CurrentGameState != GameMgr.GameState.Prologue || !ui.IsPlayBtnEnable()) return;
            Clear();
            ui.OnPressPlay();
            AnswerPlaybackStateHandler.RememberPlaybackChoice();
        }

        static void Clear()
        {
            _pendingScene = null;
            _loaded = false;
        }
    }
}
