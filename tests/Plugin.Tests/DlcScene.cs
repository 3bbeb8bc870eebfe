// Test helper: a DLC's investigation map, whose question panel opens the DLC answer panel: one
// question, answered on a panel of the given type with name frames, and the name picker.
using UnityEngine;
using UnityEngine.UI;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    /// <summary>
    /// Builds on MapScene and returns it, so tests reach the frames through map.Frames while TPanel
    /// chooses the DLC answer panel type.
    /// </summary>
    internal static class DlcScene
    {
        internal static MapScene Build<TPanel>(uint dlc, int frames) where TPanel : SpAnswerPanelDLCBase
        {
            MapScene map = MapScene.Build("客厅");
            // The DLC id goes both to the game's version tag and to the save's current id, and the
            // save is marked as a DLC game.
            map.Game.DlcVersionTag = dlc;
            map.Save.DlcGame = true;
            map.Save.CurrentDlcID = dlc;
            UIRoot root = map.Root;
            // The answer panel starts inactive; only the question panel's 答题 button activates it.
            root.AnswerPanel = Panel("SpecialAnswerPanel", root, false);
            SpecialAnswerPanelController special = root.AnswerPanel.AddComponent<SpecialAnswerPanelController>();
            QuestionPanelController questions = root.QuestionPanel.AddComponent<QuestionPanelController>();
            // TxtSubmitBtn takes the button's child Text label, not the button itself.
            questions.TxtSubmitBtn = Button("答题", questions, () => root.AnswerPanel.SetActive(true)).GetComponentInChildren<Text>();

            TPanel panel = Add<TPanel>("Question0", special);
            panel.gameObject.SetActive(false);
            panel.CancelBtn = Button("取消", panel);
            // The base map's frames are cleared, so Frames holds only this panel's frames, indexed
            // from 0.
            map.Frames.Clear();
            for (int i = 0; i < frames; i++)
            {
                NameFrameUI frame = Add<NameFrameUI>("Frame" + i, panel);
                frame.Index = i;
                frame.NameText = Text(string.Empty, frame);
                // Each clear button is wired to its own frame's OnClickClearBtn.
                frame.ClearBtn = Button("清除", frame, frame.OnClickClearBtn);
                panel.FrameList.Add(frame);
                map.Frames.Add(frame);
            }
            // The panel is registered as the single prefab, with a single tab toggle to match it.
            special.SpcialPanelPrefabList.Add(panel.gameObject);
            special.TabToggleList.Add(Add<Toggle>("Tab0", special));
            return map;
        }
    }
}
