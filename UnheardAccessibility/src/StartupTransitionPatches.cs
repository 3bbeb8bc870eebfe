/*
 * Harmony patches on the startup menu that call StartupTransitionGuard.Begin as the game moves
 * between its startup screens: on closing the license notice, on starting the language fade, on
 * agreeing to the license, and when the disclaimer fade-out actually starts. The disclaimer patch
 * keeps the menu whose disclaimer has just appeared, and holds back that menu's own fade-out until
 * Continue is called. Two gates on StandaloneInputModule stop native move and submit events while
 * the guard blocks or while the license notice or the disclaimer owns the keyboard.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
namespace UnheardAccessibility;

[HarmonyPatch(typeof(StartMenuUserLicense), nameof(StartMenuUserLicense.OnClickCloseNotify))]
internal static class StartupLicenseExitPatch
{
    /// <summary>
    /// As a prefix, this starts the guard before the game's close handler runs.
    /// </summary>
    private static void Prefix(StartMenuUserLicense __instance)
    {
        StartupTransitionGuard.Begin(__instance.StartMenuComponent,
            StartupTransitionGuard.NextSurface.Exit);
    }
}

[HarmonyPatch(typeof(StartMenuSettingComponent), "_startFadeLanguage")]
internal static class StartupLanguageTransitionPatch
{
    private static void Postfix(StartMenuSettingComponent __instance)
    {
        StartupTransitionGuard.Begin(__instance,
            StartupTransitionGuard.NextSurface.License);
    }
}

[HarmonyPatch(typeof(StartMenuSettingComponent), nameof(StartMenuSettingComponent.PlayerAgreeLicense))]
internal static class StartupAgreementTransitionPatch
{
    private static void Postfix(StartMenuSettingComponent __instance)
    {
        StartupTransitionGuard.Begin(__instance,
            StartupTransitionGuard.NextSurface.Disclaimer);
    }
}

[HarmonyPatch(typeof(StartMenuSettingComponent), "_fadeOutDisclaimerText")]
internal static class StartupDisclaimerTransitionPatch
{
    /// <summary>
    /// Set when the disclaimer appears and cleared by Continue or Reset; while it equals an
    /// instance, Prefix skips that instance's fade-out.
    /// </summary>
    private static StartMenuSettingComponent _waitingForConfirmation;

    internal static void OnShown(StartMenuSettingComponent owner)
    {
        _waitingForConfirmation = owner;
    }

    internal static void Reset()
    {
        _waitingForConfirmation = null;
    }

    internal static bool OwnsKeyboard
    {
        get
        {
            // True only while all five hold: an owner is waiting, it is active, its disclaimer
            // text exists and is active, and a startup key is held.
            return _waitingForConfirmation != null
                && _waitingForConfirmation.gameObject.activeInHierarchy
                && _waitingForConfirmation.TxtDisclaimerText != null
                && _waitingForConfirmation.TxtDisclaimerText.gameObject.activeInHierarchy
                && StartupTransitionGuard.HasStartupKeyHeld();
        }
    }

    internal static bool Continue(StartMenuSettingComponent owner)
    {
        if (owner == null || owner.TxtDisclaimerText == null
            || !owner.TxtDisclaimerText.gameObject.activeInHierarchy)
        {
            return false;
        }

        // Cleared before the reflective call, so Prefix sees no waiting owner and lets the
        // fade-out run; if it stayed set, the call would be skipped.
        _waitingForConfirmation = null;
        return ReflectionHelper.InvokeNoArgs(owner, "_fadeOutDisclaimerText");
    }

    private static bool Prefix(StartMenuSettingComponent __instance)
    {
        // Returning false skips the game's fade-out for the instance still waiting for
        // confirmation.
        return _waitingForConfirmation != __instance;
    }

    private static void Postfix(StartMenuSettingComponent __instance)
    {
        // The private flag is read after the game's method has run, so Begin fires only when the
        // fade-out really started.
        if (ReflectionHelper.GetBool(__instance, "m_bStartFadeOutDisclaimerText"))
        {
            StartupTransitionGuard.Begin(__instance,
                StartupTransitionGuard.NextSurface.MainMenuOrScene);
        }
    }
}

[HarmonyPatch(typeof(StartMenuSettingComponent), "_nextLogoVideoOver")]
internal static class StartupDisclaimerShownPatch
{
    private static void Postfix(StartMenuSettingComponent __instance)
    {
        StartupDisclaimerTransitionPatch.OnShown(__instance);
    }
}

[HarmonyPatch(typeof(StandaloneInputModule), "SendMoveEventToSelectedObject")]
internal static class StartupNativeMoveGatePatch
{
    private static bool Prefix(ref bool __result)
    {
        // When nothing blocks, the native move runs; otherwise it is skipped and reports false, so
        // no move reaches the selected object.
        if (!StartupTransitionGuard.IsBlocking
            && !StartupLicenseNoticePatch.OwnsKeyboard
            && !StartupDisclaimerTransitionPatch.OwnsKeyboard)
        {
            return true;
        }

        __result = false;
        return false;
    }
}

[HarmonyPatch(typeof(StandaloneInputModule), "SendSubmitEventToSelectedObject")]
internal static class StartupNativeSubmitGatePatch
{
    private static bool Prefix(ref bool __result)
    {
        // The same three conditions as the move gate, applied to submit events.
        if (!StartupTransitionGuard.IsBlocking
            && !StartupLicenseNoticePatch.OwnsKeyboard
            && !StartupDisclaimerTransitionPatch.OwnsKeyboard)
        {
            return true;
        }

        __result = false;
        return false;
    }
}
