/*
 * Announces chapter titles in the TrialRoom scene once they become visible. A postfix on
 * TMP_Text.SetText passes each new text to ObserveText. ObserveText matches it against the
 * localized transition title tags and remembers the text component and the chapter index. Tick
 * then speaks the matching chapter line once, after the component and its canvas are active and
 * the text is not fully transparent. DLC games never match.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace UnheardAccessibility {
  [HarmonyPatch]
  internal static class NativeChapterTitleTextPatch {
    private static System.Reflection.MethodBase TargetMethod() {
      // TMP_Text is looked up by name, and only its single-string SetText overload is patched.
      return AccessTools.Method(AccessTools.TypeByName("TMPro.TMP_Text"), "SetText", new[] { typeof(string) });
    }

    private static void Postfix(Component __instance, string __0) {
      ChapterTitleHandler.ObserveText(__instance, __0);
    }
  }

  internal static class ChapterTitleHandler {
    private static readonly string[] _titleTags = {
      "TransitionTitle1",
      "TransitionTitle2",
      "TransitionTitle3",
      "TransitionTitle4",
      "TransitionTitle5",
    };

    /// <summary>
    /// Runs parallel to _titleTags: the index of the matched tag selects the speech key at the same
    /// position.
    /// </summary>
    private static readonly string[] _speechKeys = {
      "chapter_title_twins",
      "chapter_title_gallery",
      "chapter_title_raven",
      "chapter_title_theater",
      "chapter_title_hospital",
    };

    private static Graphic _target;
    private static int _chapter = -1;
    private static bool _announced;

    internal static void ObserveText(Component component, string text) {
      // Only TrialRoom text that also carries a SubtitleUpdate component is considered.
      if (component == null || component.gameObject.scene.name != "TrialRoom" ||
        component.GetComponent<SubtitleUpdate>() == null) return;
      if (!(component is Graphic textComponent)) return;

      int matchedChapter = -1;
      if (!string.IsNullOrEmpty(text) && !GameSaveManager.GetInstance.IsDlcGame()) {
        LocalizationManager localization = LocalizationManager.GetInstance;
        for (int i = 0; i < _titleTags.Length; i++) {
          if (!text.Equals(localization.GetText(_titleTags[i]), StringComparison.Ordinal)) continue;
          matchedChapter = i;
          break;
        }
      }
      if (matchedChapter < 0) {
        // Non-title text clears the state only when it replaces text on the tracked component, so
        // other components cannot cancel a pending announcement.
        if (_target == textComponent) Reset();
        return;
      }

      // Setting the same title again on the same component keeps _announced, so the title is not
      // spoken twice.
      if (_target != textComponent || _chapter != matchedChapter) {
        _target = textComponent;
        _chapter = matchedChapter;
        _announced = false;
      }
    }

    internal static void Tick() {
      if (_target == null || _announced) return;
      // A hidden or fully transparent title stays pending, and a later Tick checks it again.
      if (!_target.isActiveAndEnabled || _target.color.a <= 0f || _target.canvas == null ||
        !_target.canvas.isActiveAndEnabled) return;
      if (_target.gameObject.scene.name != "TrialRoom" || GameSaveManager.GetInstance.IsDlcGame()) {
        Reset();
        return;
      }

      _announced = true;
      ScreenReader.Say(Loc.Get(_speechKeys[_chapter]));
    }

    /// <summary>
    /// Uses the same tag match as ObserveText, but skips the SubtitleUpdate check and changes no
    /// state.
    /// </summary>
    internal static bool IsTitleText(Component target, string text) {
      if (target == null || target.gameObject.scene.name != "TrialRoom" ||
        GameSaveManager.GetInstance.IsDlcGame()) return false;
      LocalizationManager localization = LocalizationManager.GetInstance;
      for (int i = 0; i < _titleTags.Length; i++) {
        if (string.Equals(text, localization.GetText(_titleTags[i]), StringComparison.Ordinal)) return true;
      }
      return false;
    }

    internal static void Reset() {
      _target = null;
      _chapter = -1;
      _announced = false;
    }
  }
}
