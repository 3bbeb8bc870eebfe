/*
 * Clears a selected DLC answer, either a name frame or a third-DLC ending frame, by using the
 * frame's own clear control and announcing the result. FocusedFrame maps a focus item to the name
 * frame it represents. Both public Clear overloads feed one private routine, which checks the
 * selection and the button, invokes the clear, runs the caller's refresh and then re-reads the
 * selection to choose what to say.
 */
using System;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;
using Button = UnityEngine.UI.Button;

namespace UnheardAccessibility
{
    internal static class DlcAnswerDeleteHandler
    {
        internal static NameFrameUI FocusedFrame(FocusItem item, string prefix)
        {
            if (item == null || item.Target == null || item.Id == null) return null;
            // Ids starting with prefix plus "-frame:" point at a frame directly. Ids starting with
            // "-name:" point at an answer name, which is matched to the selected, flagged,
            // non-empty frame whose key index equals the name's CurrentKey, and only while the
            // choose-name panel is open.
            if (item.Id.StartsWith(prefix + "-frame:", StringComparison.Ordinal))
                return item.Target.GetComponent<NameFrameUI>();
            if (!item.Id.StartsWith(prefix + "-name:", StringComparison.Ordinal)) return null;
            AnswerNameUI name = item.Target.GetComponent<AnswerNameUI>();
            UIRoot ui = UIRoot.GetInstance;
            if (name == null || ui == null || ui.AnswerPanel == null || ui.AnswerChooseNamePanel == null ||
                !ui.AnswerChooseNamePanel.activeInHierarchy) return null;
            int key = ReflectionHelper.GetInt(name, "CurrentKey");
            return ui.AnswerPanel.GetComponentsInChildren<NameFrameUI>().FirstOrDefault(frame =>
                frame.Selected && frame.Flagged && frame.Type != ENameFrameType.Empty && frame.CurrentKeyIndex == key);
        }

        internal static void Clear(NameFrameUI frame, string context, Action refresh)
        {
            if (frame == null || !frame.gameObject.activeInHierarchy || frame.Type == ENameFrameType.Empty) return;
            Clear(() => frame.Flagged, frame.ClearBtn, frame.OnClickClearBtn, context, refresh);
        }

        internal static void Clear(ThirdDLCEndingFrameNameUI frame, string context, Action refresh)
        {
            if (frame == null || !frame.gameObject.activeInHierarchy) return;
            Clear(() => frame.Flagged, frame.ClearBtn, () => frame.ClearBtn.onClick.Invoke(), context, refresh);
        }

        static void Clear(System.Func<bool> selected, Button clearButton, Action clear,
            string context, Action refresh)
        {
            if (!selected())
            {
                ScreenReader.Say(context + "。" + Loc.Get("answer_not_selected_state"));
                return;
            }
            if (clearButton == null || !clearButton.IsInteractable())
            {
                ScreenReader.Say(Loc.Get("clear_failed"));
                return;
            }
            try
            {
                // Success is judged after refresh: a frame still reporting flagged counts as a
                // failure, and exceptions are logged and spoken as failures.
                clear();
                refresh();
                ScreenReader.Say(selected() ? Loc.Get("clear_failed") :
                    Loc.Get("dlc_answer_selection_cleared", context));
            }
            catch (Exception e)
            {
                Main.Log.LogWarning("DLC answer clear failed: " + e.Message);
                ScreenReader.Say(Loc.Get("clear_failed"));
            }
        }
    }
}
