/*
 * Returns the name of the candidate at a zero-based position, using getName. It returns an empty
 * string for null input, a negative or past-the-end index, or a null candidate.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnheardAccessibility {
  internal static class AnswerNameResolver {
    internal static string ResolveByAnswerIndex(IEnumerable authoritativeCandidates, int answerIndex,
      Func<object, string> getName) {
      if (authoritativeCandidates == null) return string.Empty;
      if (answerIndex < 0) return string.Empty;

      int index = 0;
      foreach (object candidate in authoritativeCandidates) {
        if (index != answerIndex) {
          index++;
          continue;
        }

        return candidate == null ? string.Empty : getName(candidate);
      }

      return string.Empty;
    }
  }
}
