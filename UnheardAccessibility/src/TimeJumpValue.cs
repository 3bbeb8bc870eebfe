/*
 * Turns typed text into a whole number of seconds, and rejects anything but digits with at most
 * one dot and a one- or two-digit seconds part.
 */
using System;

namespace UnheardAccessibility;

/// <summary>Parses the time jump editor: seconds, or minutes.seconds.
/// Minutes may not carry enough seconds to overflow the field.</summary>
internal static class TimeJumpValue
{
    internal static bool TryParse(string value, out int seconds)
    {
        seconds = 0;
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        string[] parts = value.Split('.');
        // Rejects "1.2.3", ".5", "3." and "1.234" before any parsing.
        if (parts.Length > 2 || parts[0].Length == 0
            || (parts.Length == 2 && (parts[1].Length == 0 || parts[1].Length > 2)))
        {
            return false;
        }

        // Checking the digits here also rejects signs and spaces, which int.TryParse would
        // otherwise accept.
        foreach (string part in parts)
        {
            for (int i = 0; i < part.Length; i++)
            {
                if (part[i] < '0' || part[i] > '9')
                {
                    return false;
                }
            }
        }

        int minutes;
        int rest = 0;
        // rest over 59 rejects "1.75"; the bound on minutes keeps minutes * 60 + rest within int
        // range.
        if (!int.TryParse(parts[0], out minutes)
            || (parts.Length == 2 && !int.TryParse(parts[1], out rest))
            || rest > 59 || minutes > (int.MaxValue - rest) / 60)
        {
            return false;
        }

        // "2.05" gives 2 * 60 + 5 = 125; "90" gives 90.
        seconds = parts.Length == 2 ? minutes * 60 + rest : minutes;
        return true;
    }
}
