/*
 * Links the game's answer panels to story playback, so that closing a panel resumes the timeline
 * only when the game was playing. A prefix on each panel's OnEnable records the game manager, the
 * timeline and whether the game was in the Play state. A transpiler on OnDisable swaps the panel's
 * single OnClickResume call for ResumeAfterClose, and a postfix then drops the record.
 * RememberPlaybackChoice refreshes the recorded play state while a panel is open. A
 * Button.OnSubmit prefix blocks the keyboard submit on the answer panel's close button while a
 * record exists.
 */
using HarmonyLib;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace UnheardAccessibility {
  internal static class AnswerPlaybackStateHandler {
    /// <summary>
    /// Snapshot taken when a panel opens; WasPlaying later decides whether closing the panel
    /// resumes playback.
    /// </summary>
    private sealed class OpeningState {
      internal GameMgr Manager;
      internal OneTimeline Timeline;
      internal bool WasPlaying;
    }

    /// <summary>
    /// Panels are weak keys, so a destroyed panel's entry goes away with it instead of keeping the
    /// panel alive.
    /// </summary>
    private static readonly ConditionalWeakTable<MonoBehaviour, OpeningState> _openings =
      new ConditionalWeakTable<MonoBehaviour, OpeningState>();

    internal static void BeforeOpen(MonoBehaviour panel) {
      // Any earlier record is dropped first, so a panel that fails the checks below has no record
      // and closing it resumes as usual.
      _openings.Remove(panel);
      GameMgr game = GameMgr.GetInstance;
      UIRoot root = UIRoot.GetInstance;
      // No record is made for a panel other than the root's answer panel, when there is no story
      // timeline, or during any of the three level endings.
      if (game == null || root == null || root.AnswerPanel != panel.gameObject || game.StoryTimeline == null ||
        game.IsLevelEnding1() || game.IsLevelEnding2() || game.IsLevelEnding3()) return;
      _openings.Add(panel, new OpeningState {
        Manager = game,
        Timeline = game.StoryTimeline,
        WasPlaying = game.CurrentGameState == GameMgr.GameState.Play
      });
    }

    internal static void ResumeAfterClose(PlayPanelController playback, MonoBehaviour panel) {
      OpeningState opening;
      // Resume is skipped only when the record still matches the current manager and timeline and
      // the game was not playing; a missing or outdated record falls back to the native resume.
      if (_openings.TryGetValue(panel, out opening) && opening.Manager == GameMgr.GetInstance &&
        opening.Manager.StoryTimeline == opening.Timeline && !opening.WasPlaying) return;
      playback.OnClickResume();
    }

    internal static void AfterClose(MonoBehaviour panel) {
      _openings.Remove(panel);
    }

    internal static void RememberPlaybackChoice() {
      UIRoot root = UIRoot.GetInstance;
      if (root == null || root.AnswerPanel == null) return;
      foreach (MonoBehaviour panel in root.AnswerPanel.GetComponents<MonoBehaviour>()) {
        OpeningState opening;
        if (!_openings.TryGetValue(panel, out opening)) continue;
        // Only records made under the current manager are refreshed; others keep their recorded
        // value.
        if (opening.Manager == GameMgr.GetInstance)
          opening.WasPlaying = opening.Manager.CurrentGameState == GameMgr.GameState.Play;
      }
    }

    internal static bool OwnsKeyboardClose(Button button) {
      // Only the frame a Return, Space or keypad Enter key goes down counts, and only on a button
      // named CloseBtn.
      if (button == null || button.name != "CloseBtn" ||
        (!Input.GetKeyDown(KeyCode.Return) && !Input.GetKeyDown(KeyCode.Space) &&
         !Input.GetKeyDown(KeyCode.KeypadEnter))) return false;
      AnswerPanelController panel = button.GetComponentInParent<AnswerPanelController>();
      UIRoot root = UIRoot.GetInstance;
      OpeningState opening;
      // The button must also sit under an active AnswerPanelController that is the root's answer
      // panel and has an opening record.
      return panel != null && panel.isActiveAndEnabled && root != null && root.AnswerPanel == panel.gameObject &&
        _openings.TryGetValue(panel, out opening);
    }
  }

  [HarmonyPatch(typeof(Button), "OnSubmit")]
  internal static class AnswerCloseKeyboardSubmitPatch {
    private static bool Prefix(Button __instance) {
      // Returning false makes Harmony skip the native submit for this button.
      return !AnswerPlaybackStateHandler.OwnsKeyboardClose(__instance);
    }
  }

  [HarmonyPatch]
  internal static class AnswerPlaybackOpeningPatch {
    private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods() {
      yield return AccessTools.Method(typeof(AnswerPanelController), "OnEnable");
      yield return AccessTools.Method(typeof(SpecialAnswerPanelController), "OnEnable");
    }

    private static void Prefix(MonoBehaviour __instance) {
      AnswerPlaybackStateHandler.BeforeOpen(__instance);
    }
  }

  [HarmonyPatch]
  internal static class AnswerPlaybackClosingPatch {
    private static System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods() {
      yield return AccessTools.Method(typeof(AnswerPanelController), "OnDisable");
      yield return AccessTools.Method(typeof(SpecialAnswerPanelController), "OnDisable");
    }

    private static System.Collections.Generic.IEnumerable<HarmonyLib.CodeInstruction> Transpiler(
      System.Collections.Generic.IEnumerable<HarmonyLib.CodeInstruction> instructions) {
      System.Reflection.MethodInfo original = AccessTools.Method(typeof(PlayPanelController), "OnClickResume");
      System.Reflection.MethodInfo replacement = AccessTools.Method(
        typeof(AnswerPlaybackStateHandler), "ResumeAfterClose");
      var adapted = new System.Collections.Generic.List<HarmonyLib.CodeInstruction>();
      int replaced = 0;
      foreach (HarmonyLib.CodeInstruction instruction in instructions) {
        if (instruction.Calls(original)) {
          // The existing load for OnClickResume's instance becomes ResumeAfterClose's playback
          // argument, and Ldarg_0 adds the panel as the second argument. Labels and blocks move to
          // this first new instruction, so branches that targeted the call still land here.
          var loadPanel = new HarmonyLib.CodeInstruction(System.Reflection.Emit.OpCodes.Ldarg_0);
          loadPanel.labels.AddRange(instruction.labels);
          loadPanel.blocks.AddRange(instruction.blocks);
          adapted.Add(loadPanel);
          adapted.Add(new HarmonyLib.CodeInstruction(System.Reflection.Emit.OpCodes.Call, replacement));
          replaced++;
          continue;
        }
        adapted.Add(instruction);
      }
      // Any count other than exactly one aborts the patch with an exception, rather than resuming
      // twice or not at all.
      if (replaced != 1) throw new System.InvalidOperationException(
        "Unexpected native answer-panel resume call count: " + replaced);
      return adapted;
    }

    private static void Postfix(MonoBehaviour __instance) {
      AnswerPlaybackStateHandler.AfterClose(__instance);
    }
  }
}
