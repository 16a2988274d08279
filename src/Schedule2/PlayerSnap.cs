/*
 * Builds a per-frame list of non-null players from Player.PlayerList and reuses it within the same
 * frame. The same List instance is cleared and refilled, so callers should not keep it across
 * frames.
 */
using UnityEngine;
using Il2CppScheduleOne.PlayerScripts;
using System.Collections.Generic;

namespace Schedule2;

internal static class PlayerSnap
{
    private static readonly List<Player> _list = new();
    private static int _frame = -1;

    public static List<Player> List()
    {
        if (_frame == Time.frameCount) return _list;
        _frame = Time.frameCount; _list.Clear();
        try
        {
            var src = Player.PlayerList;
            int n = src != null ? src.Count : 0;
            for (int i = 0; i < n; i++) { var p = src[i]; if (p != null) _list.Add(p); }
        }
        catch { }
        return _list;
    }
}
