/*
 * Caches the camera position once per frame so every caller in that frame shares one lookup. It
 * prefers the player camera, falls back to the main camera, and returns false when neither exists.
 */
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;

namespace Schedule2;

internal static class CamSnap
{
    private static int _frame = -1;
    private static bool _ok;
    private static Vector3 _p;

    public static bool Pos(out Vector3 p)
    {
        if (_frame != Time.frameCount)
        {
            _frame = Time.frameCount; _ok = false;
            try
            {
                var pc = PlayerSingleton<PlayerCamera>.Instance;
                Transform tr = (pc != null && pc.Camera != null) ? pc.Camera.transform : (Camera.main != null ? Camera.main.transform : null);
                if (tr != null) { _p = tr.position; _ok = true; }
            }
            catch { }
        }
        // On failure p still holds the last good position, so callers must check the return value.
        p = _p;
        return _ok;
    }
}
