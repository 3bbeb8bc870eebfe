/*
 * Writes prefixed messages to the main log: general and speech messages only in debug mode, DLC
 * audit messages always.
 */
namespace UnheardAccessibility {
  internal static class DebugLogger {
    internal static void Log(string message) {
      if (Main.DebugMode) Main.Log?.LogInfo("[accessibility] " + message);
    }

    internal static void LogScreenReader(string text) {
      if (Main.DebugMode) Main.Log?.LogInfo("[speech] " + text);
    }

    internal static void LogDlcAudit(string message) {
      Main.Log?.LogInfo("[accessibility] " + message);
    }
  }
}
