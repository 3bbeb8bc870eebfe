/*
 * Describes one focusable element for keyboard and screen reader navigation. It holds a label and
 * a target object, plus optional callbacks for activating, releasing, adjusting and describing the
 * element. Each wrapper method runs its callback inside a try block and logs any exception. It
 * then falls back to the plain label, false or an empty string, so a failing callback does not
 * throw to the caller.
 */
using System;
using UnityEngine;

namespace UnheardAccessibility {
  internal sealed class FocusItem {
    internal string Id;
    internal string Label;
    internal GameObject Target;
    internal Vector3 Position;
    internal Func<bool> Activate;
    internal Func<bool> Release;
    internal Func<int, bool> Adjust;
    internal Func<string> Describe;
    internal Func<string> Failure;
    internal Func<string> Success;
    internal string Hint;
    internal bool Hold;
    internal bool Disabled;
    internal int NavigationNumber;
    internal Func<bool> NavigateDirectly;
    internal Func<string> DescribeDirectly;

    internal string GetLabel() {
      if (Describe == null) return Label;
      try {
        string value = Describe();
        // A null or empty description falls back to the fixed Label.
        return string.IsNullOrEmpty(value) ? Label : value;
      } catch (Exception e) {
        DebugLogger.Log("description failed: " + e.Message);
        return Label;
      }
    }

    internal string GetSpeechText() {
      string label = GetLabel();
      // Disabled items get the localized disabled word appended after a period and space.
      return Disabled ? label + ". " + Loc.Get("disabled") : label;
    }

    internal bool ActivateNow() {
      if (Activate == null) return false;
      try {
        return Activate();
      } catch (Exception e) {
        DebugLogger.Log("activation failed: " + e.Message);
        return false;
      }
    }

    internal string GetActivationSpeechText() {
      // Custom success text takes priority. Without it, or when it fails, back buttons stay
      // silent, and other items use the activated phrase, including any disabled suffix.
      if (Success != null) {
        try {
          // A Success callback that returns null or empty is used as is; only an exception falls
          // through to the default phrasing.
          return Success();
        } catch (Exception e) {
          DebugLogger.Log("success text failed: " + e.Message);
        }
      }
      string label = GetLabel();
      // The back check compares the resolved label, so a Describe callback that returns the back
      // text also silences activation speech.
      return label == Loc.Get("back") || label == Loc.Get("name_back")
        ? string.Empty : Loc.Get("activated", GetSpeechText());
    }

    internal bool ReleaseNow() {
      if (Release == null) return false;
      try {
        return Release();
      } catch (Exception e) {
        DebugLogger.Log("release failed: " + e.Message);
        return false;
      }
    }

    internal bool AdjustNow(int direction) {
      if (Adjust == null) return false;
      try {
        // The direction is passed through unchanged; its meaning and range are left to the Adjust
        // callback.
        return Adjust(direction);
      } catch (Exception e) {
        DebugLogger.Log("adjustment failed: " + e.Message);
        return false;
      }
    }

    internal string GetFailureText() {
      if (Failure == null) return string.Empty;
      try {
        // A missing or failing Failure callback yields an empty string.
        return Failure();
      } catch (Exception e) {
        DebugLogger.Log("failure description failed: " + e.Message);
        return string.Empty;
      }
    }
  }
}
