using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    /// <summary>Blocks the native SUBMIT on buttons whose playback submit the handler owns.</summary>
    [HarmonyPatch(typeof(Button), "OnSubmit")]
    internal static class BlackGuanyinPlaybackSubmitPatch
    {
        static bool Prefix(Button __instance) =>
            !BlackGuanyinHandler.OwnsPlaybackSubmit(__instance);
    }

    /// <summary>Gives the skippable movie's press-any-key wait the same mouse and controller input.</summary>
    [HarmonyPatch(typeof(UIPressAnyKeyComponent), "WaitKey")]
    internal static class BlackGuanyinMovieSkipPatch
    {
        static bool Prefix(UIPressAnyKeyComponent __instance) =>
            !BlackGuanyinHandler.IsMovie() ||
            __instance.GetComponent<MovieEstimationCanvas>() == null ||
            Input.GetMouseButtonUp(0) ||
            InControl.InputManager.ActiveDevice.AnyButtonWasReleased ||
            InControl.InputManager.ActiveDevice.CommandWasReleased;
    }
}
