/*
 * Runs a Ctrl+P time jump dialog for the story timeline, and reports through Tick's return value
 * whether it consumed this frame's input. Tick handles three states in order. While the window is
 * open, it processes a cancel or a submitted time, seeking through PlaybackKeyboardHandler and
 * keeping the window open with a spoken error if the seek fails. After the window closes, it waits
 * until Enter, Escape and P are released. Otherwise it watches for Ctrl+P. A Harmony prefix uses
 * IsBlocking to skip the main menu's Update during all of this.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace UnheardAccessibility
{
    internal static class TimeJumpHandler
    {
        /// <summary>
        /// The timeline captured when the window opens; submissions seek within it, and it is
        /// cleared whenever the window closes.
        /// </summary>
        private static OneTimeline _recording;
        private static bool _awaitRelease;

        internal static bool IsBlocking => TimeJumpWindow.IsOpen || _awaitRelease;

        internal static bool Tick()
        {
            if (TimeJumpWindow.IsOpen)
            {
                if (TimeJumpWindow.Cancelled)
                {
                    Close();
                    ScreenReader.Say(Loc.Get("time_jump_cancelled"));
                    return true;
                }

                string submission = TimeJumpWindow.TakeSubmission();
                if (submission != null)
                {
                    if (PlaybackKeyboardHandler.TrySeekAbsolute(_recording, submission, out string failure))
                    {
                        Close();
                    }
                    else
                    {
                        string message = Loc.Get(failure);
                        TimeJumpWindow.ShowError(message);
                        ScreenReader.Say(message);
                    }
                }
                return true;
            }

            // Swallows input until the keys that closed the window are fully released, including
            // their release frame, so the same press neither reaches the menu nor reopens the
            // dialog.
            if (_awaitRelease)
            {
                if (Input.GetKey(KeyCode.Return) ||
                    Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Escape) ||
                    Input.GetKey(KeyCode.P) ||
                    Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter) ||
                    Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.P)) return true;
                _awaitRelease = false;
                return true;
            }

            if (!Input.GetKeyDown(KeyCode.P) || !(Input.GetKey(KeyCode.LeftControl) ||
                                                  Input.GetKey(KeyCode.RightControl))) return false;
            // Returns true even when seeking is not possible, so Ctrl+P is still consumed.
            if (!PlaybackKeyboardHandler.CanSeekInvestigation()) return true;

            _recording = GameMgr.GetInstance.StoryTimeline;
            try
            {
                if (TimeJumpWindow.Open(Loc.Get("time_jump_title"), Loc.Get("time_jump_label"), string.Empty))
                    return true;
                Main.Log.LogWarning("Could not create the native time jump editor.");
            }
            catch (Exception exception)
            {
                Main.Log.LogWarning("Native time jump editor failed: " + exception);
            }
            // Reached when Open returned false or threw; any partly built window is closed and the
            // captured timeline is dropped.
            TimeJumpWindow.Close();
            _recording = null;
            ScreenReader.Say(Loc.Get("time_jump_open_failed"));
            return true;
        }

        internal static void Close()
        {
            TimeJumpWindow.Close();
            _recording = null;
            _awaitRelease = true;
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(UIMainMenuComponent), "Update")]
    internal static class TimeJumpMenuInputPatch
    {
        /// <summary>
        /// Returning false makes Harmony skip the menu's own Update while the dialog or the key
        /// release wait is active.
        /// </summary>
        private static bool Prefix()
        {
            return !TimeJumpHandler.IsBlocking;
        }
    }
}
