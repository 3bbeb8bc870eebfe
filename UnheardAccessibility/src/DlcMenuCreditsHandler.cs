/*
 * Makes the DLC main-menu credits panel navigable by speech. GetOpenPanel returns the panel only
 * while the DLC menu and its credit component are active and the current save belongs to one of
 * three listed DLC ids. ForRoot and OwnsTarget use that lookup to claim a root object or any of
 * its descendants. BuildItems turns the credit view's text into one focus item per visual line
 * plus a back item. Reveal scrolls the native ScrollRect so that a focused line comes into view.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UnheardAccessibility
{
    internal static class DlcMenuCreditsHandler
    {
        internal static UICreditComponent GetOpenPanel()
        {
            UIMainMenuDLCMenu menu = Object.FindObjectOfType<UIMainMenuDLCMenu>();
            if (menu == null || !menu.isActiveAndEnabled || menu.CreditCom == null ||
                !menu.CreditCom.isActiveAndEnabled) return null;
            GameSaveManager save = MonoSingleton<GameSaveManager>.GetInstance;
            if (save == null || !save.IsDlcGame()) return null;
            switch (save.GetCurrentDlcID())
            {
                case FatalScriptStoryHandler.FatalId:
                case 1123960:
                case 1205600:
                    return menu.CreditCom;
                default:
                    return null;
            }
        }

        internal static UICreditComponent ForRoot(GameObject root)
        {
            UICreditComponent panel = GetOpenPanel();
            return panel != null && panel.gameObject == root ? panel : null;
        }

        internal static bool OwnsTarget(GameObject target)
        {
            UICreditComponent panel = GetOpenPanel();
            return target != null && panel != null && target.transform.IsChildOf(panel.transform);
        }

        internal static System.Collections.Generic.List<FocusItem> BuildItems(UICreditComponent panel)
        {
            System.Collections.Generic.List<FocusItem> items = new System.Collections.Generic.List<FocusItem>();
            UICreditViewComponent view = panel.CreditViewCom;
            if (view != null && view.isActiveAndEnabled)
            {
                // Texts are grouped by their nearest UICreditElementComponent, or by their own
                // transform when there is none. The lines are ordered top to bottom by world y,
                // then left to right by x.
                foreach (var group in from text in view.GetComponentsInChildren<Text>()
                    where !string.IsNullOrWhiteSpace(text.text)
                    group text by LineTransform(text) into lines
                    orderby lines.Key.position.y descending, lines.Key.position.x
                    select lines)
                {
                    // Within a line the texts are read left to right and joined with the "。"
                    // separator into one spoken entry.
                    Text[] labels = group.OrderBy(text => text.transform.position.x).ToArray();
                    items.Add(new FocusItem
                    {
                        Id = "dlc-credit-line:" + group.Key.GetInstanceID(),
                        Target = group.Key.gameObject,
                        Position = group.Key.position,
                        Describe = () => Loc.Get("ghost_credit_text",
                            string.Join("。", labels.Select(text => text.text.Trim()).ToArray())),
                        Activate = () => true
                    });
                }
            }
            else
            {
                // Without an active view, a failure is announced and only the back item is
                // returned, if one exists.
                Main.Log.LogWarning("DLC menu credits opened without an active native view.");
                ScreenReader.Say(Loc.Get("ending_credit_failed"));
            }
            if (panel.ObjCloseButton != null && panel.ObjCloseButton.activeInHierarchy)
                items.Add(new FocusItem
                {
                    Id = "dlc-credit-back",
                    Target = panel.ObjCloseButton,
                    Label = Loc.Get("back"),
                    Hint = Loc.Get("press_to_interact"),
                    Activate = () => Close(panel)
                });
            return items;
        }

        static Transform LineTransform(Text text)
        {
            UICreditElementComponent element = text.GetComponentInParent<UICreditElementComponent>();
            return element == null ? text.transform : element.transform;
        }

        internal static bool Close(UICreditComponent panel)
        {
            panel.BackToMainMenu();
            // Success means the panel is no longer active in the hierarchy after BackToMainMenu.
            return !panel.gameObject.activeInHierarchy;
        }

        internal static void Reveal(GameObject root, GameObject target)
        {
            UICreditComponent panel = ForRoot(root);
            if (panel == null || target == null || panel.CreditViewCom == null ||
                !target.transform.IsChildOf(panel.CreditViewCom.transform)) return;
            ScrollRect scroll = panel.GetComponentInChildren<ScrollRect>();
            if (scroll == null || scroll.content == null) return;
            Canvas.ForceUpdateCanvases();
            RectTransform viewport = scroll.viewport != null ? scroll.viewport :
                scroll.GetComponent<RectTransform>();
            // Both bounds are in viewport space, so the line's edges can be compared directly with
            // the viewport rect.
            Bounds content = RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, scroll.content);
            Bounds line = RectTransformUtility.CalculateRelativeRectTransformBounds(viewport, target.transform);
            // travelling is how far the content can scroll; content that fits inside the viewport
            // needs no scrolling.
            float travelling = content.size.y - viewport.rect.height;
            if (travelling <= 0f) return;
            float correction = line.max.y > viewport.rect.yMax
                ? line.max.y - viewport.rect.yMax : line.min.y < viewport.rect.yMin
                    ? line.min.y - viewport.rect.yMin : 0f;
            scroll.StopMovement();
            scroll.verticalNormalizedPosition =
                Mathf.Clamp01(scroll.verticalNormalizedPosition + correction / travelling);
        }
    }
}
