/*
 * Shows a small Win32 prompt with a label and a one-line edit box, centred on the screen and owned
 * by the window that was active when it opened. Open registers the window class once, builds the
 * windows, replaces the edit's procedure to catch two keys, then focuses the edit and selects its
 * text. One key stores the typed text in Submitted, and the other key or the close button sets
 * Cancelled. Each of these only returns the foreground to the owner and leaves the prompt open.
 * The caller polls Cancelled and TakeSubmission, then calls ShowError or Close. All state is
 * static, so only one prompt exists at a time.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace UnheardAccessibility;

/// <summary>The prompt behind the in-game time jump key: a top-level window
/// owned by the active game window, with the EDIT's selection set to the
/// whole value.</summary>
internal static class TimeJumpWindow
{
    /// <summary>
    /// Registered once per process; _registered stops a second registration.
    /// </summary>
    private const string ClassName = "UnheardAccessibility.TimeJump";

    private const uint Overlapped = 0x00000000;
    private const uint Caption = 0x00C00000;
    private const uint SysMenu = 0x00080000;
    private const uint Visible = 0x10000000;
    private const uint ChildStyle = 0x40000000;
    private const uint TabStop = 0x00010000;
    private const uint AutoHScroll = 0x0080;
    private const uint ClientEdge = 0x0200;
    private const uint WmSetFont = 0x0030;
    private const uint EmSetSel = 0x00B1;
    private const uint WmClose = 0x0010;
    private const uint WmActivate = 0x0007;
    /// <summary>
    /// Index passed to SetProcedure to swap the edit's window procedure.
    /// </summary>
    private const int GwlWndProc = -4;

    /// <summary>
    /// Field order follows the native window-class structure; Size must hold the size of this
    /// struct, and Unicode marshalling sends the strings as wide text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WindowClass
    {
        internal uint Size;
        internal uint Style;
        internal WindowProc Procedure;
        internal int ClassExtra;
        internal int WindowExtra;
        internal IntPtr Instance;
        internal IntPtr Icon;
        internal IntPtr Cursor;
        internal IntPtr Background;
        internal string Menu;
        internal string Name;
        internal IntPtr SmallIcon;
    }

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate IntPtr WindowProc(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern ushort RegisterClassEx(ref WindowClass wc);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string name);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr CreateWindowEx(uint exStyle, string cls, string title,
        uint style, int x, int y, int width, int height, IntPtr parent,
        IntPtr menu, IntPtr module, IntPtr param);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr DefWindowProc(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr CallWindowProc(IntPtr proc, IntPtr hwnd, uint msg,
        IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// The 32-bit entry point, picked by SetProcedure when IntPtr.Size is 4; the Ptr variant below
    /// serves 64-bit processes.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
    private static extern IntPtr SetWindowLongPtr(IntPtr hwnd, int index, IntPtr value);
    [DllImport("user32.dll")]
    private static extern IntPtr GetActiveWindow();
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hwnd);
    [DllImport("user32.dll")]
    private static extern IntPtr SetFocus(IntPtr hwnd);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hwnd, int command);
    [DllImport("user32.dll")]
    private static extern bool DestroyWindow(IntPtr hwnd);
    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);
    [DllImport("user32.dll")]
    private static extern IntPtr LoadCursor(IntPtr instance, IntPtr name);
    [DllImport("gdi32.dll")]
    private static extern IntPtr GetStockObject(int index);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowText(IntPtr hwnd, string text);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowTextLength(IntPtr hwnd);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetWindowText(IntPtr hwnd, StringBuilder text, int max);

    /// <summary>
    /// Held in static fields so the delegates stay alive while native code calls the pointers made
    /// from them.
    /// </summary>
    private static readonly WindowProc _windowProc = WindowMessage;
    private static readonly WindowProc _editProc = EditMessage;
    private static IntPtr _window;
    private static IntPtr _edit;
    private static IntPtr _owner;
    /// <summary>
    /// The edit's previous procedure; EditMessage forwards every message it does not handle to it.
    /// </summary>
    private static IntPtr _originalEditProc;
    private static bool _registered;

    /// <summary>
    /// Depends only on the window handle, so the prompt still counts as open after a submit or
    /// cancel until Close runs.
    /// </summary>
    internal static bool IsOpen
    {
        get { return _window != IntPtr.Zero; }
    }
    internal static bool Cancelled { get; private set; }
    internal static string Submitted { get; private set; }

    internal static bool Open(string title, string label, string initial)
    {
        // A second Open while open returns true and leaves the title, text and results unchanged.
        if (IsOpen)
        {
            return true;
        }

        IntPtr module = GetModuleHandle(null);
        if (!_registered)
        {
            WindowClass windowClass = new WindowClass
            {
                Size = (uint)Marshal.SizeOf(typeof(WindowClass)),
                Procedure = _windowProc,
                Instance = module,
                Cursor = LoadCursor(IntPtr.Zero, new IntPtr(32512)),
                Background = new IntPtr(6),
                Name = ClassName
            };
            // On failure _registered stays false, so the next Open tries again.
            if (RegisterClassEx(ref windowClass) == 0)
            {
                return false;
            }
            _registered = true;
        }

        // Captured before the prompt exists, so it names the game window; it is used as owner and
        // gets focus back later.
        _owner = GetActiveWindow();
        // Clears results left by a previous prompt.
        Cancelled = false; Submitted = null;
        // Centres the 440 by 160 window: a metric of 1920 gives (1920 - 440) / 2 = 740, and
        // Math.Max clamps to 0 when the screen is smaller than the window.
        int x = Math.Max(0, (GetSystemMetrics(0) - 440) / 2);
        int y = Math.Max(0, (GetSystemMetrics(1) - 160) / 2);
        _window = CreateWindowEx(0, ClassName, title, Overlapped | Caption | SysMenu, x, y,
            440, 160, _owner, IntPtr.Zero, module, IntPtr.Zero);
        if (_window == IntPtr.Zero)
        {
            return false;
        }

        // The label's handle is not kept; it is destroyed with its parent in Close.
        CreateWindowEx(0, "STATIC", label, ChildStyle | Visible, 16, 16, 395, 30,
            _window, new IntPtr(100), module, IntPtr.Zero);
        _edit = CreateWindowEx(ClientEdge, "EDIT", initial,
            ChildStyle | Visible | TabStop | AutoHScroll, 16, 50, 395, 28,
            _window, new IntPtr(101), module, IntPtr.Zero);
        // Close destroys the half-built window and returns focus to the owner.
        if (_edit == IntPtr.Zero)
        {
            Close();
            return false;
        }

        // A zero result means the swap failed, and then nothing would forward messages to the
        // original edit procedure.
        _originalEditProc = SetProcedure(_edit, Marshal.GetFunctionPointerForDelegate(_editProc));
        if (_originalEditProc == IntPtr.Zero)
        {
            Close();
            return false;
        }

        IntPtr font = GetStockObject(17);
        // An lParam of 1 asks the edit to redraw with the new font.
        SendMessage(_edit, WmSetFont, font, new IntPtr(1));
        ShowWindow(_window, 5);
        SetForegroundWindow(_window);
        SetFocus(_edit);
        // Selecting from 0 to -1 covers all the text, so typing replaces the initial value.
        SendMessage(_edit, EmSetSel, IntPtr.Zero, new IntPtr(-1));
        return true;
    }

    /// <summary>
    /// Clears the value after reading, so each submission is taken once; null means nothing was
    /// submitted.
    /// </summary>
    internal static string TakeSubmission()
    {
        string value = Submitted;
        Submitted = null;
        return value;
    }

    /// <summary>
    /// Puts the error in the prompt's title bar and selects the text again so the user can retype
    /// at once.
    /// </summary>
    internal static void ShowError(string error)
    {
        SetWindowText(_window, error);
        SetForegroundWindow(_window);
        SetFocus(_edit);
        SendMessage(_edit, EmSetSel, IntPtr.Zero, new IntPtr(-1));
    }

    /// <summary>
    /// Can run when no window exists; it still resets the results and refocuses any captured owner.
    /// </summary>
    internal static void Close()
    {
        if (_window != IntPtr.Zero)
        {
            DestroyWindow(_window);
        }
        _window = IntPtr.Zero; _edit = IntPtr.Zero; _originalEditProc = IntPtr.Zero;
        Submitted = null;
        Cancelled = false;
        if (_owner != IntPtr.Zero)
        {
            SetForegroundWindow(_owner);
            SetFocus(_owner);
        }
        _owner = IntPtr.Zero;
    }

    private static IntPtr WindowMessage(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam)
    {
        // Returning zero without calling DefWindowProc keeps the window alive; the caller sees
        // Cancelled and decides when to Close.
        if (message == WmClose)
        {
            Cancelled = true;
            SetForegroundWindow(_owner);
            return IntPtr.Zero;
        }
        // Each activation moves focus to the edit; the check skips the time before the edit
        // exists.
        if (message == WmActivate && _edit != IntPtr.Zero)
        {
            SetFocus(_edit);
        }
        return DefWindowProc(hwnd, message, wParam, lParam);
    }

    private static IntPtr EditMessage(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam)
    {
        int key = wParam.ToInt32();
        // On message 0x100, key 27 sets Cancelled and key 13 copies the edit's text into
        // Submitted.
        if (message == 0x100 && (key == 13 || key == 27))
        {
            if (key == 27)
            {
                Cancelled = true;
            }
            else
            {
                // One extra slot for the terminator, since GetWindowText writes at most max - 1
                // characters.
                int length = GetWindowTextLength(hwnd);
                StringBuilder text = new StringBuilder(length + 1);
                GetWindowText(hwnd, text, text.Capacity);
                Submitted = text.ToString();
            }
            // Returns the foreground to the game; the prompt stays open until Close.
            SetForegroundWindow(_owner);
            return IntPtr.Zero;
        }
        // Message 0x102 with the same two keys is dropped, so the original edit never receives
        // them.
        if (message == 0x102 && (key == 13 || key == 27))
        {
            return IntPtr.Zero;
        }
        // Every other message goes to the original edit procedure, so normal typing and cursor
        // movement keep working.
        return CallWindowProc(_originalEditProc, hwnd, message, wParam, lParam);
    }

    private static IntPtr SetProcedure(IntPtr hwnd, IntPtr procedure)
    {
        // A 32-bit process swaps the procedure through an int; a 64-bit one needs the
        // pointer-sized call, because a pointer does not fit in an int there.
        return IntPtr.Size == 4
            ? new IntPtr(SetWindowLong(hwnd, GwlWndProc, procedure.ToInt32()))
            : SetWindowLongPtr(hwnd, GwlWndProc, procedure);
    }
}
