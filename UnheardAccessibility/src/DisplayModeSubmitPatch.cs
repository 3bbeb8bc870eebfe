/*
 * Skips the native Button.OnSubmit whenever UiNavigationHandler reports that a display-mode submit
 * must be suppressed.
 */
using HarmonyLib;
using UnityEngine.UI;

namespace UnheardAccessibility {
  [HarmonyPatch(typeof(Button), "OnSubmit")]
  internal static class DisplayModeSubmitPatch {
    private static bool Prefix(Button __instance) {
      return !UiNavigationHandler.ShouldSuppressDisplayModeSubmit(__instance);
    }
  }
}
