/*
 * Lays a Rooms or People quick list over the investigation focus list that a caller scans. For
 * each scan the caller calls BeginScan and then ProjectNames or Project with the scanned rows.
 * Project either passes the rows through unchanged for gameplay or builds a filtered copy with
 * scope, empty and back rows. HandleKeys opens a surface with G or H, gathers typed digits to jump
 * to a row's NavigationNumber, and clears those digits on navigation keys. Focus and announcement
 * requests wait in fields until TakeFocus and TakeAnnouncement consume them, while
 * RefreshRequested tells the caller to scan again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnheardAccessibility
{
    // A small modal projection over the investigation list; it never changes
    // native room or People data. It only opens game actions already exposed by
    // the room-selection action and the normal interrogation prompt.
    internal sealed class QuickNavigationHandler
    {
        /// <summary>
        /// Gameplay means no quick list is open.
        /// </summary>
        private enum Surface { Gameplay, Rooms, People }
        private Surface _surface;
        /// <summary>
        /// Set by Project and cleared by BeginScan, so G and H act only after a scan in which
        /// Project ran.
        /// </summary>
        private bool _available;
        /// <summary>
        /// True when ProjectNames runs while a person activation is still waiting for its focus
        /// return.
        /// </summary>
        private bool _names;
        /// <summary>
        /// The values are 0 for all, 1 for here and 2 for unmarked, as ScopeLabel names them.
        /// </summary>
        private int _scope;
        private string _digits = string.Empty;
        private List<FocusItem> _source = new List<FocusItem>();
        private string _requestedFocus;
        private string _announcement;
        /// <summary>
        /// Id of the person row last activated; Project consumes it to restore focus.
        /// </summary>
        private string _actorReturn;
        private Func<int> _currentRoom;
        private Func<bool> _returnToMap;
        internal bool RefreshRequested { get; private set; }
        internal bool IsListOpen { get { return _available && _surface != Surface.Gameplay; } }
        internal bool OwnsCategoryArrows
        {
            get { return IsListOpen && _surface == Surface.People && !_names; }
        }

        internal void Configure(Func<int> currentRoom, Func<bool> returnToMap)
        {
            _currentRoom = currentRoom;
            _returnToMap = returnToMap;
        }

        /// <summary>
        /// The scope is not cleared here; Open sets it back to 0 each time a list opens.
        /// </summary>
        internal void Reset()
        {
            _surface = Surface.Gameplay;
            _available = false;
            _names = false;
            _digits = string.Empty;
            _actorReturn = null;
            _requestedFocus = null;
            _announcement = null;
            _source = new List<FocusItem>();
            RefreshRequested = false;
        }

        internal void BeginScan()
        {
            _available = false;
            _names = false;
        }

        /// <summary>
        /// The list comes back unchanged; the call only records whether the name surface follows an
        /// activation from this list.
        /// </summary>
        internal List<FocusItem> ProjectNames(List<FocusItem> source)
        {
            _names = _actorReturn != null;
            return source;
        }

        internal List<FocusItem> Project(List<FocusItem> source)
        {
            _available = true;
            _source = source;
            if (_actorReturn != null)
            {
                // After a name selection, focus returns to the person that
                // was activated from this list.
                _requestedFocus = _actorReturn;
                _actorReturn = null;
                _digits = string.Empty;
            }
            // On the gameplay surface the rows pass through, but they are still stored so Open can
            // find the first room or person.
            if (_surface == Surface.Gameplay) return source;

            List<FocusItem> items = new List<FocusItem>();
            if (_surface == Surface.People)
                items.Add(new FocusItem
                {
                    Id = "quick:scope",
                    Describe = () => Loc.Get("quick_scope", ScopeLabel()),
                    Hint = Loc.Get("quick_scope_hint"),
                    Activate = () => ChangeScope(1),
                    Adjust = ChangeScope
                });

            // A people row retains Actor for its managed name/mark feature; do
            // not include that more specific surface in room mode.
            foreach (FocusItem target in source.Where(i => i.Id.StartsWith(_surface == Surface.Rooms ? "room:" : "actor:", StringComparison.Ordinal)))
            {
                // Only people rows are filtered by scope; room rows are all kept.
                if (_surface == Surface.People && !MatchesScope(target)) continue;
                // Room rows use DescribeDirectly, and people rows keep their own Describe.
                items.Add(Copy(target, () => Activate(target),
                    _surface == Surface.Rooms ? target.DescribeDirectly : target.Describe));
            }
            // The empty row is added when no row carries a positive NavigationNumber, so an empty
            // list still has something to say.
            if (!items.Any(i => i.NavigationNumber > 0))
                items.Add(new FocusItem
                {
                    Id = "quick:empty",
                    Label = Loc.Get("quick_empty"),
                    Activate = () => { ScreenReader.Say(Loc.Get("quick_empty")); return true; }
                });
            items.Add(Entry("back", "name_back", Close));
            return items;
        }

        private static FocusItem Copy(FocusItem item, Func<bool> activate,
            Func<string> describe)
        {
            // Preserve the existing fixed-position and number contents; replace
            // only the outer button so native detail/refresh behavior disappears.
            return new FocusItem
            {
                Id = item.Id,
                Label = item.Label,
                Target = item.Target,
                Position = item.Position,
                Describe = describe,
                Hint = item.Hint,
                Failure = item.Failure,
                Activate = activate,
                NavigationNumber = item.NavigationNumber,
                Disabled = item.Disabled
            };
        }

        private static FocusItem Entry(string id, string key, Func<bool> activate)
        {
            return new FocusItem
            {
                Id = "quick:" + id, Describe = () => Loc.Get(key),
                Hint = Loc.Get("press_to_interact"), Activate = activate, Failure = null
            };
        }

        private string ScopeLabel()
        {
            return Loc.Get(_scope == 0 ? "quick_all"
                : _scope == 1 ? "quick_here" : "quick_unmarked");
        }

        /// <summary>
        /// A row without an Actor is dropped in every scope. Scope 1 compares the actor's room with
        /// the current-room callback, and scope 2 keeps actors whose KeyIndex is negative.
        /// </summary>
        private bool MatchesScope(FocusItem item)
        {
            Actor actor = item.Target == null ? null : item.Target.GetComponent<Actor>();
            if (actor == null) return false;
            if (_scope == 0) return true;
            if (_scope == 1) return _currentRoom != null
                && actor.CurrentRoomIndex == _currentRoom();
            return actor.KeyIndex < 0;
        }

        private bool ChangeScope(int direction)
        {
            // The added 3 keeps the result non-negative: scope 0 with direction -1 gives (0 - 1 +
            // 3) % 3 = 2, and scope 2 with +1 gives 0. Focus goes back to the scope row without an
            // extra announcement.
            _scope = (_scope + direction + 3) % 3;
            Request("quick:scope", string.Empty);
            return true;
        }

        /// <summary>
        /// The first matching row comes from the rows that Project last stored; when there is none,
        /// focus goes to the empty row.
        /// </summary>
        private bool Open(Surface surface)
        {
            _surface = surface;
            _scope = 0;
            FocusItem first = _source.FirstOrDefault(i => i.Id.StartsWith(
                surface == Surface.Rooms ? "room:" : "actor:", StringComparison.Ordinal));
            Request(first == null ? "quick:empty" : first.Id,
                Loc.Get(surface == Surface.Rooms ? "quick_room_help" : "quick_people_help"));
            return true;
        }

        private bool Close()
        {
            return _returnToMap != null && _returnToMap();
        }

        /// <summary>
        /// A room row uses NavigateDirectly when it has one, and otherwise ActivateNow. A
        /// successful room choice closes the list, while a person choice records its Id so focus
        /// can return to that person.
        /// </summary>
        private bool Activate(FocusItem target)
        {
            bool room = _surface == Surface.Rooms;
            bool success = room && target.NavigateDirectly != null
                ? target.NavigateDirectly() : target.ActivateNow();
            if (!success) return false;
            _digits = string.Empty;
            if (room) Close(); else _actorReturn = target.Id;
            return true;
        }

        /// <summary>
        /// Starting a new request also drops any digits typed so far.
        /// </summary>
        private void Request(string id, string announcement)
        {
            _requestedFocus = id;
            _announcement = announcement;
            _digits = string.Empty;
            RefreshRequested = true;
        }

        /// <summary>
        /// A request is given out once; after that, the caller's previous focus is used.
        /// </summary>
        internal string TakeFocus(string previous)
        {
            string result = _requestedFocus;
            _requestedFocus = null;
            return result ?? previous;
        }

        /// <summary>
        /// Clears RefreshRequested, so a caller that has taken the announcement will not refresh
        /// again for the same request.
        /// </summary>
        internal string TakeAnnouncement()
        {
            string result = _announcement;
            _announcement = null;
            RefreshRequested = false;
            return result;
        }

        /// <summary>
        /// Returns true when this method consumed the key, and false when the caller should handle
        /// it.
        /// </summary>
        internal bool HandleKeys(List<FocusItem> items, int index, Action<int> select)
        {
            if (OwnsCategoryArrows && (Input.GetKeyDown(KeyCode.LeftArrow)
                || Input.GetKeyDown(KeyCode.RightArrow)))
                return ChangeScope(Input.GetKeyDown(KeyCode.LeftArrow) ? -1 : 1);
            // Investigation chapter-shortcut controls own their own shortcuts.
            bool modified = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            if (_available && !modified)
            {
                if (Input.GetKeyDown(KeyCode.G)) return Open(Surface.Rooms);
                if (Input.GetKeyDown(KeyCode.H)) return Open(Surface.People);
            }
            // When neither a list nor the name surface is active, only G and H are handled here.
            if (!_names && !IsListOpen) return false;
            if (!modified)
            {
                for (int i = 0; i < 10; i++)
                    if (Input.GetKeyDown(KeyCode.Alpha0 + i) || Input.GetKeyDown(KeyCode.Keypad0 + i))
                    {
                        // The digits are capped at six, so further digits do not append but still
                        // run the lookup again. For example, typing 1 and then 2 looks for
                        // NavigationNumber 12.
                        if (_digits.Length < 6) _digits += i.ToString();
                        SelectNumber(items, select);
                        return true;
                    }
            }
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                if (_digits.Length > 0)
                {
                    _digits = _digits.Substring(0, _digits.Length - 1);
                    if (_digits.Length == 0) ScreenReader.Say(Loc.Get("quick_number_clear"));
                    else SelectNumber(items, select);
                    return true;
                }
                // With no digits to delete, Backspace closes the list; on the name surface it is
                // left to the caller.
                if (!_names) return Close();
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Enter with digits that match no row is consumed with a message. Otherwise the
                // digits are cleared and the key falls through for the caller to activate.
                if (_digits.Length > 0 && FindNumber(items) < 0)
                {
                    ScreenReader.Say(Loc.Get("quick_number_missing", _digits));
                    return true;
                }
                _digits = string.Empty;
            }
            // Navigation keys drop any partial number and still fall through to the caller.
            if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.DownArrow)
                || Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.LeftArrow)
                || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Home)
                || Input.GetKeyDown(KeyCode.End)) _digits = string.Empty;
            return false;
        }

        private int FindNumber(List<FocusItem> items)
        {
            int number;
            // Digits such as "0" or "00" parse to 0 and are treated as no match.
            if (!int.TryParse(_digits, out number) || number <= 0) return -1;
            return items.FindIndex(i => i.NavigationNumber == number);
        }

        private void SelectNumber(List<FocusItem> items, Action<int> select)
        {
            int index = FindNumber(items);
            if (index >= 0) select(index);
            else ScreenReader.Say(Loc.Get("quick_number_missing", _digits));
        }
    }
}
