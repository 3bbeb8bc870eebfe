/*
 * Gives screen-reader access to one DLC's movie estimation scene, and answers which map and room a
 * level belongs to. The map and movie checks depend on the active scene name and a DLC tag
 * matching a fixed value. Each Tick rebuilds the focus list through Refresh, keeping the selected
 * item by Id. It then handles arrow, Home, End, Backspace and Enter keys, and speaks timed text
 * cards as the intro video passes set times. _items and _index hold the focus list shared by
 * RepeatFocus and Tick, while the three card fields track how far the current video's cards have
 * been announced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

namespace UnheardAccessibility
{
    internal sealed class BlackGuanyinHandler
    {
        private readonly List<FocusItem> _items = new List<FocusItem>();
        private int _index;

        internal static int MapNumber
        {
            get
            {
                string scene = SceneManager.GetActiveScene().name;
                // Returns 0 outside the three levels, or when the manager is missing or its tag
                // differs; ThirdDLCLevel2 with a matching tag gives 2.
                if (scene != "ThirdDLCLevel1" && scene != "ThirdDLCLevel2" && scene != "ThirdDLCLevel3") return 0;
                var manager = GameMgr.GetInstance;
                if (manager == null || manager.DlcVersionTag != 1205600u) return 0;
                return scene == "ThirdDLCLevel1" ? 1 : scene == "ThirdDLCLevel2" ? 2 : 3;
            }
        }
        internal static bool IsMap()
        {
            return MapNumber != 0;
        }

        internal static string GetRoomName(int roomIndex)
        {
            int map = MapNumber;
            // Room counts per map; on map 2, roomIndex 16 reads key black_map_2_room_17, while 17
            // returns empty, as does any index when map is 0.
            int count = map == 1 ? 19 : map == 2 ? 17 : map == 3 ? 12 : 0;
            return roomIndex < 0 || roomIndex >= count ? string.Empty : Loc.Get("black_map_" + map + "_room_" + (roomIndex + 1));
        }

        internal static bool IsMovie()
        {
            if (SceneManager.GetActiveScene().name != "MovieEstimationScene") return false;
            GameSaveManager save = MonoSingleton<GameSaveManager>.GetInstance;
            return save != null && save.IsDlcGame() && save.GetCurrentDlcID() == 1205600u;
        }

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        private static bool MenuOpen()
        {
            var menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();
            // The menu counts as open when its background, its option background or its
            // double-check dialog is active.
            return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) || (menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject)));
        }

        internal static bool OwnsPlaybackSubmit(Button target)
        {
            // Only claims the submit when Return, Space or KeypadEnter went down this frame on a
            // map with no menu open.
            if (target == null || !IsMap() || MenuOpen() ||
                (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.KeypadEnter))) return false;
            var root = UIRoot.GetInstance;
            if (root != null && (Shown(root.ConfirmPanel) || Shown(root.ResultPanel))) return false;
            var controller = target.GetComponentInParent<PlayPanelController>();
            // True only for the play, pause or resume button of the enclosing PlayPanelController.
            return controller != null && (target.gameObject == controller.PlayBtnGO || target.gameObject == controller.PauseBtnGo || target.gameObject == controller.ResumeBtnGo);
        }
        internal bool OwnsFocus
        {
            get
            {
                // Requires the movie scene, no open menu, no fade in progress and a
                // MovieEstimationCanvas present.
                return IsMovie() && !MenuOpen() && !Initiate.IsFading &&
                    UnityEngine.Object.FindObjectOfType<MovieEstimationCanvas>() != null;
            }
        }

        internal void Reset()
        {
            _items.Clear();
            _index = 0;
        }

        internal bool RepeatFocus()
        {
            if (!OwnsFocus) return false;
            Refresh();
            // Refresh sets _index to a valid position whenever the list is not empty.
            if (_items.Count > 0) ScreenReader.Say(_items[_index].GetSpeechText());
            return true;
        }

        internal bool Tick()
        {
            if (!OwnsFocus)
            {
                // Clearing on loss of focus makes the next session start at the first item.
                if (_items.Count > 0) Reset();
                return false;
            }
            bool changed = Refresh();
            if (_items.Count == 0) return true;
            // Clears the UI selection so arrow and Enter presses are not also routed to a selected
            // Unity control.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
            bool previous = Input.GetKeyDown(KeyCode.UpArrow);
            bool next = Input.GetKeyDown(KeyCode.DownArrow);
            if (previous || next)
            {
                // If the list just changed, Refresh already chose the index, so the press only
                // re-speaks; otherwise with 2 items, Down from 0 moves to 1 and Down again stays
                // at 1.
                if (!changed) _index = Mathf.Clamp(_index + (previous ? -1 : 1), 0, _items.Count - 1);
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
            {
                // Home jumps to the first item and End to the last.
                _index = Input.GetKeyDown(KeyCode.Home) ? 0 : _items.Count - 1;
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                var menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();
                if (menu == null) Fail("movie-menu");
                else
                {
                    // Resets the video to play before calling the menu's private escape handler.
                    MonoSingleton<GameVideoManager>.GetInstance.ResetToPlay(false);
                    if (!ReflectionHelper.Invoke(menu, "_escapeClick", true)) Fail("movie-menu");
                }
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                var item = _items[_index];
                // After a successful activation the list is rebuilt and the item re-spoken, since
                // activation can remove items such as skip.
                if (!item.ActivateNow()) Fail(item.Id);
                else if (OwnsFocus) { Refresh(); if (_items.Count > 0) Speak(); }
            }
            else if (changed)
            {
                // On a list change, due cards are spoken together with the current item; the item
                // is spoken alone only when no card is due.
                if (!AnnounceIntroCards(_items[_index].GetSpeechText())) Speak();
                return true;
            }
            AnnounceIntroCards();
            return true;
        }

        private void Speak()
        {
            ScreenReader.Say(_items[_index].GetSpeechText());
        }

        private static void Fail(string action)
        {
            Main.Log.LogWarning($"Black Guanyin native action unavailable: {action}");
            ScreenReader.Say(Loc.Get("black_action_failed"));
        }

        private bool Refresh()
        {
            // The selected Id is saved before clearing, so the selection survives the rebuild.
            string prior = _items.Count > _index ? _items[_index].Id : null;
            // Comma-joined Ids before and after the rebuild are compared to report whether the
            // list changed.
            string priorIds = string.Join(",", _items.Select(i => i.Id).ToArray());
            _items.Clear();
            var canvas = UnityEngine.Object.FindObjectOfType<MovieEstimationCanvas>();
            var manager = MonoSingleton<GameVideoManager>.GetInstance;
            var video = manager == null ? null : manager.GetComponent<VideoPlayer>();
            // Without a canvas or video player the list stays empty and no change is reported.
            if (canvas == null || video == null) return false;
            _items.Add(new FocusItem { Id = "black-movie-status", Target = canvas.gameObject,
                Describe = () => Loc.Get("black_movie_status", Loc.Get(video.isPlaying ? "black_movie_playing" : "black_movie_paused")),
                Activate = () => true });
            // Skip is listed only while CanSkip holds, and Activate checks it again before
            // invoking the canvas's private _OverVideo.
            if (CanSkip(canvas)) _items.Add(new FocusItem { Id = "black-movie-skip", Target = canvas.gameObject,
                Label = Loc.Get("black_movie_skip"), Hint = Loc.Get("press_to_interact"),
                Activate = () => CanSkip(canvas) && ReflectionHelper.InvokeNoArgs(canvas, "_OverVideo") });
            // FindIndex gives -1 when the prior Id is gone or was null, which falls back to the
            // first item.
            _index = _items.FindIndex(i => i.Id == prior);
            if (_index < 0) _index = 0;
            return priorIds != string.Join(",", _items.Select(i => i.Id).ToArray());
        }

        /// <summary>
        /// Parallel arrays of video times in seconds and localization keys: the card at position i
        /// is due once video.time reaches times[i].
        /// </summary>
        private static readonly double[] _cardTimes = { 0.08, 66.8, 99 };
        private static readonly string[] _cardKeys = { "black_archive_latest", "black_archive_002", "black_intro_title" };
        private static readonly double[] _record001Times = { 37.08 };
        private static readonly string[] _record001Keys = { "black_archive_001" };
        private static readonly double[] _record000Times = { 48 };
        private static readonly string[] _record000Keys = { "black_archive_000" };
        private MovieEstimationCanvas _introCanvas;
        private string _cardResource;
        private int _announcedCards;

        private static bool CanSkip(MovieEstimationCanvas canvas)
        {
            // Reads two private canvas flags by reflection: skip must be shown and the video not
            // yet over.
            return canvas != null && ReflectionHelper.GetBool(canvas, "m_bShowSkip") &&
                !ReflectionHelper.GetBool(canvas, "m_bIsOvered");
        }

        private bool AnnounceIntroCards(string simultaneousStatus = null)
        {
            if (!OwnsFocus) return false;
            var canvas = UnityEngine.Object.FindObjectOfType<MovieEstimationCanvas>();
            var video = MonoSingleton<GameVideoManager>.GetInstance.GetComponent<VideoPlayer>();
            // No announcement until the video is prepared and has a URL.
            if (canvas == null || video == null || !video.isPrepared || video.url == null) return false;
            // Backslashes are normalized so the suffix checks below match on either path style.
            string currentVideo = video.url.Replace('\\', '/');
            double[] times;
            string[] keys;
            // The video file's name selects its card schedule, and any other video announces
            // nothing.
            if (currentVideo.EndsWith("/StreamingAssets_3RD_DLC/video/001_CN.webm", StringComparison.OrdinalIgnoreCase))
            { times = _cardTimes; keys = _cardKeys; }
            else if (currentVideo.EndsWith("/StreamingAssets_3RD_DLC/video/002_CN.webm", StringComparison.OrdinalIgnoreCase))
            { times = _record001Times; keys = _record001Keys; }
            else if (currentVideo.EndsWith("/StreamingAssets_3RD_DLC/video/003_CN.webm", StringComparison.OrdinalIgnoreCase))
            { times = _record000Times; keys = _record000Keys; }
            else return false;
            // A new canvas or video restarts card progress at zero.
            if (_introCanvas != canvas || _cardResource != currentVideo)
            { _introCanvas = canvas; _cardResource = currentVideo; _announcedCards = 0; }
            var announcement = new List<string>();
            // Every card whose time has passed is spoken in one go; first seen at 70 seconds in
            // 001_CN, both the 0.08 and 66.8 cards are joined and _announcedCards becomes 2.
            while (_announcedCards < times.Length && video.time >= times[_announcedCards])
                announcement.Add(Loc.Get(keys[_announcedCards++]));
            if (announcement.Count == 0) return false;
            // The caller's status text follows the cards in the same utterance.
            if (!string.IsNullOrEmpty(simultaneousStatus)) announcement.Add(simultaneousStatus);
            ScreenReader.Say(string.Join("\n", announcement.ToArray()));
            return true;
        }
    }
}
