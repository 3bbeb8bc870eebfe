/*
 * Adds the DLC question rows and a submit item to a focus list, and drives the game's own panels
 * when those items are activated. Opening a row clicks the native question button, initializes the
 * special-answer controller, selects the row's tab by reflection, and records the controller and
 * question as the open editor. ReturnToList moves that editor into a return state, which
 * TakeReturnFocus later turns into the row id to refocus once the list is back in view. The
 * OnDisable postfix clears both states for a disabled controller, so its panel is not reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    // Returns the shared question context from a DLC special-answer panel to
    // the ordinary game-generated question list.
    internal static class DlcQuestionListHandler
    {
        /// <summary>
        /// The controller and row currently being answered; while they are set, IsList reports
        /// false for that controller.
        /// </summary>
        private static SpecialAnswerPanelController _editor;
        private static QuestionUI _editorQuestion;
        /// <summary>
        /// Set only by ReturnToList and consumed once by TakeReturnFocus.
        /// </summary>
        private static SpecialAnswerPanelController _returnPanel;
        private static QuestionUI _returnQuestion;
        private static bool _announceReturn;

        internal static bool IsMap
        {
            // True on any of the three DLC maps whose answers use this panel.
            get { return FatalScriptAnswerHandler.IsMap() || GhostFestivalHandler.IsMap() || BlackGuanyinAnswerHandler.IsMap(); }
        }

        private static bool Shown(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        private static SpecialAnswerPanelController Controller(UIRoot root)
        {
            return root == null || root.AnswerPanel == null ? null
                : root.AnswerPanel.GetComponent<SpecialAnswerPanelController>();
        }

        internal static bool IsList(UIRoot root)
        {
            SpecialAnswerPanelController controller = Controller(root);
            // The list is in view when the answer panel shows without its name chooser and is not
            // the panel being edited.
            return IsMap && controller != null && Shown(root.AnswerPanel) &&
                !Shown(root.AnswerChooseNamePanel) && _editor != controller;
        }

        // The question panel remains shown while answers are selected. Once
        // submission becomes legal, expose the game's normal sub-panel button.
        private static Button QuestionButton(UIRoot root)
        {
            // A null result hides the question rows in AddQuestionItems and makes OpenPanel fail.
            if (!IsMap || root == null || !Shown(root.QuestionPanel) ||
                Initiate.IsFading)
            {
                return null;
            }

            QuestionPanelController panel =
                root.QuestionPanel.GetComponent<QuestionPanelController>();
            if (panel == null || !panel.isActiveAndEnabled ||
                !panel.IsSubmitBtnEnable() || panel.TxtSubmitBtn == null)
            {
                return null;
            }
            if (GhostFestivalHandler.IsMap() && !GhostFestivalHandler.CanOpenQuestions(panel))
            {
                return null;
            }

            // The submit label sits inside the button, so the button is found by searching upward
            // from it.
            Button button = panel.TxtSubmitBtn.GetComponentInParent<Button>();
            return button != null && button.IsActive() && button.IsInteractable() ? button : null;
        }

        internal static void AddQuestionItems(List<FocusItem> items, UIRoot root)
        {
            // Without a usable button no items are added, so rows appear only once submission is
            // legal.
            if (QuestionButton(root) == null || Controller(root) == null)
            {
                return;
            }

            int countBefore = items.Count;
            // Rows are ordered by QuestionIndex rather than hierarchy order, so focus order
            // matches the index that OpenQuestion uses.
            foreach (var question in root.QuestionPanel.GetComponentsInChildren<QuestionUI>().OrderBy(q => q.QuestionIndex))
            {
                // Each closure captures its own row.
                QuestionUI target = question;
                items.Add(new FocusItem
                {
                    Id = "question:" + target.GetInstanceID(),
                    Target = target.gameObject,
                    Position = target.transform.position,
                    Describe = () =>
                    {
                        string item = Loc.Get("question", QuestionText(target));
                        // Ghost Festival's state is used when it is non-null, otherwise Black
                        // Guanyin's; with neither, only the question text is read.
                        string state = GhostFestivalHandler.QuestionAnswerState(root, target) ??
                            BlackGuanyinAnswerHandler.QuestionAnswerState(root, target);
                        return state == null ? item : item + ". " + state;
                    },
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () => OpenQuestion(root, target.QuestionIndex)
                });
            }
            // With no question rows, no submit item is added either.
            if (items.Count == countBefore)
            {
                return;
            }
            items.Add(new FocusItem
            {
                Id = "question:submit:" + Controller(root).GetInstanceID(),
                Label = Loc.Get("submit"),
                Target = root.QuestionPanel,
                Hint = Loc.Get("press_to_interact"),
                Activate = () => Submit(root)
            });
        }

        // Prefer the question's own "QuestionText" child: the source question
        // can also contain other text that is not part of its prompt.
        private static string QuestionText(QuestionUI question)
        {
            // Find with a plain name matches only a direct child called QuestionText.
            Transform text = question.transform.Find("QuestionText");
            if (text == null)
            {
                return ReflectionHelper.GetText(question);
            }
            LocalizationUIText localized = text.GetComponent<LocalizationUIText>();
            // Falls back to reflection-based text when the child has no localization component.
            return localized == null ? ReflectionHelper.GetText(text) : localized.GetText();
        }

        private static bool OpenPanel(UIRoot root)
        {
            SpecialAnswerPanelController controller = Controller(root);
            Button button = QuestionButton(root);
            if (controller == null || button == null) return false;
            // The native button is clicked only if the answer panel is not already shown; if the
            // panel still isn't shown afterwards, opening has failed.
            if (!Shown(root.AnswerPanel)) button.onClick.Invoke();
            if (!Shown(root.AnswerPanel)) return false;
            // Init runs on every successful open, even when the panel was already shown.
            controller.Init();
            return true;
        }

        // Enter one question row. The controller's own tab-toggle code
        // initializes and shows its child panel, so this remains native.
        internal static bool OpenQuestion(UIRoot root, int questionIndex)
        {
            SpecialAnswerPanelController controller = Controller(root);
            // The index must fall within the prefab list and, below, the toggle list; if it falls
            // outside either, the method returns false before any editor state is stored.
            if (controller == null || questionIndex < 0 ||
                questionIndex >= controller.SpcialPanelPrefabList.Count ||
                !OpenPanel(root))
            {
                return false;
            }
            // A missing member or a non-list value yields null, which aborts.
            var toggles = ReflectionHelper.GetMemberValue(controller, "TabToggleList") as IList;
            if (toggles == null || questionIndex >= toggles.Count ||
                !(toggles[questionIndex] is Toggle))
            {
                return false;
            }

            // Keep the controller's active tab index in sync with the row
            // being opened before its own tab-toggle handler runs.
            if (!ReflectionHelper.SetMemberValue(
                    controller, "CurrentActiveTabIndex", questionIndex))
            {
                return false;
            }

            Toggle tab = (Toggle)toggles[questionIndex];
            // The toggle is switched on before the handler is invoked with the same toggle and
            // true.
            tab.isOn = true;
            if (!ReflectionHelper.Invoke(controller, "OnClickTabToggle", tab, true))
            {
                return false;
            }
            // Editor state is recorded only after every native step succeeds, and any pending
            // return from an earlier row is discarded.
            _editor = controller;
            _editorQuestion = root.QuestionPanel.GetComponentsInChildren<QuestionUI>().FirstOrDefault(
                question => question.QuestionIndex == questionIndex);
            _returnPanel = null;
            _returnQuestion = null;
            // Each map handler can prepare single-choice handling for this row.
            if (BlackGuanyinAnswerHandler.IsMap())
            {
                BlackGuanyinAnswerHandler.RequestSingleChoices(controller, questionIndex);
            }
            if (GhostFestivalHandler.IsMap())
            {
                GhostFestivalHandler.RequestSingleChoices(controller, questionIndex);
            }
            return true;
        }

        internal static bool ReturnToList(UIRoot root, bool announce = true)
        {
            SpecialAnswerPanelController controller = Controller(root);
            if (!IsMap || controller == null || !Shown(root.AnswerPanel))
            {
                return false;
            }
            // The name chooser is closed even when no editor was recorded.
            root.OnCloseAnswerChooseNamePanel();
            // Return state is set only if this controller was opened through OpenQuestion; the
            // announce flag is stored for TakeReturnFocus.
            if (_editor == controller && _editorQuestion != null)
            {
                _returnPanel = controller;
                _returnQuestion = _editorQuestion;
                _announceReturn = announce;
            }
            _editor = null;
            _editorQuestion = null;
            return true;
        }

        internal static bool TakeReturnFocus(UIRoot root, out string id, out bool announce)
        {
            id = null;
            announce = false;
            if (_returnPanel == null)
            {
                return false;
            }
            // A return for a different controller, or one made after leaving these maps, is
            // dropped rather than kept.
            if (_returnPanel != Controller(root) || _returnQuestion == null || !IsMap)
            {
                _returnPanel = null;
                _returnQuestion = null;
                return false;
            }
            // While the list is hidden or a confirm, result or ending panel shows, the return is
            // kept for a later call.
            if (!IsList(root) || Shown(root.ConfirmPanel) || Shown(root.ResultPanel) || Shown(root.EndingPanel))
            {
                return false;
            }
            // The id matches the one AddQuestionItems builds for that row, so the focus list can
            // find it.
            id = "question:" + _returnQuestion.GetInstanceID();
            announce = _announceReturn;
            _returnPanel = null;
            _returnQuestion = null;
            return true;
        }

        private static bool Submit(UIRoot root)
        {
            // Opens and initializes the panel, clears the editor, then calls the DLC panel's own
            // submit handler; any failed step stops before the submit.
            if (!OpenPanel(root))
            {
                return false;
            }
            if (!ReturnToList(root))
            {
                return false;
            }
            var panel = root.AnswerPanel.GetComponentInChildren<SpAnswerPanelDLCBase>();
            if (panel == null)
            {
                return false;
            }
            panel.OnClickSubmitBtn();
            return true;
        }

        // Expose the game's own mark state for DLC choices. Boolean answers
        // merely select one choice and therefore have no mark flag.
        internal static string DescribeChoice(UIRoot root, AnswerNameUI choice, string name)
        {
            // The selected frame that is not a movie boolean, if there is one, is compared with
            // this choice's CurrentKey.
            NameFrameUI mark = root.AnswerPanel.GetComponentsInChildren<NameFrameUI>().FirstOrDefault(
                frame => frame.Selected && frame.Type != ENameFrameType.BOOLMOVIE);
            // For example, a flagged frame with CurrentKeyIndex 2 marks only the choice whose
            // CurrentKey reads 2.
            bool marked = mark != null && mark.Flagged && mark.CurrentKeyIndex == ReflectionHelper.GetInt(choice, "CurrentKey");
            return name + ". " + Loc.Get(marked ? "selected_state" : "not_selected_state");
        }

        internal static void Closed(SpecialAnswerPanelController panel)
        {
            // Clearing here keeps a disabled controller from blocking IsList or receiving a later
            // return focus.
            if (_editor == panel)
            {
                _editor = null;
                _editorQuestion = null;
            }
            if (_returnPanel == panel)
            {
                _returnPanel = null;
                _returnQuestion = null;
            }
        }
    }

    [HarmonyPatch(typeof(SpecialAnswerPanelController), "OnDisable")]
    internal static class DlcQuestionListClosedPatch
    {
        /// <summary>
        /// Runs after the controller's own OnDisable.
        /// </summary>
        private static void Postfix(SpecialAnswerPanelController __instance)
        {
            DlcQuestionListHandler.Closed(__instance);
        }
    }
}
