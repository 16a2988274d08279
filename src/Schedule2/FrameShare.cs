/*
 * Samples the mouse once per frame and shares the result, converting the screen position to GUI
 * coordinates with the origin at the top left. It reads the legacy Input API first. Once that
 * throws, it switches to the Input System package for the rest of the session.
 */
using UnityEngine;

namespace Schedule2;

internal static class FrameShare
{
    private static int _frame = -1;
    private static Vector2 _mouse;
    private static bool _down;
    private static bool _legacyBroken;

    public static void Mouse(out Vector2 guiMouse, out bool leftDown)
    {
        int f = Time.frameCount;
        if (f != _frame)
        {
            _frame = f;
            Vector2 scr = Vector2.zero;
            bool got = false, down = false;
            if (!_legacyBroken)
            {
                try { scr = Input.mousePosition; down = Input.GetMouseButtonDown(0); got = true; }
                catch { _legacyBroken = true; }
            }
            if (!got)
            {
                try
                {
                    var m = UnityEngine.InputSystem.Mouse.current;
                    if (m != null) { scr = m.position.ReadValue(); down = m.leftButton.wasPressedThisFrame; }
                }
                catch { }
            }
            // Flips y: with Screen.height 1080, a screen y of 100 becomes GUI y 980.
            _mouse = new Vector2(scr.x, Screen.height - scr.y);
            _down = down;
        }
        guiMouse = _mouse;
        leftDown = _down;
    }
}
