/*
 * Maps game actions to Unity key codes and answers input queries in terms of those actions rather
 * than raw keys. The shared state is a private dictionary from KeyAction to KeyCode.
 * ReadKeyBindings fills it from KeyBinding.Get, passing a default for each action.
 * UpdateDictionary changes one entry, and ResetKeyBindings writes the defaults through
 * KeyBinding.Set before rereading them. The GetKey, GetKeyDown and GetKeyUp families each resolve
 * a primary and an alternative action through that dictionary and check both codes with
 * UnityEngine.Input, returning false early while SelectionManager.GameButtonInputDisabled is set
 * unless the caller opts out. A separate public table turns key codes into short display labels.
 */
using System.Collections.Generic;

using SOLRETOR;
using UnityEngine;

/// <summary>
/// Handles access to the current key bindings
/// </summary>
public static class KeyBindingManager
{
    /// <summary>
    /// Dictionary linking KeyActions to KeyCodes
    /// </summary>
    private static Dictionary<KeyAction, KeyCode> keyDict = new Dictionary<KeyAction, KeyCode>();
    /// <summary>
    /// Short display label for each listed key code. Keypad keys get a "Num " prefix, paired
    /// modifiers an "L-" or "R-" prefix, and joystick buttons "Joy-n" for the any-joystick codes or
    /// "JoyK-n" for joystick K; for example, Joystick3Button12 maps to "Joy3-12". Codes not listed
    /// have no entry, so a lookup with the indexer would throw for them. The collection initializer
    /// calls Add for each pair, so listing the same KeyCode twice would throw during static
    /// initialization and make the whole class unusable.
    /// </summary>
    public static readonly Dictionary<KeyCode, string> keyNames = new Dictionary<KeyCode, string>
    {
        { KeyCode.None, string.Empty },
        { KeyCode.Backspace, "BckSpace" },
        { KeyCode.Tab, "Tab" },
        { KeyCode.Clear, "Clear" },
        { KeyCode.Return, "Return" },
        { KeyCode.Pause, "Pause" },
        { KeyCode.Escape, "Esc" },
        { KeyCode.Space, "Space" },
        { KeyCode.Exclaim, "!" },
        { KeyCode.DoubleQuote, "\"" },
        { KeyCode.Hash, "#" },
        { KeyCode.Dollar, "$" },
        { KeyCode.Ampersand, "&" },
        { KeyCode.Quote, "'" },
        { KeyCode.LeftParen, "{" },
        { KeyCode.RightParen, "}" },
        { KeyCode.Asterisk, "*" },
        { KeyCode.Plus, "+" },
        { KeyCode.Comma, "," },
        { KeyCode.Minus, "-" },
        { KeyCode.Period, "." },
        { KeyCode.Slash, "/" },
        { KeyCode.Alpha0, "0" },
        { KeyCode.Alpha1, "1" },
        { KeyCode.Alpha2, "2" },
        { KeyCode.Alpha3, "3" },
        { KeyCode.Alpha4, "4" },
        { KeyCode.Alpha5, "5" },
        { KeyCode.Alpha6, "6" },
        { KeyCode.Alpha7, "7" },
        { KeyCode.Alpha8, "8" },
        { KeyCode.Alpha9, "9" },
        { KeyCode.Colon, ":" },
        { KeyCode.Semicolon, ";" },
        { KeyCode.Less, "<" },
        { KeyCode.Equals, "=" },
        { KeyCode.Greater, ">" },
        { KeyCode.Question, "?" },
        { KeyCode.At, "@" },
        { KeyCode.LeftBracket, "(" },
        { KeyCode.Backslash, "\\" },
        { KeyCode.RightBracket, ")" },
        { KeyCode.Caret, "^" },
        { KeyCode.Underscore, "_" },
        { KeyCode.BackQuote, "`" },
        { KeyCode.A, "A" },
        { KeyCode.B, "B" },
        { KeyCode.C, "C" },
        { KeyCode.D, "D" },
        { KeyCode.E, "E" },
        { KeyCode.F, "F" },
        { KeyCode.G, "G" },
        { KeyCode.H, "H" },
        { KeyCode.I, "I" },
        { KeyCode.J, "J" },
        { KeyCode.K, "K" },
        { KeyCode.L, "L" },
        { KeyCode.M, "M" },
        { KeyCode.N, "N" },
        { KeyCode.O, "O" },
        { KeyCode.P, "P" },
        { KeyCode.Q, "Q" },
        { KeyCode.R, "R" },
        { KeyCode.S, "S" },
        { KeyCode.T, "T" },
        { KeyCode.U, "U" },
        { KeyCode.V, "V" },
        { KeyCode.W, "W" },
        { KeyCode.X, "X" },
        { KeyCode.Y, "Y" },
        { KeyCode.Z, "Z" },
        { KeyCode.Delete, "Del" },
        { KeyCode.Keypad0, "Num 0" },
        { KeyCode.Keypad1, "Num 1" },
        { KeyCode.Keypad2, "Num 2" },
        { KeyCode.Keypad3, "Num 3" },
        { KeyCode.Keypad4, "Num 4" },
        { KeyCode.Keypad5, "Num 5" },
        { KeyCode.Keypad6, "Num 6" },
        { KeyCode.Keypad7, "Num 7" },
        { KeyCode.Keypad8, "Num 8" },
        { KeyCode.Keypad9, "Num 9" },
        { KeyCode.KeypadPeriod, "Num ." },
        { KeyCode.KeypadDivide, "Num /" },
        { KeyCode.KeypadMultiply, "Num *" },
        { KeyCode.KeypadMinus, "Num -" },
        { KeyCode.KeypadPlus, "Num +" },
        { KeyCode.KeypadEnter, "Num Ent" },
        { KeyCode.KeypadEquals, "Num =" },
        { KeyCode.UpArrow, "Up" },
        { KeyCode.DownArrow, "Down" },
        { KeyCode.RightArrow, "Right" },
        { KeyCode.LeftArrow, "Left" },
        { KeyCode.Insert, "Ins" },
        { KeyCode.Home, "Home" },
        { KeyCode.End, "End" },
        { KeyCode.PageUp, "PgUp" },
        { KeyCode.PageDown, "PgDown" },
        { KeyCode.F1, "F1" },
        { KeyCode.F2, "F2" },
        { KeyCode.F3, "F3" },
        { KeyCode.F4, "F4" },
        { KeyCode.F5, "F5" },
        { KeyCode.F6, "F6" },
        { KeyCode.F7, "F7" },
        { KeyCode.F8, "F8" },
        { KeyCode.F9, "F9" },
        { KeyCode.F10, "F10" },
        { KeyCode.F11, "F11" },
        { KeyCode.F12, "F12" },
        { KeyCode.F13, "F13" },
        { KeyCode.F14, "F14" },
        { KeyCode.F15, "F15" },
        { KeyCode.Numlock, "Num" },
        { KeyCode.CapsLock, "Caps" },
        { KeyCode.ScrollLock, "ScrlLck" },
        { KeyCode.RightShift, "R-Shift" },
        { KeyCode.LeftShift, "L-Shift" },
        { KeyCode.RightControl, "R-Ctrl" },
        { KeyCode.LeftControl, "L-Ctrl" },
        { KeyCode.RightAlt, "R-Alt" },
        { KeyCode.LeftAlt, "L-Alt" },
        { KeyCode.RightApple, "R-Apl" },
        { KeyCode.LeftApple, "L-Apl" },
        { KeyCode.LeftWindows, "L-Win" },
        { KeyCode.RightWindows, "R-Win" },
        { KeyCode.AltGr, "AltGr" },
        { KeyCode.Help, "Help" },
        { KeyCode.Print, "PrtScr" },
        { KeyCode.SysReq, "SysReq" },
        { KeyCode.Break, "Break" },
        { KeyCode.Menu, "Menu" },
        { KeyCode.Mouse0, "L-Mouse" },
        { KeyCode.Mouse1, "R-Mouse" },
        { KeyCode.Mouse2, "M-Mouse" },
        { KeyCode.Mouse3, "Mouse3" },
        { KeyCode.Mouse4, "Mouse4" },
        { KeyCode.Mouse5, "Mouse5" },
        { KeyCode.Mouse6, "Mouse6" },
        { KeyCode.JoystickButton0, "Joy-0" },
        { KeyCode.JoystickButton1, "Joy-1" },
        { KeyCode.JoystickButton2, "Joy-2" },
        { KeyCode.JoystickButton3, "Joy-3" },
        { KeyCode.JoystickButton4, "Joy-4" },
        { KeyCode.JoystickButton5, "Joy-5" },
        { KeyCode.JoystickButton6, "Joy-6" },
        { KeyCode.JoystickButton7, "Joy-7" },
        { KeyCode.JoystickButton8, "Joy-8" },
        { KeyCode.JoystickButton9, "Joy-9" },
        { KeyCode.JoystickButton10, "Joy-10" },
        { KeyCode.JoystickButton11, "Joy-11" },
        { KeyCode.JoystickButton12, "Joy-12" },
        { KeyCode.JoystickButton13, "Joy-13" },
        { KeyCode.JoystickButton14, "Joy-14" },
        { KeyCode.JoystickButton15, "Joy-15" },
        { KeyCode.JoystickButton16, "Joy-16" },
        { KeyCode.JoystickButton17, "Joy-17" },
        { KeyCode.JoystickButton18, "Joy-18" },
        { KeyCode.JoystickButton19, "Joy-19" },
        { KeyCode.Joystick1Button0, "Joy1-0" },
        { KeyCode.Joystick1Button1, "Joy1-1" },
        { KeyCode.Joystick1Button2, "Joy1-2" },
        { KeyCode.Joystick1Button3, "Joy1-3" },
        { KeyCode.Joystick1Button4, "Joy1-4" },
        { KeyCode.Joystick1Button5, "Joy1-5" },
        { KeyCode.Joystick1Button6, "Joy1-6" },
        { KeyCode.Joystick1Button7, "Joy1-7" },
        { KeyCode.Joystick1Button8, "Joy1-8" },
        { KeyCode.Joystick1Button9, "Joy1-9" },
        { KeyCode.Joystick1Button10, "Joy1-10" },
        { KeyCode.Joystick1Button11, "Joy1-11" },
        { KeyCode.Joystick1Button12, "Joy1-12" },
        { KeyCode.Joystick1Button13, "Joy1-13" },
        { KeyCode.Joystick1Button14, "Joy1-14" },
        { KeyCode.Joystick1Button15, "Joy1-15" },
        { KeyCode.Joystick1Button16, "Joy1-16" },
        { KeyCode.Joystick1Button17, "Joy1-17" },
        { KeyCode.Joystick1Button18, "Joy1-18" },
        { KeyCode.Joystick1Button19, "Joy1-19" },
        { KeyCode.Joystick2Button0, "Joy2-0" },
        { KeyCode.Joystick2Button1, "Joy2-1" },
        { KeyCode.Joystick2Button2, "Joy2-2" },
        { KeyCode.Joystick2Button3, "Joy2-3" },
        { KeyCode.Joystick2Button4, "Joy2-4" },
        { KeyCode.Joystick2Button5, "Joy2-5" },
        { KeyCode.Joystick2Button6, "Joy2-6" },
        { KeyCode.Joystick2Button7, "Joy2-7" },
        { KeyCode.Joystick2Button8, "Joy2-8" },
        { KeyCode.Joystick2Button9, "Joy2-9" },
        { KeyCode.Joystick2Button10, "Joy2-10" },
        { KeyCode.Joystick2Button11, "Joy2-11" },
        { KeyCode.Joystick2Button12, "Joy2-12" },
        { KeyCode.Joystick2Button13, "Joy2-13" },
        { KeyCode.Joystick2Button14, "Joy2-14" },
        { KeyCode.Joystick2Button15, "Joy2-15" },
        { KeyCode.Joystick2Button16, "Joy2-16" },
        { KeyCode.Joystick2Button17, "Joy2-17" },
        { KeyCode.Joystick2Button18, "Joy2-18" },
        { KeyCode.Joystick2Button19, "Joy2-19" },
        { KeyCode.Joystick3Button0, "Joy3-0" },
        { KeyCode.Joystick3Button1, "Joy3-1" },
        { KeyCode.Joystick3Button2, "Joy3-2" },
        { KeyCode.Joystick3Button3, "Joy3-3" },
        { KeyCode.Joystick3Button4, "Joy3-4" },
        { KeyCode.Joystick3Button5, "Joy3-5" },
        { KeyCode.Joystick3Button6, "Joy3-6" },
        { KeyCode.Joystick3Button7, "Joy3-7" },
        { KeyCode.Joystick3Button8, "Joy3-8" },
        { KeyCode.Joystick3Button9, "Joy3-9" },
        { KeyCode.Joystick3Button10, "Joy3-10" },
        { KeyCode.Joystick3Button11, "Joy3-11" },
        { KeyCode.Joystick3Button12, "Joy3-12" },
        { KeyCode.Joystick3Button13, "Joy3-13" },
        { KeyCode.Joystick3Button14, "Joy3-14" },
        { KeyCode.Joystick3Button15, "Joy3-15" },
        { KeyCode.Joystick3Button16, "Joy3-16" },
        { KeyCode.Joystick3Button17, "Joy3-17" },
        { KeyCode.Joystick3Button18, "Joy3-18" },
        { KeyCode.Joystick3Button19, "Joy3-19" },
        { KeyCode.Joystick4Button0, "Joy4-0" },
        { KeyCode.Joystick4Button1, "Joy4-1" },
        { KeyCode.Joystick4Button2, "Joy4-2" },
        { KeyCode.Joystick4Button3, "Joy4-3" },
        { KeyCode.Joystick4Button4, "Joy4-4" },
        { KeyCode.Joystick4Button5, "Joy4-5" },
        { KeyCode.Joystick4Button6, "Joy4-6" },
        { KeyCode.Joystick4Button7, "Joy4-7" },
        { KeyCode.Joystick4Button8, "Joy4-8" },
        { KeyCode.Joystick4Button9, "Joy4-9" },
        { KeyCode.Joystick4Button10, "Joy4-10" },
        { KeyCode.Joystick4Button11, "Joy4-11" },
        { KeyCode.Joystick4Button12, "Joy4-12" },
        { KeyCode.Joystick4Button13, "Joy4-13" },
        { KeyCode.Joystick4Button14, "Joy4-14" },
        { KeyCode.Joystick4Button15, "Joy4-15" },
        { KeyCode.Joystick4Button16, "Joy4-16" },
        { KeyCode.Joystick4Button17, "Joy4-17" },
        { KeyCode.Joystick4Button18, "Joy4-18" },
        { KeyCode.Joystick4Button19, "Joy4-19" },
        { KeyCode.Joystick5Button0, "Joy5-0" },
        { KeyCode.Joystick5Button1, "Joy5-1" },
        { KeyCode.Joystick5Button2, "Joy5-2" },
        { KeyCode.Joystick5Button3, "Joy5-3" },
        { KeyCode.Joystick5Button4, "Joy5-4" },
        { KeyCode.Joystick5Button5, "Joy5-5" },
        { KeyCode.Joystick5Button6, "Joy5-6" },
        { KeyCode.Joystick5Button7, "Joy5-7" },
        { KeyCode.Joystick5Button8, "Joy5-8" },
        { KeyCode.Joystick5Button9, "Joy5-9" },
        { KeyCode.Joystick5Button10, "Joy5-10" },
        { KeyCode.Joystick5Button11, "Joy5-11" },
        { KeyCode.Joystick5Button12, "Joy5-12" },
        { KeyCode.Joystick5Button13, "Joy5-13" },
        { KeyCode.Joystick5Button14, "Joy5-14" },
        { KeyCode.Joystick5Button15, "Joy5-15" },
        { KeyCode.Joystick5Button16, "Joy5-16" },
        { KeyCode.Joystick5Button17, "Joy5-17" },
        { KeyCode.Joystick5Button18, "Joy5-18" },
        { KeyCode.Joystick5Button19, "Joy5-19" },
        { KeyCode.Joystick6Button0, "Joy6-0" },
        { KeyCode.Joystick6Button1, "Joy6-1" },
        { KeyCode.Joystick6Button2, "Joy6-2" },
        { KeyCode.Joystick6Button3, "Joy6-3" },
        { KeyCode.Joystick6Button4, "Joy6-4" },
        { KeyCode.Joystick6Button5, "Joy6-5" },
        { KeyCode.Joystick6Button6, "Joy6-6" },
        { KeyCode.Joystick6Button7, "Joy6-7" },
        { KeyCode.Joystick6Button8, "Joy6-8" },
        { KeyCode.Joystick6Button9, "Joy6-9" },
        { KeyCode.Joystick6Button10, "Joy6-10" },
        { KeyCode.Joystick6Button11, "Joy6-11" },
        { KeyCode.Joystick6Button12, "Joy6-12" },
        { KeyCode.Joystick6Button13, "Joy6-13" },
        { KeyCode.Joystick6Button14, "Joy6-14" },
        { KeyCode.Joystick6Button15, "Joy6-15" },
        { KeyCode.Joystick6Button16, "Joy6-16" },
        { KeyCode.Joystick6Button17, "Joy6-17" },
        { KeyCode.Joystick6Button18, "Joy6-18" },
        { KeyCode.Joystick6Button19, "Joy6-19" },
        { KeyCode.Joystick7Button0, "Joy7-0" },
        { KeyCode.Joystick7Button1, "Joy7-1" },
        { KeyCode.Joystick7Button2, "Joy7-2" },
        { KeyCode.Joystick7Button3, "Joy7-3" },
        { KeyCode.Joystick7Button4, "Joy7-4" },
        { KeyCode.Joystick7Button5, "Joy7-5" },
        { KeyCode.Joystick7Button6, "Joy7-6" },
        { KeyCode.Joystick7Button7, "Joy7-7" },
        { KeyCode.Joystick7Button8, "Joy7-8" },
        { KeyCode.Joystick7Button9, "Joy7-9" },
        { KeyCode.Joystick7Button10, "Joy7-10" },
        { KeyCode.Joystick7Button11, "Joy7-11" },
        { KeyCode.Joystick7Button12, "Joy7-12" },
        { KeyCode.Joystick7Button13, "Joy7-13" },
        { KeyCode.Joystick7Button14, "Joy7-14" },
        { KeyCode.Joystick7Button15, "Joy7-15" },
        { KeyCode.Joystick7Button16, "Joy7-16" },
        { KeyCode.Joystick7Button17, "Joy7-17" },
        { KeyCode.Joystick7Button18, "Joy7-18" },
        { KeyCode.Joystick7Button19, "Joy7-19" },
        { KeyCode.Joystick8Button0, "Joy8-0" },
        { KeyCode.Joystick8Button1, "Joy8-1" },
        { KeyCode.Joystick8Button2, "Joy8-2" },
        { KeyCode.Joystick8Button3, "Joy8-3" },
        { KeyCode.Joystick8Button4, "Joy8-4" },
        { KeyCode.Joystick8Button5, "Joy8-5" },
        { KeyCode.Joystick8Button6, "Joy8-6" },
        { KeyCode.Joystick8Button7, "Joy8-7" },
        { KeyCode.Joystick8Button8, "Joy8-8" },
        { KeyCode.Joystick8Button9, "Joy8-9" },
        { KeyCode.Joystick8Button10, "Joy8-10" },
        { KeyCode.Joystick8Button11, "Joy8-11" },
        { KeyCode.Joystick8Button12, "Joy8-12" },
        { KeyCode.Joystick8Button13, "Joy8-13" },
        { KeyCode.Joystick8Button14, "Joy8-14" },
        { KeyCode.Joystick8Button15, "Joy8-15" },
        { KeyCode.Joystick8Button16, "Joy8-16" },
        { KeyCode.Joystick8Button17, "Joy8-17" },
        { KeyCode.Joystick8Button18, "Joy8-18" },
        { KeyCode.Joystick8Button19, "Joy8-19" },
    };

    /// <summary>
    /// Get the currently assigned key for a given key action.
    /// </summary>
    /// <param name="key">The requested key action.</param>
    /// <returns>The currently assigned key.</returns>
    public static KeyCode GetKeyCode(KeyAction key)
    {
        // The bool from TryGetValue is ignored. On a miss, the out variable is default(KeyCode),
        // which is KeyCode.None, so an action that neither ReadKeyBindings nor UpdateDictionary
        // has stored comes back as None instead of raising the KeyNotFoundException that the
        // indexer would.
        keyDict.TryGetValue(key, out KeyCode value);
        // A caller can compare the result against KeyCode.None to tell that an action has no key,
        // either because it was never loaded or because its stored binding is None.
        return value;
    }

    /// <summary>
    /// Returns whether a given key is being pressed down.
    /// </summary>
    /// <param name="key">The key action to check.</param>
    /// <returns>Whether the key is pressed down.</returns>
    public static bool GetKey(KeyAction key)
    {
        // Passes KeyAction.None as the alternative. ReadKeyBindings stores no entry for that
        // action, so unless UpdateDictionary has been handed a binding for it, the second lookup
        // in the three-argument overload resolves to KeyCode.None.
        return GetKey(key, KeyAction.None);
    }

    /// <summary>
    /// Returns whether one of two given keys is being pressed down.
    /// </summary>
    /// <param name="key">The primary key action to check.</param>
    /// <param name="altKey">The alternative key action to check.</param>
    /// <returns>Whether either key is pressed down.</returns>
    public static bool GetKey(KeyAction key, KeyAction altKey)
    {
        // Fixes ignoreGameInputDisabled at false, so this overload and the single-action one both
        // obey the SelectionManager gate; only the three-argument form can look past it.
        return GetKey(key, altKey, false);
    }

    /// <summary>
    /// Returns whether one of two given keys is being pressed down.
    /// </summary>
    /// <param name="key">The primary key action to check.</param>
    /// <param name="altKey">The alternative key action to check.</param>
    /// <param name="ignoreGameInputDisabled">Allows excepting <see cref="SelectionManager.GameButtonInputDisabled"/></param>
    /// <returns>Whether either key is pressed down.</returns>
    public static bool GetKey(KeyAction key, KeyAction altKey, bool ignoreGameInputDisabled)
    {
        // The gate is checked before any lookup or Input call. While
        // SelectionManager.GameButtonInputDisabled is true, every query that does not pass
        // ignoreGameInputDisabled = true reports the key as not held, whatever the hardware state.
        if (!ignoreGameInputDisabled && SelectionManager.GameButtonInputDisabled)
        {
            // A key held down for the whole time the flag is set reads as released to these
            // callers. It reads as held again in the first frame after the flag clears, with no
            // intervening down event from this class.
            return false;
        }

        // Resolves the primary action to its current code; a missing entry leaves a as
        // KeyCode.None, as in GetKeyCode.
        keyDict.TryGetValue(key, out KeyCode a);
        // Resolves the alternative in the same way. The single-action overloads pass
        // KeyAction.None here, so b is normally KeyCode.None.
        keyDict.TryGetValue(altKey, out KeyCode b);

        // Short-circuit OR: if the primary key is held, the alternative is not queried. Example:
        // with PanUp read as W and PanUpAlt as None, GetKey(KeyAction.PanUp, KeyAction.PanUpAlt)
        // is true on every frame W is held, through the first call alone.
        return UnityEngine.Input.GetKey(a) || UnityEngine.Input.GetKey(b);
    }

    /// <summary>
    /// Returns whether a given key was pressed this frame.
    /// </summary>
    /// <param name="key">The key action to check.</param>
    /// <returns>Whether the key is pressed.</returns>
    public static bool GetKeyDown(KeyAction key)
    {
        // Same pattern as the single-action GetKey: KeyAction.None fills the alternative slot so
        // that all single-action checks funnel into the three-argument overload.
        return GetKeyDown(key, KeyAction.None);
    }

    /// <summary>
    /// Returns whether one of two given keys was pressed down this frame.
    /// </summary>
    /// <param name="key">The primary key action to check.</param>
    /// <param name="altKey">The alternative key action to check.</param>
    /// <returns>Whether either key is pressed down.</returns>
    public static bool GetKeyDown(KeyAction key, KeyAction altKey)
    {
        // Fixes ignoreGameInputDisabled at false, so this press check is suppressed while game
        // button input is disabled.
        return GetKeyDown(key, altKey, false);
    }

    /// <summary>
    /// Returns whether one of two given keys was pressed down this frame.
    /// </summary>
    /// <param name="key">The primary key action to check.</param>
    /// <param name="altKey">The alternative key action to check.</param>
    /// <param name="ignoreGameInputDisabled">Allows excepting <see cref="SelectionManager.GameButtonInputDisabled"/></param>
    /// <returns>Whether either key is pressed down.</returns>
    public static bool GetKeyDown(KeyAction key, KeyAction altKey, bool ignoreGameInputDisabled)
    {
        // Same gate as GetKey. Unity's GetKeyDown is true only in the frame the key goes down, so
        // a press that lands in a frame where this returns false is not reported later. Once the
        // flag clears, the key must be released and pressed again to register.
        if (!ignoreGameInputDisabled && SelectionManager.GameButtonInputDisabled)
        {
            // Exits before the lookups. The per-frame press event is therefore lost, not deferred.
            return false;
        }

        // A missing primary entry gives KeyCode.None, the same fallback as GetKeyCode.
        keyDict.TryGetValue(key, out KeyCode a);
        // A missing alternative entry also gives KeyCode.None; for the single-action overload this
        // is the usual case.
        keyDict.TryGetValue(altKey, out KeyCode b);

        // True in the frame either bound key goes down. If both keys go down in the same frame,
        // the result is still a single true, so a caller polling once per frame acts once.
        // Example: Submit read as Return and SubmitAlt as KeypadEnter; pressing either key fires
        // this exactly in its press frame.
        return UnityEngine.Input.GetKeyDown(a) || UnityEngine.Input.GetKeyDown(b);
    }

    /// <summary>
    /// Returns whether a given key was released this frame.
    /// </summary>
    /// <param name="key">The key action to check.</param>
    /// <returns>Whether the key is released.</returns>
    public static bool GetKeyUp(KeyAction key)
    {
        // Fills the alternative slot with KeyAction.None, like the other single-action overloads,
        // and inherits the SelectionManager gate through the two-argument form.
        return GetKeyUp(key, KeyAction.None);
    }

    /// <summary>
    /// Returns whether one of two given keys was released this frame.
    /// </summary>
    /// <param name="key">The primary key action to check.</param>
    /// <param name="altKey">The alternative key action to check.</param>
    /// <returns>Whether either key is released.</returns>
    public static bool GetKeyUp(KeyAction key, KeyAction altKey)
    {
        // Fixes ignoreGameInputDisabled at false, so release checks are gated the same way as
        // press and hold checks.
        return GetKeyUp(key, altKey, false);
    }

    /// <summary>
    /// Returns whether one of two given keys was released this frame.
    /// </summary>
    /// <param name="key">The primary key action to check.</param>
    /// <param name="altKey">The alternative key action to check.</param>
    /// <param name="ignoreGameInputDisabled">Allows excepting <see cref="SelectionManager.GameButtonInputDisabled"/></param>
    /// <returns>Whether either key is released.</returns>
    public static bool GetKeyUp(KeyAction key, KeyAction altKey, bool ignoreGameInputDisabled)
    {
        // Unity reports a release only in the frame it happens, so a release during a frame in
        // which this gate returns false is never seen by this caller. Code that pairs GetKeyDown
        // with GetKeyUp and wants a matching release should pass ignoreGameInputDisabled = true,
        // or allow for the up event not arriving.
        if (!ignoreGameInputDisabled && SelectionManager.GameButtonInputDisabled)
        {
            // Returns before the Input query, so the release event is dropped instead of being
            // held back.
            return false;
        }

        // Primary lookup; KeyCode.None when absent.
        keyDict.TryGetValue(key, out KeyCode a);
        // Alternative lookup; KeyCode.None when absent.
        keyDict.TryGetValue(altKey, out KeyCode b);

        // True in the frame either bound key is released. If one of the two is still held, this is
        // still true for the other key's release, so it does not mean the action as a whole is no
        // longer held.
        return UnityEngine.Input.GetKeyUp(a) || UnityEngine.Input.GetKeyUp(b);
    }

    /// <summary>
    /// Update the dictionary with the keys format its key.
    /// </summary>
    /// <param name="key">The key to update.</param>
    public static void UpdateDictionary(KeyBinding key)
    {
        // Inserts or overwrites the entry for key.keyAction; the two branches have the same effect
        // as assigning through the indexer. Only the in-memory dictionary changes; KeyBinding.Set
        // is not called. A later ReadKeyBindings or ResetKeyBindings replaces this entry for every
        // action those methods list.
        if (!keyDict.ContainsKey(key.keyAction))
        {
            // First binding for this action. This is the only way in the shown code to give an
            // action outside ReadKeyBindings' list, such as KeyAction.None, a code.
            keyDict.Add(key.keyAction, key.keyCode);
        }
        else
        {
            // Rebinding an existing action replaces its code. Any other action bound to the same
            // code keeps it, so two actions can answer to one key after this.
            keyDict[key.keyAction] = key.keyCode;
        }
    }

    /// <summary>
    /// Rebuilds the dictionary entry for every listed action from KeyBinding.Get, giving a default
    /// code for each. Until this has run, or UpdateDictionary has supplied entries, every
    /// GetKey-style query resolves to KeyCode.None. The defaults here must match those in
    /// ResetKeyBindings, or a reset would write one set of codes while this method's fallbacks name
    /// another. Each line assigns through the indexer, so running it again overwrites entries
    /// without duplicate-key errors.
    /// </summary>
    public static void ReadKeyBindings()
    {
        // Each primary action is paired with its "Alt" twin, and callers pass both to the
        // two-action query overloads. Pan keys default to W, S, A and D with no alternative.
        keyDict[KeyAction.PanUp] = KeyBinding.Get(KeyAction.PanUp, KeyCode.W);
        keyDict[KeyAction.PanUpAlt] = KeyBinding.Get(KeyAction.PanUpAlt, KeyCode.None);
        keyDict[KeyAction.PanDown] = KeyBinding.Get(KeyAction.PanDown, KeyCode.S);
        keyDict[KeyAction.PanDownAlt] = KeyBinding.Get(KeyAction.PanDownAlt, KeyCode.None);
        keyDict[KeyAction.PanLeft] = KeyBinding.Get(KeyAction.PanLeft, KeyCode.A);
        keyDict[KeyAction.PanLeftAlt] = KeyBinding.Get(KeyAction.PanLeftAlt, KeyCode.None);
        keyDict[KeyAction.PanRight] = KeyBinding.Get(KeyAction.PanRight, KeyCode.D);
        keyDict[KeyAction.PanRightAlt] = KeyBinding.Get(KeyAction.PanRightAlt, KeyCode.None);
        keyDict[KeyAction.Help] = KeyBinding.Get(KeyAction.Help, KeyCode.F1);
        keyDict[KeyAction.HelpAlt] = KeyBinding.Get(KeyAction.HelpAlt, KeyCode.None);
        // WARP_toggle_flip is the one panel toggle whose alternative has a non-None default: F6,
        // with Q as the second key.
        keyDict[KeyAction.WARP_toggle_flip] = KeyBinding.Get(KeyAction.WARP_toggle_flip, KeyCode.F6);
        keyDict[KeyAction.WARP_toggle_flipAlt] = KeyBinding.Get(KeyAction.WARP_toggle_flipAlt, KeyCode.Q);
        // SHIP_toggle_flip defaults to Tab, one of the few non-function-key panel toggles besides
        // POWER_toggle_flip on V.
        keyDict[KeyAction.SHIP_toggle_flip] = KeyBinding.Get(KeyAction.SHIP_toggle_flip, KeyCode.Tab);
        keyDict[KeyAction.SHIP_toggle_flipAlt] = KeyBinding.Get(KeyAction.SHIP_toggle_flipAlt, KeyCode.None);
        keyDict[KeyAction.SHIP_open] = KeyBinding.Get(KeyAction.SHIP_open, KeyCode.F8);
        keyDict[KeyAction.SHIP_openAlt] = KeyBinding.Get(KeyAction.SHIP_openAlt, KeyCode.None);
        keyDict[KeyAction.STARMAP_open] = KeyBinding.Get(KeyAction.STARMAP_open, KeyCode.F7);
        keyDict[KeyAction.STARMAP_openAlt] = KeyBinding.Get(KeyAction.STARMAP_openAlt, KeyCode.None);
        keyDict[KeyAction.LOG_extend] = KeyBinding.Get(KeyAction.LOG_extend, KeyCode.F9);
        keyDict[KeyAction.LOG_extendAlt] = KeyBinding.Get(KeyAction.LOG_extendAlt, KeyCode.None);
        keyDict[KeyAction.SOS_toggle_flip] = KeyBinding.Get(KeyAction.SOS_toggle_flip, KeyCode.F2);
        keyDict[KeyAction.SOS_toggle_flipAlt] = KeyBinding.Get(KeyAction.SOS_toggle_flipAlt, KeyCode.None);
        keyDict[KeyAction.STATS_toggle_flip] = KeyBinding.Get(KeyAction.STATS_toggle_flip, KeyCode.F3);
        keyDict[KeyAction.STATS_toggle_flipAlt] = KeyBinding.Get(KeyAction.STATS_toggle_flipAlt, KeyCode.None);
        keyDict[KeyAction.EXTERIOR_toggle_flip] = KeyBinding.Get(KeyAction.EXTERIOR_toggle_flip, KeyCode.F11);
        keyDict[KeyAction.EXTERIOR_toggle_flipAlt] = KeyBinding.Get(KeyAction.EXTERIOR_toggle_flipAlt, KeyCode.None);
        keyDict[KeyAction.POWER_toggle_flip] = KeyBinding.Get(KeyAction.POWER_toggle_flip, KeyCode.V);
        keyDict[KeyAction.POWER_toggle_flipAlt] = KeyBinding.Get(KeyAction.POWER_toggle_flipAlt, KeyCode.None);
        keyDict[KeyAction.CARGO_toggle_flip] = KeyBinding.Get(KeyAction.CARGO_toggle_flip, KeyCode.F4);
        keyDict[KeyAction.CARGO_toggle_flipAlt] = KeyBinding.Get(KeyAction.CARGO_toggle_flipAlt, KeyCode.None);
        keyDict[KeyAction.QS_toggle_flip] = KeyBinding.Get(KeyAction.QS_toggle_flip, KeyCode.F5);
        keyDict[KeyAction.QS_toggle_flipAlt] = KeyBinding.Get(KeyAction.QS_toggle_flipAlt, KeyCode.None);
        keyDict[KeyAction.SelectAllCrew] = KeyBinding.Get(KeyAction.SelectAllCrew, KeyCode.E);
        keyDict[KeyAction.SelectAllCrewAlt] = KeyBinding.Get(KeyAction.SelectAllCrewAlt, KeyCode.None);
        // The crew and order actions default to letter keys: Move M, PowerToggle K, CrewRepair R,
        // CrewOperate O.
        keyDict[KeyAction.Move] = KeyBinding.Get(KeyAction.Move, KeyCode.M);
        keyDict[KeyAction.MoveAlt] = KeyBinding.Get(KeyAction.MoveAlt, KeyCode.None);
        keyDict[KeyAction.PowerToggle] = KeyBinding.Get(KeyAction.PowerToggle, KeyCode.K);
        keyDict[KeyAction.PowerToggleAlt] = KeyBinding.Get(KeyAction.PowerToggleAlt, KeyCode.None);
        keyDict[KeyAction.CrewRepair] = KeyBinding.Get(KeyAction.CrewRepair, KeyCode.R);
        keyDict[KeyAction.CrewRepairAlt] = KeyBinding.Get(KeyAction.CrewRepairAlt, KeyCode.None);
        keyDict[KeyAction.CrewOperate] = KeyBinding.Get(KeyAction.CrewOperate, KeyCode.O);
        keyDict[KeyAction.CrewOperateAlt] = KeyBinding.Get(KeyAction.CrewOperateAlt, KeyCode.None);
        // CrewFightFire and ModuleStop both default to Z, so with defaults a Z press satisfies
        // queries for either action in the same frame.
        keyDict[KeyAction.CrewFightFire] = KeyBinding.Get(KeyAction.CrewFightFire, KeyCode.Z);
        keyDict[KeyAction.CrewFightFireAlt] = KeyBinding.Get(KeyAction.CrewFightFireAlt, KeyCode.None);
        // Attack and ModuleAction both default to X, the same sharing as Z above.
        keyDict[KeyAction.Attack] = KeyBinding.Get(KeyAction.Attack, KeyCode.X);
        keyDict[KeyAction.AttackAlt] = KeyBinding.Get(KeyAction.AttackAlt, KeyCode.None);
        keyDict[KeyAction.ModuleStop] = KeyBinding.Get(KeyAction.ModuleStop, KeyCode.Z);
        keyDict[KeyAction.ModuleStopAlt] = KeyBinding.Get(KeyAction.ModuleStopAlt, KeyCode.None);
        // TimeToggle defaults to Space with no alternative.
        keyDict[KeyAction.TimeToggle] = KeyBinding.Get(KeyAction.TimeToggle, KeyCode.Space);
        keyDict[KeyAction.TimeToggleAlt] = KeyBinding.Get(KeyAction.TimeToggleAlt, KeyCode.None);
        keyDict[KeyAction.Submit] = KeyBinding.Get(KeyAction.Submit, KeyCode.Return);
        // SubmitAlt defaults to KeypadEnter, so with defaults Submit answers to either Enter key.
        keyDict[KeyAction.SubmitAlt] = KeyBinding.Get(KeyAction.SubmitAlt, KeyCode.KeypadEnter);
        // Cancel does not go through KeyBinding.Get. It is always Escape here, whatever is stored
        // for it, and only UpdateDictionary can change it until the next call to this method.
        // CancelAlt on the next line is still read through KeyBinding.Get.
        keyDict[KeyAction.Cancel] = KeyCode.Escape;
        keyDict[KeyAction.CancelAlt] = KeyBinding.Get(KeyAction.CancelAlt, KeyCode.None);
        keyDict[KeyAction.ModuleAction] = KeyBinding.Get(KeyAction.ModuleAction, KeyCode.X);
        keyDict[KeyAction.ModuleActionAlt] = KeyBinding.Get(KeyAction.ModuleActionAlt, KeyCode.None);
        // The module store, scrap and overcharge actions, and SelectSlotKey below, default to None
        // in both slots. Until a binding is stored for them, every query on them resolves to
        // KeyCode.None.
        keyDict[KeyAction.ModuleStore] = KeyBinding.Get(KeyAction.ModuleStore, KeyCode.None);
        keyDict[KeyAction.ModuleStoreAlt] = KeyBinding.Get(KeyAction.ModuleStoreAlt, KeyCode.None);
        keyDict[KeyAction.ModuleScrap] = KeyBinding.Get(KeyAction.ModuleScrap, KeyCode.None);
        keyDict[KeyAction.ModuleScrapAlt] = KeyBinding.Get(KeyAction.ModuleScrapAlt, KeyCode.None);
        keyDict[KeyAction.ModuleOvercharge] = KeyBinding.Get(KeyAction.ModuleOvercharge, KeyCode.None);
        keyDict[KeyAction.ModuleOverchargeAlt] = KeyBinding.Get(KeyAction.ModuleOverchargeAlt, KeyCode.None);
        keyDict[KeyAction.SelectSlotKey] = KeyBinding.Get(KeyAction.SelectSlotKey, KeyCode.None);
        keyDict[KeyAction.SelectSlotKeyAlt] = KeyBinding.Get(KeyAction.SelectSlotKeyAlt, KeyCode.None);
        // SelectOnlyModulesModifier defaults to LeftAlt with RightAlt as its alternative, so a
        // two-action GetKey check on the pair is true while either Alt is held.
        keyDict[KeyAction.SelectOnlyModulesModifier] = KeyBinding.Get(KeyAction.SelectOnlyModulesModifier, KeyCode.LeftAlt);
        keyDict[KeyAction.SelectOnlyModulesModifierAlt] = KeyBinding.Get(KeyAction.SelectOnlyModulesModifierAlt, KeyCode.RightAlt);
        // TakeScreenshot defaults to F12.
        keyDict[KeyAction.TakeScreenshot] = KeyBinding.Get(KeyAction.TakeScreenshot, KeyCode.F12);
        keyDict[KeyAction.TakeScreenshotAlt] = KeyBinding.Get(KeyAction.TakeScreenshotAlt, KeyCode.None);
        // Quick-select slots 1 to 9 default to the matching top-row digit, with the keypad digit
        // as the alternative.
        keyDict[KeyAction.QuickSelect1] = KeyBinding.Get(KeyAction.QuickSelect1, KeyCode.Alpha1);
        keyDict[KeyAction.QuickSelect1alt] = KeyBinding.Get(KeyAction.QuickSelect1alt, KeyCode.Keypad1);
        keyDict[KeyAction.QuickSelect2] = KeyBinding.Get(KeyAction.QuickSelect2, KeyCode.Alpha2);
        keyDict[KeyAction.QuickSelect2alt] = KeyBinding.Get(KeyAction.QuickSelect2alt, KeyCode.Keypad2);
        keyDict[KeyAction.QuickSelect3] = KeyBinding.Get(KeyAction.QuickSelect3, KeyCode.Alpha3);
        keyDict[KeyAction.QuickSelect3alt] = KeyBinding.Get(KeyAction.QuickSelect3alt, KeyCode.Keypad3);
        keyDict[KeyAction.QuickSelect4] = KeyBinding.Get(KeyAction.QuickSelect4, KeyCode.Alpha4);
        keyDict[KeyAction.QuickSelect4alt] = KeyBinding.Get(KeyAction.QuickSelect4alt, KeyCode.Keypad4);
        keyDict[KeyAction.QuickSelect5] = KeyBinding.Get(KeyAction.QuickSelect5, KeyCode.Alpha5);
        keyDict[KeyAction.QuickSelect5alt] = KeyBinding.Get(KeyAction.QuickSelect5alt, KeyCode.Keypad5);
        keyDict[KeyAction.QuickSelect6] = KeyBinding.Get(KeyAction.QuickSelect6, KeyCode.Alpha6);
        keyDict[KeyAction.QuickSelect6alt] = KeyBinding.Get(KeyAction.QuickSelect6alt, KeyCode.Keypad6);
        keyDict[KeyAction.QuickSelect7] = KeyBinding.Get(KeyAction.QuickSelect7, KeyCode.Alpha7);
        keyDict[KeyAction.QuickSelect7alt] = KeyBinding.Get(KeyAction.QuickSelect7alt, KeyCode.Keypad7);
        keyDict[KeyAction.QuickSelect8] = KeyBinding.Get(KeyAction.QuickSelect8, KeyCode.Alpha8);
        keyDict[KeyAction.QuickSelect8alt] = KeyBinding.Get(KeyAction.QuickSelect8alt, KeyCode.Keypad8);
        keyDict[KeyAction.QuickSelect9] = KeyBinding.Get(KeyAction.QuickSelect9, KeyCode.Alpha9);
        keyDict[KeyAction.QuickSelect9alt] = KeyBinding.Get(KeyAction.QuickSelect9alt, KeyCode.Keypad9);
        // Slot 10 wraps to the zero keys: Alpha0 and Keypad0.
        keyDict[KeyAction.QuickSelect10] = KeyBinding.Get(KeyAction.QuickSelect10, KeyCode.Alpha0);
        keyDict[KeyAction.QuickSelect10alt] = KeyBinding.Get(KeyAction.QuickSelect10alt, KeyCode.Keypad0);
        // Slots 11 to 16 have no default key in either slot.
        keyDict[KeyAction.QuickSelect11] = KeyBinding.Get(KeyAction.QuickSelect11, KeyCode.None);
        keyDict[KeyAction.QuickSelect11alt] = KeyBinding.Get(KeyAction.QuickSelect11alt, KeyCode.None);
        keyDict[KeyAction.QuickSelect12] = KeyBinding.Get(KeyAction.QuickSelect12, KeyCode.None);
        keyDict[KeyAction.QuickSelect12alt] = KeyBinding.Get(KeyAction.QuickSelect12alt, KeyCode.None);
        keyDict[KeyAction.QuickSelect13] = KeyBinding.Get(KeyAction.QuickSelect13, KeyCode.None);
        keyDict[KeyAction.QuickSelect13alt] = KeyBinding.Get(KeyAction.QuickSelect13alt, KeyCode.None);
        keyDict[KeyAction.QuickSelect14] = KeyBinding.Get(KeyAction.QuickSelect14, KeyCode.None);
        keyDict[KeyAction.QuickSelect14alt] = KeyBinding.Get(KeyAction.QuickSelect14alt, KeyCode.None);
        keyDict[KeyAction.QuickSelect15] = KeyBinding.Get(KeyAction.QuickSelect15, KeyCode.None);
        keyDict[KeyAction.QuickSelect15alt] = KeyBinding.Get(KeyAction.QuickSelect15alt, KeyCode.None);
        keyDict[KeyAction.QuickSelect16] = KeyBinding.Get(KeyAction.QuickSelect16, KeyCode.None);
        keyDict[KeyAction.QuickSelect16alt] = KeyBinding.Get(KeyAction.QuickSelect16alt, KeyCode.None);
        // Zoom defaults to the keypad plus and minus keys, with no alternatives.
        keyDict[KeyAction.ZoomIn] = KeyBinding.Get(KeyAction.ZoomIn, KeyCode.KeypadPlus);
        keyDict[KeyAction.ZoomInAlt] = KeyBinding.Get(KeyAction.ZoomInAlt, KeyCode.None);
        keyDict[KeyAction.ZoomOut] = KeyBinding.Get(KeyAction.ZoomOut, KeyCode.KeypadMinus);
        keyDict[KeyAction.ZoomOutAlt] = KeyBinding.Get(KeyAction.ZoomOutAlt, KeyCode.None);
        // WeaponHold and WeaponHoldAlt default to None, so weapon hold has no key until one is
        // stored.
        keyDict[KeyAction.WeaponHold] = KeyBinding.Get(KeyAction.WeaponHold, KeyCode.None);
        keyDict[KeyAction.WeaponHoldAlt] = KeyBinding.Get(KeyAction.WeaponHoldAlt, KeyCode.None);
    }

    /// <summary>
    /// Writes the default code for every action through KeyBinding.Set, then rereads everything so
    /// the dictionary matches. Any entry added only through UpdateDictionary for an action not
    /// listed here or in ReadKeyBindings is not touched. The list of actions and codes mirrors
    /// ReadKeyBindings one for one.
    /// </summary>
    public static void ResetKeyBindings()
    {
        // Same defaults as ReadKeyBindings, in the same order, starting with the pan keys on W, S,
        // A and D.
        KeyBinding.Set(KeyAction.PanUp, KeyCode.W);
        KeyBinding.Set(KeyAction.PanUpAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.PanDown, KeyCode.S);
        KeyBinding.Set(KeyAction.PanDownAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.PanLeft, KeyCode.A);
        KeyBinding.Set(KeyAction.PanLeftAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.PanRight, KeyCode.D);
        KeyBinding.Set(KeyAction.PanRightAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.Help, KeyCode.F1);
        KeyBinding.Set(KeyAction.HelpAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.WARP_toggle_flip, KeyCode.F6);
        // Q is written as WARP_toggle_flipAlt, matching the only non-None alternative default
        // among the panel toggles in ReadKeyBindings.
        KeyBinding.Set(KeyAction.WARP_toggle_flipAlt, KeyCode.Q);
        KeyBinding.Set(KeyAction.SHIP_toggle_flip, KeyCode.Tab);
        KeyBinding.Set(KeyAction.SHIP_toggle_flipAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.SHIP_open, KeyCode.F8);
        KeyBinding.Set(KeyAction.SHIP_openAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.STARMAP_open, KeyCode.F7);
        KeyBinding.Set(KeyAction.STARMAP_openAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.LOG_extend, KeyCode.F9);
        KeyBinding.Set(KeyAction.LOG_extendAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.SOS_toggle_flip, KeyCode.F2);
        KeyBinding.Set(KeyAction.SOS_toggle_flipAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.STATS_toggle_flip, KeyCode.F3);
        KeyBinding.Set(KeyAction.STATS_toggle_flipAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.EXTERIOR_toggle_flip, KeyCode.F11);
        KeyBinding.Set(KeyAction.EXTERIOR_toggle_flipAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.POWER_toggle_flip, KeyCode.V);
        KeyBinding.Set(KeyAction.POWER_toggle_flipAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.CARGO_toggle_flip, KeyCode.F4);
        KeyBinding.Set(KeyAction.CARGO_toggle_flipAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.QS_toggle_flip, KeyCode.F5);
        KeyBinding.Set(KeyAction.QS_toggle_flipAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.SelectAllCrew, KeyCode.E);
        KeyBinding.Set(KeyAction.SelectAllCrewAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.Move, KeyCode.M);
        KeyBinding.Set(KeyAction.MoveAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.PowerToggle, KeyCode.K);
        KeyBinding.Set(KeyAction.PowerToggleAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.CrewRepair, KeyCode.R);
        KeyBinding.Set(KeyAction.CrewRepairAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.CrewOperate, KeyCode.O);
        KeyBinding.Set(KeyAction.CrewOperateAlt, KeyCode.None);
        // Z is again written for both CrewFightFire and ModuleStop, and X below for both Attack
        // and ModuleAction, so a reset restores those shared keys.
        KeyBinding.Set(KeyAction.CrewFightFire, KeyCode.Z);
        KeyBinding.Set(KeyAction.CrewFightFireAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.Attack, KeyCode.X);
        KeyBinding.Set(KeyAction.AttackAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleStop, KeyCode.Z);
        KeyBinding.Set(KeyAction.ModuleStopAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.TimeToggle, KeyCode.Space);
        KeyBinding.Set(KeyAction.TimeToggleAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.Submit, KeyCode.Return);
        KeyBinding.Set(KeyAction.SubmitAlt, KeyCode.KeypadEnter);
        // Escape is stored for Cancel here even though ReadKeyBindings does not read it back and
        // assigns Escape directly.
        KeyBinding.Set(KeyAction.Cancel, KeyCode.Escape);
        KeyBinding.Set(KeyAction.CancelAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleAction, KeyCode.X);
        KeyBinding.Set(KeyAction.ModuleActionAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleStore, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleStoreAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleScrap, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleScrapAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleOvercharge, KeyCode.None);
        KeyBinding.Set(KeyAction.ModuleOverchargeAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.SelectSlotKey, KeyCode.None);
        KeyBinding.Set(KeyAction.SelectSlotKeyAlt, KeyCode.None);
        // The Alt modifier pair is restored to LeftAlt and RightAlt.
        KeyBinding.Set(KeyAction.SelectOnlyModulesModifier, KeyCode.LeftAlt);
        KeyBinding.Set(KeyAction.SelectOnlyModulesModifierAlt, KeyCode.RightAlt);
        KeyBinding.Set(KeyAction.TakeScreenshot, KeyCode.F12);
        KeyBinding.Set(KeyAction.TakeScreenshotAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect1, KeyCode.Alpha1);
        KeyBinding.Set(KeyAction.QuickSelect1alt, KeyCode.Keypad1);
        KeyBinding.Set(KeyAction.QuickSelect2, KeyCode.Alpha2);
        KeyBinding.Set(KeyAction.QuickSelect2alt, KeyCode.Keypad2);
        KeyBinding.Set(KeyAction.QuickSelect3, KeyCode.Alpha3);
        KeyBinding.Set(KeyAction.QuickSelect3alt, KeyCode.Keypad3);
        KeyBinding.Set(KeyAction.QuickSelect4, KeyCode.Alpha4);
        KeyBinding.Set(KeyAction.QuickSelect4alt, KeyCode.Keypad4);
        KeyBinding.Set(KeyAction.QuickSelect5, KeyCode.Alpha5);
        KeyBinding.Set(KeyAction.QuickSelect5alt, KeyCode.Keypad5);
        KeyBinding.Set(KeyAction.QuickSelect6, KeyCode.Alpha6);
        KeyBinding.Set(KeyAction.QuickSelect6alt, KeyCode.Keypad6);
        KeyBinding.Set(KeyAction.QuickSelect7, KeyCode.Alpha7);
        KeyBinding.Set(KeyAction.QuickSelect7alt, KeyCode.Keypad7);
        KeyBinding.Set(KeyAction.QuickSelect8, KeyCode.Alpha8);
        KeyBinding.Set(KeyAction.QuickSelect8alt, KeyCode.Keypad8);
        KeyBinding.Set(KeyAction.QuickSelect9, KeyCode.Alpha9);
        KeyBinding.Set(KeyAction.QuickSelect9alt, KeyCode.Keypad9);
        // QuickSelect10 is reset to Alpha0 and Keypad0, matching the zero keys used by
        // ReadKeyBindings.
        KeyBinding.Set(KeyAction.QuickSelect10, KeyCode.Alpha0);
        KeyBinding.Set(KeyAction.QuickSelect10alt, KeyCode.Keypad0);
        KeyBinding.Set(KeyAction.QuickSelect11, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect11alt, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect12, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect12alt, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect13, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect13alt, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect14, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect14alt, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect15, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect15alt, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect16, KeyCode.None);
        KeyBinding.Set(KeyAction.QuickSelect16alt, KeyCode.None);
        KeyBinding.Set(KeyAction.ZoomIn, KeyCode.KeypadPlus);
        KeyBinding.Set(KeyAction.ZoomInAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.ZoomOut, KeyCode.KeypadMinus);
        KeyBinding.Set(KeyAction.ZoomOutAlt, KeyCode.None);
        KeyBinding.Set(KeyAction.WeaponHold, KeyCode.None);
        KeyBinding.Set(KeyAction.WeaponHoldAlt, KeyCode.None);

        // KeyBinding.Set does not update keyDict in the shown code. Without this call, queries
        // would keep answering with the codes loaded before the reset until the next
        // ReadKeyBindings.
        ReadKeyBindings();
    }
}
