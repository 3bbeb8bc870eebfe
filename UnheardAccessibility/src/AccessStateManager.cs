/*
 * Tracks one accessibility mode and the screen context it belongs to. Every state change raises
 * StateChanged with the old and new state. Enter switches to a state, and Exit clears only the
 * state that is still current. Changing the context first forces a reset to None and then stores
 * the new context.
 */
using System;

namespace UnheardAccessibility {
  internal static class AccessStateManager {
    internal enum State {
      None,
      StartMenu,
      License,
      Language,
      UiNavigation,
      Gameplay,
      Qte,
    }

    internal enum Context {
      Unknown,
      TitleScreen,
      Game,
    }

    internal static State Current { get; private set; } = State.None;
    internal static Context CurrentContext { get; private set; } = Context.Unknown;
    internal static event Action<State, State> StateChanged;

    internal static void SetContext(Context context) {
      if (CurrentContext == context) return;

      // Resetting first means StateChanged subscribers see the reset while CurrentContext still
      // holds the previous context.
      ForceReset();
      CurrentContext = context;
    }

    internal static void Enter(State state) {
      if (Current == state) return;

      State old = Current;
      Current = state;
      DebugLogger.Log("state " + old + " -> " + state);
      StateChanged?.Invoke(old, state);
    }

    internal static void Exit(State state) {
      // An Exit for a state that has already been replaced is ignored, so a late exit cannot clear
      // a newer state.
      if (Current != state) return;

      State old = Current;
      Current = State.None;
      StateChanged?.Invoke(old, State.None);
    }

    internal static void ForceReset() {
      if (Current == State.None) return;

      State old = Current;
      Current = State.None;
      StateChanged?.Invoke(old, State.None);
    }
  }
}
