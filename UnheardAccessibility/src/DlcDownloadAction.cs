/*
 * Picks a DLC action. A zero app id or unknown ownership returns false, paid DLC calls purchase,
 * free owned DLC installs, and free unowned DLC opens a Steam install URL.
 */
using System;

namespace UnheardAccessibility {
  internal static class DlcDownloadAction {
    internal static bool Request(uint appId, bool free, Func<uint, bool?> owns,
      Func<uint, bool> install, Func<string, bool> open, Func<bool> purchase) {
      if (appId == 0) return false;
      if (!free) return purchase();

      bool? owned = owns(appId);
      if (!owned.HasValue) return false;
      return owned.Value ? install(appId) : open("steam://install/" + appId);
    }
  }
}
