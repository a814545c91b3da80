// Stand-in for UnityEngine's Debug, LayerMask, Time, Input, Cursor, Screen and KeyCode (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine(message);
}

public struct LayerMask
{
    static readonly List<string> Names = new List<string> { "Default" };
    // Every name asked for gets the next free layer.
    public static int NameToLayer(string layerName)
    {
        // Unity returns -1 for a name that is not defined in the project's layers.
        if (!Names.Contains(layerName)) Names.Add(layerName);
        return Names.IndexOf(layerName);
    }
}

public static class Time
{
    public static float time, unscaledTime, deltaTime, unscaledDeltaTime, timeScale = 1f;
    public static int frameCount;
}

public static class Input
{
    internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>();
    public static Vector3 mousePosition;
    public static bool GetKey(KeyCode key) => Held.Contains(key) || Down.Contains(key);
    public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
    public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
    public static bool anyKeyDown => Down.Count > 0;
}

public enum CursorLockMode { None, Locked, Confined }

public static class Cursor
{
    static CursorLockMode _lockState;
    static bool _visible = true;
    public static CursorLockMode lockState
    {
        [MethodImpl(MethodImplOptions.NoInlining)] get => _lockState;
        [MethodImpl(MethodImplOptions.NoInlining)] set => _lockState = value;
    }
    public static bool visible
    {
        [MethodImpl(MethodImplOptions.NoInlining)] get => _visible;
        [MethodImpl(MethodImplOptions.NoInlining)] set => _visible = value;
    }
    internal static void Reset() { _lockState = CursorLockMode.None; _visible = true; }
}

public static class Screen
{
    /// <summary>
    /// These are settable fields here, while in Unity they are read-only and follow the actual
    /// window size.
    /// </summary>
    public static int width = 1920, height = 1080;
}

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
    Exclaim, DoubleQuote, Hash, Dollar, Percent, Ampersand, Quote, LeftParen, RightParen, Asterisk, Plus, Comma, Minus, Period, Slash,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    Colon, Semicolon, Less, Equals, Greater, Question, At,
    LeftBracket = 91, Backslash, RightBracket, Caret, Underscore, BackQuote,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    LeftCurlyBracket, Pipe, RightCurlyBracket, Tilde, Delete,
    Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
    KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
    UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
    Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    RightCommand, LeftCommand, LeftWindows, RightWindows, AltGr, Help = 315, Print, SysReq, Break, Menu,
    Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
    JoystickButton8, JoystickButton9
}
