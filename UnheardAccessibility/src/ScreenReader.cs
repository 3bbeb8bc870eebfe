/*
 * Wraps the Tolk native library so text can be spoken, or queued after current speech, through the
 * user's screen reader. Initialize loads Tolk once and records in shared static flags whether it
 * is usable. Say, Queue and Stop check that flag. Shutdown unloads Tolk and clears the flags so
 * Initialize can run again. Each non-empty output is also sent to DebugLogger, even when speech is
 * unavailable.
 */
using System;
using System.Runtime.InteropServices;

namespace UnheardAccessibility
{
    // Tolk speaks through whichever screen reader is currently active (NVDA, JAWS, ...)
    // and returns false when none is running, so the mod stays silent but functional.
    internal static class ScreenReader
    {
        private static bool initialized;
        private static bool available;
        /// <summary>
        /// Limits the rejected-output warning to one per load, so repeated failures do not flood
        /// the log.
        /// </summary>
        private static bool outputFailureLogged;

        /// <summary>
        /// Cdecl and Unicode marshalling match Tolk's exported C functions, which take wide
        /// strings.
        /// </summary>
        [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Tolk_Load();

        [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Tolk_Unload();

        /// <summary>
        /// I1 marshals the native one-byte bool instead of the default four-byte Win32 BOOL.
        /// </summary>
        [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Tolk_IsLoaded();

        [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Tolk_DetectScreenReader();

        [DllImport("Tolk.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Tolk_Output(string text, [MarshalAs(UnmanagedType.I1)] bool interrupt);

        [DllImport("Tolk.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Tolk_Silence();

        internal static bool IsAvailable { get { return available; } }

        internal static void Initialize()
        {
            // initialized is set before loading, so a failed load is not retried until Shutdown
            // clears it.
            if (initialized) return;
            initialized = true;

            try
            {
                Tolk_Load();
                available = Tolk_IsLoaded();
                outputFailureLogged = false;
                if (available)
                {
                    IntPtr namePointer = Tolk_DetectScreenReader();
                    // PtrToStringUni returns null for a zero pointer, and the log then shows the
                    // fallback text.
                    string name = Marshal.PtrToStringUni(namePointer);
                    Main.Log.LogInfo("Tolk initialized. Active reader: " + (name ?? "none detected yet"));
                }
                else
                {
                    Main.Log.LogWarning("Tolk failed to initialize; speech is disabled.");
                }
            }
            catch (DllNotFoundException)
            {
                Main.Log.LogWarning("Tolk.dll is not installed; speech is disabled.");
                available = false;
            }
            catch (EntryPointNotFoundException ex)
            {
                Main.Log.LogWarning("Tolk speech backend is incompatible: " + ex.Message);
                available = false;
            }
            catch (Exception ex)
            {
                Main.Log.LogWarning("Tolk initialization failed: " + ex.Message);
                available = false;
            }
        }

        /// <summary>
        /// Interrupts any current speech, while Queue appends after it.
        /// </summary>
        internal static void Say(string text)
        {
            Output(text, true);
        }

        internal static void Queue(string text)
        {
            Output(text, false);
        }

        private static void Output(string text, bool interrupt)
        {
            // Null or empty text is neither logged nor spoken.
            if (string.IsNullOrEmpty(text)) return;
            DebugLogger.LogScreenReader(text);
            if (!available) return;
            try
            {
                if (!Tolk_Output(text, interrupt) && !outputFailureLogged)
                {
                    outputFailureLogged = true;
                    Main.Log.LogWarning("Tolk_Output rejected speech text.");
                }
            }
            catch (Exception ex)
            {
                Main.Log.LogWarning("Tolk output failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Silences current speech and does nothing when Tolk is unavailable.
        /// </summary>
        internal static void Stop()
        {
            if (!available) return;
            try
            {
                Tolk_Silence();
            }
            catch
            {
                // No active screen reader is not an error.
            }
        }

        internal static void Shutdown()
        {
            if (!initialized) return;
            try
            {
                Tolk_Unload();
            }
            catch
            {
                // Shutdown should not block the game exiting normally.
            }
            // Cleared even if unloading threw, so a later Initialize loads Tolk again.
            initialized = false;
            available = false;
            outputFailureLogged = false;
        }
    }
}
