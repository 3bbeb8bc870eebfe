/*
 * Gives keyboard and screen-reader access to the main-story opening movie and to the trial room
 * for levels 0 to 4. OwnsFocus decides whether the handler is in charge, and on first use it finds
 * and caches the menu, canvas, trial room and video player. Tick then clears the UI selection,
 * rebuilds a one- or two-row list through Refresh, and maps arrows, Home/End, Backspace and Enter
 * to speech or to native actions. Describe turns canvas and video flags into a status line, and
 * Speak stores that line so Tick can announce again when the status changes. Reset drops every
 * cached reference so the next call searches the scene again.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using InControl;

namespace UnheardAccessibility
{
    internal sealed class MainStoryOpeningHandler
    {
        private MovieEstimationCanvas _canvas;
        private TrialRoomController _trialRoom;
        private UnityEngine.Video.VideoPlayer _video;
        private UIMainMenuComponent _menu;
        /// <summary>
        /// Filled once by TrialInteractionReady and emptied only by Reset.
        /// </summary>
        private readonly List<Component> _trialInteractions = new List<Component>();
        private bool _cachedInteractions;
        /// <summary>
        /// Rebuilt on each Refresh; row 0 is always the status row, and a skip row may follow it.
        /// </summary>
        private List<FocusItem> _items = new List<FocusItem>();
        private int _index;
        private bool _announced;
        /// <summary>
        /// Status text at the last Speak; Tick compares it with a fresh Describe to detect a status
        /// change.
        /// </summary>
        private string _announcedStatus;

        /// <summary>
        /// True only in the movie scene for a non-DLC save, so the trial room and DLC movies are
        /// excluded.
        /// </summary>
        internal static bool IsMainMovie()
        {
            GameSaveManager save = GameSaveManager.GetInstance;
            return SceneManager.GetActiveScene().name == "MovieEstimationScene"
                && save != null && !save.IsDlcGame();
        }

        /// <summary>
        /// Besides deciding ownership, the getter fills the cached scene references. It returns
        /// false for other scenes, for DLC saves and while the pause, options or confirmation
        /// overlay is shown.
        /// </summary>
        internal bool OwnsFocus
        {
            get
            {
                string scene = SceneManager.GetActiveScene().name;
                if (scene != "MovieEstimationScene" && scene != "TrialRoom") return false;
                GameSaveManager save = GameSaveManager.GetInstance;
                if (save == null || save.IsDlcGame()) return false;
                // Pause and options are complete overlays above this scene.
                if (_menu == null) _menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();
                if (_menu != null && (Shown(_menu.Background)
                    || Shown(_menu.OptionBackground)
                    || _menu.DoubleCheckCom != null && Shown(_menu.DoubleCheckCom.gameObject)))
                    return false;

                if (scene == "TrialRoom")
                {
                    // The trial room belongs to the opening only for levels 0 to 4.
                    if (GlobalData.LastLevelID < 0 || GlobalData.LastLevelID > 4) return false;

                    if (_trialRoom == null)
                        _trialRoom = UnityEngine.Object.FindObjectOfType<TrialRoomController>();
                    // The handler owns the trial room only until a native interaction becomes
                    // clickable; after that the game's own controls take over.
                    return _trialRoom != null && _trialRoom.isActiveAndEnabled
                        && !TrialInteractionReady();
                }

                GameVideoManager videos = GameVideoManager.GetInstance;
                // The credits video plays in the same scene, but the handler does not own it.
                if (videos != null && ReflectionHelper.GetBool(videos, "m_bCreditVideo"))
                    return false;
                if (_canvas == null) _canvas = UnityEngine.Object.FindObjectOfType<MovieEstimationCanvas>();
                if (_video == null && videos != null)
                    _video = videos.GetComponent<UnityEngine.Video.VideoPlayer>();
                return _canvas != null && _canvas.isActiveAndEnabled;
            }
        }

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        // These cached controls are references to scene objects, not script
        // calls. Only their already-active state and native allowed flag are read.
        private bool TrialInteractionReady()
        {
            // The search runs once per Reset; controls destroyed later compare equal to null and
            // are skipped by the loop check.
            if (!_cachedInteractions)
            {
                _cachedInteractions = true;
                CacheInteractions<PadUIController>();
                CacheInteractions<DrugUIController>();
                CacheInteractions<RoomDoorUIController>();
                CacheInteractions<AshtrayUIController>();
            }
            // A pad controller counts as ready on its CanClick flag alone; the other controller
            // types also need a non-null OnClickAction.
            foreach (Component interaction in _trialInteractions)
                if (interaction != null && interaction.gameObject.activeInHierarchy
                    && ReflectionHelper.GetBool(interaction, "CanClick")
                    && (interaction is PadUIController
                    || ReflectionHelper.GetMemberValue(interaction, "OnClickAction") != null))
                    return true;
            return false;
        }

        private void CacheInteractions<T>() where T : Component
        {
            // FindObjectsOfTypeAll also returns inactive objects and objects from other scenes, so
            // the scene filter is needed. Inactive controls are kept so they count once they
            // become active.
            foreach (T interaction in Resources.FindObjectsOfTypeAll<T>())
                if (interaction.gameObject.scene.name == "TrialRoom")
                    _trialInteractions.Add(interaction);
        }

        internal void Reset()
        {
            _canvas = null;
            _trialRoom = null;
            _video = null;
            _menu = null;
            _trialInteractions.Clear();
            _cachedInteractions = false;
            _items.Clear();
            _index = 0;
            _announced = false;
            _announcedStatus = null;
        }

        /// <summary>
        /// A false result lets the caller handle the repeat key elsewhere. Refresh runs first, so
        /// the index is clamped before Speak reads it.
        /// </summary>
        internal bool RepeatFocus()
        {
            if (!OwnsFocus || Initiate.IsFading) return false;
            Refresh();
            Speak();
            return true;
        }

        internal bool Tick()
        {
            if (!OwnsFocus) return false;
            // Clearing the selection keeps a selected native control from also reacting to the
            // arrows and Enter handled below.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);

            // The fade disables most of the scene synchronously before the
            // player object is destroyed. Do not re-enumerate it during this
            // unstable frame; Main's no-active-scene reset owns the cleanup.
            if (Initiate.IsFading) return true;

            Refresh();
            bool up = Input.GetKeyDown(KeyCode.UpArrow);
            if (up || Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Refresh always adds the status row, so Count is at least 1. With two rows, Down
                // from 0 gives 1, and Down again stays at 1.
                _index = Mathf.Clamp(_index + (up ? -1 : 1), 0, _items.Count - 1);
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
            {
                // Home is checked again to choose the end; if both keys go down in the same frame,
                // Home wins.
                _index = Input.GetKeyDown(KeyCode.Home) ? 0 : _items.Count - 1;
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                if (_menu != null)
                {
                    // This surface's back means "not yet". The button is hidden;
                    // only Backspace opens the confirmation without changing _index.
                    if (IsMainMovie()) MonoSingleton<GameVideoManager>.GetInstance.ResetToPlay(false);
                    if (!ReflectionHelper.Invoke(_menu, "_escapeClick", true)) Failed();
                }
                else Failed();
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // The status row has nothing to activate, so Enter reads it again.
                if (_index == 0) Speak();
                else if (!_items[_index].ActivateNow()) Failed();
            }
            else if (!_announced || (_index == 0
                && _announcedStatus != Describe()))
                Speak();
            return true;
        }

        /// <summary>
        /// Skip is offered while the canvas shows its skip prompt and the movie has not already
        /// been marked as over.
        /// </summary>
        private bool CanSkip()
        {
            return _canvas != null
                && ReflectionHelper.GetBool(_canvas, "m_bShowSkip")
                && !ReflectionHelper.GetBool(_canvas, "m_bIsOvered");
        }

        /// <summary>
        /// Rebuilding on every call lets the skip row appear and vanish as the canvas flags change.
        /// For example, if the index is 1 and the skip row disappears, Count becomes 1 and the
        /// clamp moves the index back to 0.
        /// </summary>
        private void Refresh()
        {
            _items.Clear();
            _items.Add(new FocusItem
            {
                Id = "main-opening-status",
                Describe = Describe,
                Activate = () => true
            });
            if (IsMainMovie() && CanSkip())
                _items.Add(new FocusItem
                {
                    Id = "main-opening-skip",
                    Target = _canvas.gameObject,
                    Label = Loc.Get("main_movie_skip"),
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () => CanSkip() && ReflectionHelper.InvokeNoArgs(_canvas, "_OverVideo")
                });
            _index = Mathf.Clamp(_index, 0, _items.Count - 1);
        }

        private string Describe()
        {
            // Outside the main movie, for example in the trial room, the default "playing" state
            // is kept.
            string state = "main_movie_playing";
            if (IsMainMovie())
            {
                // The native cutscene transition exists for a few frames; it
                // is clearer than describing that brief state as paused.
                if (_canvas != null && ReflectionHelper.GetBool(_canvas, "m_bIsOvered"))
                    state = "main_movie_transition";
                else if (_video == null || !_video.isPrepared)
                    state = "main_movie_preparing";
                else if (!_video.isPlaying) state = "main_movie_paused";
            }
            return Loc.Get("main_movie_status", Loc.Get(state));
        }

        /// <summary>
        /// The status is stored even when the skip row is the one spoken, so a later status change
        /// on row 0 is still detected.
        /// </summary>
        private void Speak()
        {
            _announced = true;
            _announcedStatus = Describe();
            ScreenReader.Say(_items[_index].GetSpeechText());
        }

        /// <summary>
        /// Logs the failure and speaks it, so a native action that cannot run is never silent.
        /// </summary>
        private static void Failed()
        {
            Main.Log.LogWarning("Main story movie native action unavailable.");
            ScreenReader.Say(Loc.Get("main_movie_failed"));
        }
    }

    // Unity dispatches button-up only for mouse and only when that mouse is over
    // the same Selectable. The ordinary game skip is this same native event, so
    // keep all gates and effects provided by _OverVideo after it is activated.
    [HarmonyPatch(typeof(UIPressAnyKeyComponent), "WaitKey")]
    internal static class MainMovieNavigationSkipPatch
    {
        /// <summary>
        /// Outside the main movie, or on a canvas without MovieEstimationCanvas, the original
        /// method runs unchanged. Otherwise it runs only in a frame with a mouse-up or a controller
        /// button release.
        /// </summary>
        private static bool Prefix(UIPressAnyKeyComponent __instance)
        {
            if (!MainStoryOpeningHandler.IsMainMovie()
                || __instance.GetComponent<MovieEstimationCanvas>() == null) return true;
            return Input.GetMouseButtonUp(0)
                || InputManager.ActiveDevice.AnyButtonWasReleased
                || InputManager.ActiveDevice.CommandWasReleased;
        }
    }
}
