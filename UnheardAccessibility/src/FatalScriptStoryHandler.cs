/*
 * Decides when Fatal Script DLC story scenes own keyboard focus: the movie estimation scene, or
 * FreeDLCLevel1 while the save still needs its forced timeline, in either case with no main menu
 * panel showing. While they do, Tick rebuilds a short list of spoken focus items every frame and
 * handles the arrow, Home/End, Backspace and Enter keys. Movie state and skip availability are
 * read from private canvas fields through reflection. AnnounceInvestigation is a separate path
 * that queues one summary per GameMgr instance in FreeDLCLevel2.
 */
namespace UnheardAccessibility;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

/// <summary>
/// Explains and advances native Fatal Script story scenes. The actual movie
/// transition and all game resources remain owned by the base UI/timeline.
/// </summary>
internal sealed class FatalScriptStoryHandler
{
    /// <summary>
    /// Checked against both the save's current DLC id and GameMgr.DlcVersionTag, so both must match
    /// for this handler to act.
    /// </summary>
    internal const uint FatalId = 1065280;
    readonly List<FocusItem> _items = new List<FocusItem>();
    int _index;
    /// <summary>
    /// The canvas and video player are found lazily in Refresh and kept until Reset, even after
    /// focus is lost.
    /// </summary>
    MovieEstimationCanvas _canvas;
    VideoPlayer _video;
    bool _announcedAutomaticScene;
    /// <summary>
    /// Holds the GameMgr instance already announced; a different instance lets the investigation
    /// summary be spoken again.
    /// </summary>
    GameMgr _announcedInvestigation;

    static bool IsFatalSave(GameSaveManager saves) =>
        saves != null && saves.IsDlcGame() && saves.GetCurrentDlcID() == FatalId;

    internal static bool IsMovie() =>
        SceneManager.GetActiveScene().name == "MovieEstimationScene" &&
        IsFatalSave(MonoSingleton<GameSaveManager>.GetInstance);

    static bool IsForcedStory()
    {
        if (SceneManager.GetActiveScene().name != "FreeDLCLevel1") return false;
        GameSaveManager saves = MonoSingleton<GameSaveManager>.GetInstance;
        if (!IsFatalSave(saves)) return false;
        UnheardGameSaveData data = saves.GetSaveData();
        return data != null && data.DLCTotalInfoIns != null && data.DLCTotalInfoIns.NeedPlayForceTimeLine();
    }

    static bool Shown(GameObject target) => target != null && target.activeInHierarchy;

    static bool MenuOpen()
    {
        UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
        return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) ||
            menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject));
    }

    /// <summary>
    /// Yields whenever the main menu background, options or confirmation dialog is visible, so the
    /// menu's own navigation is left alone.
    /// </summary>
    internal bool OwnsFocus =>
        (IsMovie() || IsForcedStory()) && !MenuOpen();

    internal void Reset()
    {
        _items.Clear();
        _index = 0;
        _canvas = null;
        _video = null;
        _announcedAutomaticScene = false;
        _announcedInvestigation = null;
    }

    internal bool RepeatFocus()
    {
        if (!OwnsFocus) return false;
        Refresh();
        Speak();
        return true;
    }

    internal bool Tick()
    {
        // Leaving the story drops the items but keeps the cached canvas, video and announcement
        // flags.
        if (!OwnsFocus)
        {
            _items.Clear();
            _index = 0;
            return false;
        }
        // Captured before Refresh so that on the first owning frame an arrow only speaks the item
        // instead of moving; Refresh always leaves at least one item, so indexing below is in
        // range.
        bool hadItems = _items.Count > 0;
        Refresh();
        // Clearing the native selection every frame keeps the game's own UI from also reacting to
        // the arrow keys.
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        // During a fade the only item is the transition notice and input is ignored.
        if (Initiate.IsFading) return true;
        bool previous = Input.GetKeyDown(KeyCode.UpArrow);
        bool next = Input.GetKeyDown(KeyCode.DownArrow);
        if (previous || next)
        {
            // Clamped, not wrapped: with two items, Up at 0 stays 0 and Down at 1 stays 1.
            if (hadItems) _index = Mathf.Clamp(_index + (previous ? -1 : 1), 0, _items.Count - 1);
            Speak();
        }
        else if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
        {
            _index = Input.GetKeyDown(KeyCode.Home) ? 0 : _items.Count - 1;
            Speak();
        }
        else if (Input.GetKeyDown(KeyCode.Backspace))
        {
            if (!OpenGameMenu()) Fail("story-menu");
        }
        else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // Activation may change the scene, so focus ownership is checked again before speaking
            // the rebuilt list.
            if (!_items[_index].ActivateNow()) Fail(_items[_index].Id);
            else if (OwnsFocus) { Refresh(); Speak(); }
        }
        else if (!_announcedAutomaticScene && PlaybackRunning())
        {
            // Announce the native start once, not on every polling frame.
            _announcedAutomaticScene = true;
            // Speaks the status item, not the focused one, the first time playback is seen
            // running.
            ScreenReader.Say(_items[0].GetSpeechText());
        }
        return true;
    }

    void Refresh()
    {
        // The focused Id survives the rebuild; if that item vanishes, such as skip after it is
        // used, FindIndex gives -1 and focus falls back to 0.
        string previousId = _items.Count > _index ? _items[_index].Id : null;
        _items.Clear();
        if (Initiate.IsFading)
        {
            _items.Add(new FocusItem
            {
                Id = "fatal-story-transition",
                Label = Loc.Get("fatal_story_transition"),
                Activate = () => true
            });
        }
        else if (IsMovie())
        {
            if (_canvas == null) _canvas = Object.FindObjectOfType<MovieEstimationCanvas>();
            if (_video == null)
            {
                GameVideoManager videos = MonoSingleton<GameVideoManager>.GetInstance;
                UnheardVideoPlay display = videos == null ? null : videos.GetUnheardVideoPlay();
                if (display != null) _video = display.GetComponent<VideoPlayer>();
            }
            _items.Add(new FocusItem
            {
                Id = "fatal-movie-status",
                Target = _canvas == null ? null : _canvas.gameObject,
                Describe = DescribeMovie,
                Activate = () => true
            });
            // Skip is offered only while the canvas shows it and the movie has not ended;
            // activation checks again because that can change between refresh and Enter.
            if (CanSkip())
            {
                _items.Add(new FocusItem
                {
                    Id = "fatal-movie-skip",
                    Target = _canvas.gameObject,
                    Label = Loc.Get("fatal_movie_skip"),
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () => CanSkip() && ReflectionHelper.InvokeNoArgs(_canvas, "_OverVideo")
                });
            }
        }
        else
        {
            _items.Add(new FocusItem
            {
                Id = "fatal-wrap-status",
                Describe = DescribeWrap,
                Activate = () => true
            });
        }
        _index = _items.FindIndex(item => item.Id == previousId);
        if (_index < 0) _index = 0;
    }

    string DescribeMovie()
    {
        // No player or not prepared reads as preparing, prepared and playing as playing, otherwise
        // paused; the ended flag overrides all of these as transition.
        string state = _video == null || !_video.isPrepared ? "fatal_story_preparing" :
            _video.isPlaying ? "fatal_story_playing" : "fatal_story_paused";
        if (_canvas != null && ReflectionHelper.GetBool(_canvas, "m_bIsOvered")) state = "fatal_story_transition";
        return Loc.Get("fatal_movie_status", Loc.Get(state));
    }

    static string DescribeWrap()
    {
        GameMgr game = GameMgr.GetInstance;
        bool running = game != null && game.CurrentGameState == GameMgr.GameState.Gameing;
        return Loc.Get("fatal_wrap_status", Loc.Get(running ? "fatal_story_playing" : "fatal_story_preparing"));
    }

    bool PlaybackRunning()
    {
        // Outside the movie, the forced story counts as running only in stage 2 of the free DLC
        // timeline while the game state is Gameing.
        if (IsMovie()) return _video != null && _video.isPlaying;
        GameMgr game = GameMgr.GetInstance;
        return game != null && game.StoryTimeline != null && game.StoryTimeline.IsFreeDlcStage2() &&
            game.CurrentGameState == GameMgr.GameState.Gameing;
    }

    bool CanSkip() =>
        _canvas != null && ReflectionHelper.GetBool(_canvas, "m_bShowSkip") && !ReflectionHelper.GetBool(_canvas, "m_bIsOvered");

    void Speak()
    {
        // If playback is already running, the user has just heard the current state, so the
        // one-time automatic announcement is suppressed.
        if (PlaybackRunning()) _announcedAutomaticScene = true;
        ScreenReader.Say(_items[_index].GetSpeechText());
    }

    static bool OpenGameMenu()
    {
        UIMainMenuComponent menu = Object.FindObjectOfType<UIMainMenuComponent>();
        if (menu == null) return false;
        // In the movie scene the video manager's ResetToPlay(false) runs before the menu's private
        // escape handler is invoked.
        if (IsMovie()) MonoSingleton<GameVideoManager>.GetInstance.ResetToPlay(false);
        return ReflectionHelper.Invoke(menu, "_escapeClick", true);
    }

    static void Fail(string action)
    {
        // The action Id goes to the log while the user hears only a generic failure message.
        Main.Log.LogWarning("Fatal Script native story action unavailable: " + action);
        ScreenReader.Say(Loc.Get("fatal_story_failed"));
    }

    internal void AnnounceInvestigation()
    {
        // Applies only in FreeDLCLevel2, outside fades and with the menu closed.
        if (SceneManager.GetActiveScene().name != "FreeDLCLevel2" || Initiate.IsFading || MenuOpen()) return;
        GameMgr game = GameMgr.GetInstance;
        UIRoot panels = UIRoot.GetInstance;
        // Do not speak while an answer, confirmation or result panel is
        // still showing.
        if (game == null || game.DlcVersionTag != FatalId || _announcedInvestigation == game ||
            panels == null || !Shown(panels.PlayPanel) || !Shown(panels.QuestionPanel) ||
            Shown(panels.AnswerPanel) || Shown(panels.AnswerChooseNamePanel) ||
            Shown(panels.ConfirmPanel) || Shown(panels.ResultPanel)) return;
        // Recorded before queueing, so further calls for the same GameMgr return early.
        _announcedInvestigation = game;
        // Reports the number of RoomController objects in the scene and the number of actors.
        ScreenReader.Queue(Loc.Get("fatal_second_investigation",
            Object.FindObjectsOfType<RoomController>().Length, game.ActorList.Count));
    }
}
