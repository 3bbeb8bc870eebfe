/*
 * Skips the native Button.OnSubmit whenever GameInteractionHandler asks for a fatal playback
 * submit to be suppressed.
 */
using HarmonyLib;
using UnityEngine.UI;

namespace UnheardAccessibility {
  [HarmonyPatch(typeof(Button), "OnSubmit")]
  internal static class FatalDlcPlaybackSubmitPatch {
    private static bool Prefix(Button __instance) {
      return !GameInteractionHandler.ShouldSuppressFatalPlaybackSubmit(__instance);
    }
  }
}
