/*
 * Takes over keyboard focus during ending credits, either the rolling credits for two DLC ids or
 * the main-game credits video. It offers one or two items: the current credit speech and, while
 * the native skip is offered, a skip action. Tick handles navigation keys, rebuilds the items from
 * the live scene each frame while keeping the focused id, and then lets the roll narrator or
 * caption transcript announce new lines. A static return scene, set when the credits fade out or
 * the video ends, lets TryQueueMenuReturn announce the start menu once on arrival. The Harmony
 * prefix lets the native key wait finish on mouse or controller release during these credits.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UnheardAccessibility
{
    // Reads credits already rendered by the native ending handlers:
    // UICreditViewComponent (DLC games) and MovieEstimationCanvas (main
    // game). Their coroutines remain responsible for timing, typewriter
    // text, cleanup, and transition into Start Menu.
    internal sealed class EndingCreditsHandler
    {
        /// <summary>
        /// Rebuilt by Refresh; _index points into it and stays on the same item id across rebuilds.
        /// </summary>
        private readonly List<FocusItem> _items = new List<FocusItem>();
        private readonly GhostFestivalCreditsNarrator _roll =
            new GhostFestivalCreditsNarrator();
        private readonly MainCreditsTranscript _captions =
            new MainCreditsTranscript();
        private int _index;
        /// <summary>
        /// Static, and cleared by Reset only when the active scene differs from the one named, so
        /// it carries into the start menu.
        /// </summary>
        private static string _returnScene;
        private UICreditViewComponent _view;
        private MovieEstimationCanvas _canvas;
        private VideoPlayer _video;

        internal static bool IsRollingCredits()
        {
            // True only in CreditScene for a DLC game whose id is the Fatal Script id or 1205600.
            if (SceneManager.GetActiveScene().name != "CreditScene")
            {
                return false;
            }
            GameSaveManager save = GameSaveManager.GetInstance;
            return save != null && save.IsDlcGame() &&
                (save.GetCurrentDlcID() == FatalScriptStoryHandler.FatalId ||
                    save.GetCurrentDlcID() == 1205600u);
        }

        internal static bool IsMainCredits()
        {
            if (SceneManager.GetActiveScene().name != "MovieEstimationScene")
            {
                return false;
            }
            GameSaveManager save = GameSaveManager.GetInstance;
            GameVideoManager manager = GameVideoManager.GetInstance;
            // Main-game credits are told apart from other movies in this scene by the video
            // manager's credit flag, which is read by reflection.
            return save != null && !save.IsDlcGame() && manager != null &&
                ReflectionHelper.GetBool(manager, "m_bCreditVideo");
        }

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        private static bool MenuOpen()
        {
            UIMainMenuComponent menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();
            // An open start-menu background, options screen or confirm dialog hands focus back to
            // the menu.
            return menu != null && (Shown(menu.Background) || Shown(menu.OptionBackground) ||
                (menu.DoubleCheckCom != null && Shown(menu.DoubleCheckCom.gameObject)));
        }

        internal bool OwnsFocus
        {
            get { return (IsRollingCredits() || IsMainCredits()) && !MenuOpen(); }
        }

        // Clear all credit-specific state at scene entry so the next credits
        // cannot inherit a destroyed object or caption.
        internal void Reset()
        {
            _items.Clear();
            _index = 0;
            _view = null;
            _canvas = null;
            // Unsubscribes before the player is dropped, so NaturalVideoEnd is not called for an
            // old video.
            if (_video != null)
            {
                _video.loopPointReached -= NaturalVideoEnd;
            }
            _video = null;
            _captions.Reset();
            // _returnScene is kept while the active scene is the start menu it names, so
            // TryQueueMenuReturn can still use it there.
            if (_returnScene != null && SceneManager.GetActiveScene().name != _returnScene)
            {
                _returnScene = null;
            }
        }

        internal bool RepeatFocus()
        {
            // Returns false, leaving the repeat to the caller, when credits don't own focus, a
            // fade is running, or there is nothing to read.
            if (!OwnsFocus || Initiate.IsFading)
            {
                return false;
            }
            Refresh();
            if (_items.Count == 0)
            {
                return false;
            }
            Speak();
            return true;
        }

        internal bool Tick()
        {
            // Once the rolling credits have stopped and the scene fades out,
            // remember the start menu so its arrival can be announced.
            if (_view != null && IsRollingCredits() && Initiate.IsFading &&
                !ReflectionHelper.GetBool(_view, "m_bPlaying"))
            {
                _returnScene = GlobalManager.GetInstance.StartMenuSceneName;
            }
            if (!OwnsFocus)
            {
                // Leaving credits drops unread lines and the item list so that nothing stale is
                // spoken later.
                ClearPending();
                _items.Clear();
                _index = 0;
                return false;
            }
            if (EventSystem.current != null)
            {
                // Clears the EventSystem selection every frame the credits own focus, so no native
                // button stays selected while keys are handled here.
                EventSystem.current.SetSelectedGameObject(null);
            }
            if (Initiate.IsFading)
            {
                // During a fade the handler still claims focus but reads nothing and ignores keys.
                return true;
            }
            Refresh();
            if (_items.Count == 0)
            {
                return true;
            }

            bool up = Input.GetKeyDown(KeyCode.UpArrow);
            bool down = Input.GetKeyDown(KeyCode.DownArrow);
            if (up || down)
            {
                // Clamped, so Up on the first item or Down on the last rereads it; for example,
                // index 1 of 2 plus Down stays at 1.
                _index = Mathf.Clamp(_index + (up ? -1 : 1), 0, _items.Count - 1);
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
            {
                _index = Input.GetKeyDown(KeyCode.Home) ? 0 : _items.Count - 1;
                Speak();
            }
            else if (Input.GetKeyDown(KeyCode.Backspace))
            {
                ClearPending();
                // Backspace hands off to the menu's own escape handler with the argument true; if
                // the menu is missing or the call fails, the failure is spoken.
                UIMainMenuComponent menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();
                // Restart the menu preview video when leaving the main-game
                // credits.
                if (IsMainCredits())
                {
                    GameVideoManager.GetInstance.ResetToPlay(false);
                }
                if (menu == null ||
                    !ReflectionHelper.Invoke(menu, "_escapeClick", true))
                {
                    Fail();
                }
            }
            else if (Input.GetKeyDown(KeyCode.Return) ||
                Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // After a successful activation, the items are refreshed and read again only if
                // the credits still own focus and no fade has started, as after a skip that ends
                // the credits.
                if (!_items[_index].ActivateNow())
                {
                    Fail();
                }
                else if (OwnsFocus && !Initiate.IsFading)
                {
                    Refresh();
                    Speak();
                }
            }
            // New lines are announced only after keys are handled, and not when the action just
            // started a fade.
            if (OwnsFocus && !Initiate.IsFading)
            {
                if (IsRollingCredits())
                {
                    _roll.AnnouncePendingLines();
                }
                else
                {
                    _captions.AnnouncePending();
                }
            }
            return true;
        }

        private void Refresh()
        {
            // Remembers the focused id; after the rebuild the same id is looked up, falling back
            // to index 0, for example when the focused skip item disappears.
            string prior = _items.Count > _index ? _items[_index].Id : null;
            _items.Clear();

            if (IsRollingCredits())
            {
                // The view is found once after each Reset and then reused.
                if (_view == null) _view = UnityEngine.Object.FindObjectOfType<UICreditViewComponent>();
                if (_view == null || !_view.isActiveAndEnabled)
                {
                    return;
                }
                _roll.Refresh(_view);
                _items.Add(new FocusItem
                {
                    Id = "ending-credit-current",
                    Target = _view.gameObject,
                    Describe = () => _roll.GetCurrentSpeech(false),
                    Activate = () => true
                });
                var skipText = _view.CreditSkip == null ? null : _view.CreditSkip.GetComponent<Text>();
                var wait = _view.GetComponent<UIPressAnyKeyComponent>();
                // Offer skipping only while the native skip prompt is shown.
                if (skipText != null && skipText.isActiveAndEnabled && wait != null && wait.m_ac != null)
                {
                    _items.Add(new FocusItem
                    {
                        Id = "ending-credit-skip",
                        Label = Loc.Get("ghost_credit_skip"),
                        Hint = Loc.Get("press_to_interact"),
                        Activate = () =>
                        {
                            wait.m_ac.Invoke();
                            return true;
                        }
                    });
                }
            }
            else
            {
                // The canvas may be null; the current item then has no target and skip is not
                // offered.
                if (_canvas == null) _canvas = UnityEngine.Object.FindObjectOfType<MovieEstimationCanvas>();
                // Resolve the credits video once and subscribe to its
                // natural end.
                if (_video == null)
                {
                    // No null check here: this branch runs only while IsMainCredits holds, and
                    // that test already required the manager to exist.
                    UnheardVideoPlay play = GameVideoManager.GetInstance.GetUnheardVideoPlay();
                    _video = play == null ? null : play.GetComponent<VideoPlayer>();
                    if (_video != null) _video.loopPointReached += NaturalVideoEnd;
                }
                _captions.Refresh(_video);
                _items.Add(new FocusItem
                {
                    Id = "ending-credit-current",
                    Target = _canvas == null ? null : _canvas.gameObject,
                    Describe = _captions.GetCurrentSpeech,
                    Activate = () => true
                });
                if (CanSkipMovie())
                {
                    _items.Add(new FocusItem
                    {
                        Id = "ending-credit-skip",
                        Label = Loc.Get("ghost_credit_skip"),
                        Hint = Loc.Get("press_to_interact"),
                        Activate = () => CanSkipMovie() &&
                            ReflectionHelper.InvokeNoArgs(_canvas, "_OverVideo")
                    });
                }
            }

            _index = _items.FindIndex(item => item.Id == prior);
            if (_index < 0)
            {
                _index = 0;
            }
        }

        private bool CanSkipMovie()
        {
            // Skip is offered while the canvas shows its skip option and the video is not already
            // over.
            return _canvas != null &&
                ReflectionHelper.GetBool(_canvas, "m_bShowSkip") &&
                !ReflectionHelper.GetBool(_canvas, "m_bIsOvered");
        }

        private void ClearPending()
        {
            _roll.ClearPendingSpeech();
            _captions.ClearPending();
        }

        private void Speak()
        {
            // Pending narrator lines are dropped before speaking, so a requested read is not
            // followed by older queued lines.
            ClearPending();
            ScreenReader.Say(_items[_index].GetSpeechText());
        }

        private static void Fail()
        {
            // Backspace and Enter failures share this log line and spoken message.
            Main.Log.LogWarning("Ending credits native action unavailable.");
            ScreenReader.Say(Loc.Get("ending_credit_failed"));
        }

        // When the credits video ends naturally, remember the start menu so
        // its arrival can be announced once.
        private void NaturalVideoEnd(VideoPlayer video)
        {
            // Subscribed to loopPointReached in Refresh.
            _returnScene = GlobalManager.GetInstance.StartMenuSceneName;
        }

        internal static bool TryQueueMenuReturn(string text, GameObject root)
        {
            // Returns false until the start menu scene named in _returnScene is active.
            if (_returnScene == null || SceneManager.GetActiveScene().name != _returnScene)
            {
                return false;
            }
            UIMainMenuComponent menu = UnityEngine.Object.FindObjectOfType<UIMainMenuComponent>();
            // The text is queued only when focus lands on the start menu's button list, and the
            // flag is then cleared so this happens once.
            if (menu == null || !menu.IsStartMenu || root != menu.ButtonLstObject)
            {
                return false;
            }
            _returnScene = null;
            ScreenReader.Queue(text);
            return true;
        }
    }

    // During ending credits, the native key wait finishes only on a mouse
    // click or a controller button release.
    [HarmonyPatch(typeof(UIPressAnyKeyComponent), "WaitKey")]
    internal static class EndingCreditsKeyboardSkipPatch
    {
        private static bool Prefix(UIPressAnyKeyComponent __instance)
        {
            // The patch acts only on a key wait attached to the credit view or the credits canvas,
            // during the matching credits.
            bool dlc = EndingCreditsHandler.IsRollingCredits() &&
                __instance.GetComponent<UICreditViewComponent>() != null;
            bool main = EndingCreditsHandler.IsMainCredits() &&
                __instance.GetComponent<MovieEstimationCanvas>() != null;
            if (!dlc && !main)
            {
                // Returning true lets the native WaitKey run unchanged.
                return true;
            }
            // The native WaitKey body runs only on frames with a left mouse release or a
            // controller button or command release; on other frames it is skipped.
            return Input.GetMouseButtonUp(0) ||
                InputManager.ActiveDevice.AnyButtonWasReleased ||
                InputManager.ActiveDevice.CommandWasReleased;
        }
    }
}
