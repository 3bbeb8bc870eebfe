/*
 * Splits one scanned list of focus items into three views (rooms, people and questions), chosen by
 * an Id prefix, and lets keys 1, 2 and 3 switch between them while G and H hand control to a quick
 * navigation handler. Items with none of the three prefixes are kept in every view, and "playback"
 * items are dropped. A switch stores a one-shot focus Id and announcement and raises
 * RefreshRequested. TakeFocus and TakeAnnouncement then consume them, and TakeAnnouncement lowers
 * the flag. BeginScan clears the snapshot, and Project installs the next one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnheardAccessibility
{
    internal sealed class InvestigationListsHandler
    {
        private readonly QuickNavigationHandler _quick = new QuickNavigationHandler();
        /// <summary>
        /// Last remembered item Id for each list, indexed like _list; an entry stays null until
        /// Remember stores an Id for that list.
        /// </summary>
        private readonly string[] _focus = new string[3];
        /// <summary>
        /// Index 0, 1 or 2, selecting the matching entries of Prefixes, Labels and _focus.
        /// </summary>
        private int _list;
        private bool _quickActive;
        private bool _refreshRequested;
        private bool _available;
        /// <summary>
        /// Both are handed out once: TakeFocus nulls _requested and TakeAnnouncement nulls
        /// _announcement.
        /// </summary>
        private string _requested, _announcement;
        private List<FocusItem> _snapshot;
        private Func<bool> _returnToMap;

        internal bool RefreshRequested
        {
            // While quick navigation is active, its own pending refresh also counts.
            get { return _refreshRequested || _quickActive && _quick.RefreshRequested; }
            private set { _refreshRequested = value; }
        }
        internal bool HasSnapshot { get { return _available && _snapshot != null; } }
        internal bool OwnsCategoryArrows { get { return _quickActive && _quick.OwnsCategoryArrows; } }
        internal static bool HasSwitchKey
        {
            get
            {
                return Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Alpha2) ||
                       Input.GetKeyDown(KeyCode.Alpha3) || HasQuickKey;
            }
        }

        private static readonly string[] Prefixes = { "room:", "actor:", "question:" };
        private static readonly string[] Labels = { "list_rooms", "list_people", "list_questions" };
        private static bool HasQuickKey
        {
            get { return Input.GetKeyDown(KeyCode.G) || Input.GetKeyDown(KeyCode.H); }
        }

        /// <summary>
        /// Quick navigation gets this class's ReturnToMap, so its back action also leaves quick
        /// mode and resets the lists.
        /// </summary>
        internal void Configure(Func<int> room, Func<bool> returnToMap)
        {
            _returnToMap = returnToMap;
            _quick.Configure(room, ReturnToMap);
        }
        internal bool ReturnToMap()
        {
            // A callback that returns false vetoes the return, and nothing changes; a null
            // callback always allows it.
            if (_returnToMap != null && !_returnToMap()) { return false; }
            _quickActive = false; _quick.Reset(); _list = 0;
            // The empty-string default keeps _requested non-null, so TakeFocus returns it rather
            // than taking its fallback path.
            _requested = _focus[0] ?? string.Empty;
            _announcement = Loc.Get("list_rooms"); RefreshRequested = true;
            return true;
        }
        internal void Reset()
        {
            BeginScan(); _quick.Reset(); _quickActive = false;
            _requested = null; _announcement = null; RefreshRequested = false;
        }
        internal void ResetScene()
        {
            // Unlike Reset, this also returns to the rooms list and forgets every remembered
            // focus.
            Reset(); _list = 0; Array.Clear(_focus, 0, 3);
        }
        /// <summary>
        /// Until Project runs again, views come out empty and HandleKeys ignores the list and quick
        /// keys.
        /// </summary>
        internal void BeginScan() { _available = false; _snapshot = null; _quick.BeginScan(); }
        internal List<FocusItem> ProjectNames(List<FocusItem> source)
        {
            return _quickActive ? _quick.ProjectNames(source) : source;
        }
        internal List<FocusItem> ProjectQuestions(List<FocusItem> source)
        {
            _list = 2; _quickActive = false; _quick.Reset();
            return Project(source);
        }
        internal List<FocusItem> Project(List<FocusItem> source)
        {
            _available = true; _snapshot = source;
            return ProjectCurrentSnapshot();
        }
        internal List<FocusItem> ProjectCurrentSnapshot()
        {
            // Example with _list 1 and snapshot {room:a, actor:b, door, playback:x}: the result is
            // actor:b, door, list:return-map. Without actor:b it becomes list:empty:1, door,
            // list:return-map.
            var output = new List<FocusItem>(); if (!HasSnapshot) { return output; }
            if (_quickActive) { return _quick.Project(_snapshot); }
            output.AddRange(_snapshot.Where(item => item.Id.StartsWith(Prefixes[_list], StringComparison.Ordinal)));
            if (output.Count == 0)
            {
                output.Add(new FocusItem { Id = "list:empty:" + _list,
                    Label = Loc.Get("list_empty") });
            }
            output.AddRange(_snapshot.Where(item => !Prefixes.Any(prefix =>
                item.Id.StartsWith(prefix, StringComparison.Ordinal)) &&
                !item.Id.StartsWith("playback", StringComparison.Ordinal)));
            // Only the people and questions views get a back item.
            if (_list != 0)
            {
                output.Add(new FocusItem { Id = "list:return-map",
                    Label = Loc.Get("back"), Activate = ReturnToMap });
            }
            return output;
        }
        internal bool HandleKeys(List<FocusItem> items, int index, Action<int> select)
        {
            // Arrow keys go to quick navigation before the modifier check, so they still reach
            // it while Ctrl or Alt is held.
            if (OwnsCategoryArrows &&
                (Input.GetKeyDown(KeyCode.LeftArrow) ||
                Input.GetKeyDown(KeyCode.RightArrow)))
                return _quick.HandleKeys(items, index, select);
            // Checked before the list keys, so Ctrl+1 or Alt+G is never taken here.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                return false;
            if (!(Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Alpha3)))
            {
                // G or H enters quick navigation only after a scan has produced a snapshot; the
                // same key press is then handled by quick navigation.
                if (_available && HasQuickKey)
                {
                    _quickActive = true; _quick.Project(_snapshot);
                }
                // Other keys are handled only while quick navigation is active.
                return _quickActive && _quick.HandleKeys(items, index, select);
            }
            if (!_available) { return false; }
            // Stores the current selection before switching, so coming back to this list restores
            // it.
            if (index >= 0 && index < items.Count) { Remember(items[index]); }
            _quickActive = false; _quick.Reset();
            // If several digit keys go down in the same frame, the lowest one wins.
            if (Input.GetKeyDown(KeyCode.Alpha1)) { _list = 0; }
            else if (Input.GetKeyDown(KeyCode.Alpha2)) { _list = 1; }
            else if (Input.GetKeyDown(KeyCode.Alpha3)) { _list = 2; }
            _requested = _focus[_list] ?? string.Empty;
            _announcement = Loc.Get(Labels[_list]); RefreshRequested = true;
            return true;
        }
        internal void Remember(FocusItem item)
        {
            // Stores an Id only if it carries the current list's prefix, or is unprefixed and
            // present in the snapshot. Ids from other lists and this class's "list:" items are
            // never remembered.
            if (_quickActive) { return; } if (HasSnapshot && item != null && (item.Id.StartsWith(Prefixes[_list], StringComparison.Ordinal) ||
                (!Prefixes.Any(prefix => item.Id.StartsWith(prefix, StringComparison.Ordinal)) &&
                _snapshot.Any(value => value.Id == item.Id)))) { _focus[_list] = item.Id; }
        }
        internal string TakeFocus(string previous)
        {
            if (_quickActive) { return _quick.TakeFocus(previous); }
            var value = _requested; _requested = null; if (value != null) { return value; }
            // Keep the previous focus while it is still in the snapshot or is one of the list's own
            // items (back, empty placeholder); otherwise fall back to this list's remembered item.
            return HasSnapshot && !(previous ?? string.Empty).StartsWith("list:", StringComparison.Ordinal) &&
                !_snapshot.Any(item => item.Id == previous) ? _focus[_list] ?? previous : previous;
        }
        internal string TakeAnnouncement()
        {
            // Only the own flag is cleared here; a pending _announcement stays until quick
            // navigation ends.
            if (_quickActive) { _refreshRequested = false; return _quick.TakeAnnouncement(); }
            var value = _announcement; _announcement = null; RefreshRequested = false; return value;
        }
    }
}
