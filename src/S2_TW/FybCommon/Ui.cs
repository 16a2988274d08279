/*
 * Immediate-mode drawing helpers for Unity's OnGUI. Capture must run once a frame before any
 * Hover, Click or Button, because every hit test reads the position and click it stored. Fill
 * draws flat colour through cached one-colour textures. Frame builds outlines from four fills.
 * Text shrinks its font until the label fits. Button combines all of these. GUIStyle objects are
 * shared through caches, so any font size changed while drawing is set back before returning.
 */
using MelonLoader;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Product;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vehicles;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.Police.Behaviours;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.EntityFramework;
using Il2CppScheduleOne.Quests.Flows;
using Il2CppScheduleOne.Vehicles.Modification;
using Il2CppFishNet.Object;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Managing;
using Il2CppScheduleOne.Audio;
using Il2CppScheduleOne.Building;

namespace S2_TW.FybCommon;

internal static class Ui
{
    /// <summary>
    /// Styles is keyed by the packed size, anchor, bold and wrap key built in Text. Solid is keyed
    /// by the colour's four channels packed as bytes.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<int, GUIStyle> Styles = new System.Collections.Generic.Dictionary<int, GUIStyle>();
    static readonly System.Collections.Generic.Dictionary<int, GUIStyle> Solid  = new System.Collections.Generic.Dictionary<int, GUIStyle>();

    static Vector2 _mouse;
    static bool _click;
    /// <summary>
    /// The frame the last click arrived on, so Capture can drop an unused click after one more
    /// frame.
    /// </summary>
    static int _clickFrame;

    // Read the mouse position, and whether it clicked, once a frame. Every hit
    // test is made against this one position.
    public static void Capture()
    {
        Schedule2.FrameShare.Mouse(out _mouse, out bool clicked);
        if (clicked)
        {
            _click = true;
            _clickFrame = Time.frameCount;
            return;
        }
        // A click is dropped once it is more than a frame old
        if (_click && Time.frameCount - _clickFrame > 1) _click = false;
    }

    public static bool Hover(Rect r) => r.Contains(_mouse);

    /// <summary>
    /// The click is consumed on the first hit, so when rects overlap only the first one tested in a
    /// frame reports it.
    /// </summary>
    public static bool Click(Rect r)
    {
        if (!_click || !r.Contains(_mouse)) return false;
        _click = false;
        return true;
    }

    // A flat, single colour.
    static GUIStyle SolidStyle(Color c)
    {
        // Each channel is clamped to 0..1 and rounded to a byte. For example, 0.45 × 255 + 0.5 =
        // 115.25 gives 115.
        int ri = (int)(Math.Clamp(c.r, 0f, 1f) * 255f + 0.5f);
        int gi = (int)(Math.Clamp(c.g, 0f, 1f) * 255f + 0.5f);
        int bi = (int)(Math.Clamp(c.b, 0f, 1f) * 255f + 0.5f);
        int ai = (int)(Math.Clamp(c.a, 0f, 1f) * 255f + 0.5f);
        // Colours that round to the same four bytes share one style. Red sits in the top byte, so
        // the key may be negative, which is harmless for a dictionary key.
        int key = (ri << 24) | (gi << 16) | (bi << 8) | ai;

        // A cached style is reused only while its texture still exists; otherwise it is rebuilt
        // and replaces the entry.
        if (Solid.TryGetValue(key, out GUIStyle cached) && cached != null && cached.normal.background != null)
            return cached;

        // Past 600 colours the whole cache is dropped and every texture in it destroyed, rather
        // than evicting entries one by one.
        if (Solid.Count > 600)
        {
            foreach (GUIStyle st in Solid.Values)
                if (st != null && st.normal.background != null) UnityEngine.Object.Destroy(st.normal.background);
            Solid.Clear();
        }

        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        Color32 col32 = new Color32((byte)ri, (byte)gi, (byte)bi, (byte)ai);
        tex.SetPixels32(new Il2CppStructArray<Color32>(new Color32[] { col32, col32, col32, col32 }));
        tex.Apply();
        // Keeps Unity's unused-asset sweep from unloading the texture; it is only destroyed by the
        // purge above.
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;

        GUIStyle style = new GUIStyle();
        style.normal.background = tex;
        style.border = new RectOffset(0, 0, 0, 0);
        style.padding = new RectOffset(0, 0, 0, 0);
        style.margin = new RectOffset(0, 0, 0, 0);
        Solid[key] = style;
        return style;
    }

    public static void Fill(Rect r, Color c)
    {
        // Nearly transparent fills draw nothing.
        if (c.a <= 0.003f) return;
        GUI.Label(r, "", SolidStyle(c));
    }

    /// <summary>
    /// The four strips of thickness t lie inside r, and they overlap at the corners.
    /// </summary>
    public static void Frame(Rect r, Color c, float t = 2f)
    {
        Fill(new Rect(r.x, r.y, r.width, t), c);
        Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
        Fill(new Rect(r.x, r.y, t, r.height), c);
        Fill(new Rect(r.xMax - t, r.y, t, r.height), c);
    }

    // The largest font size, down to a little over half the asked size, at which the label
    // fits its rect. Results are cached by text, size, rect and style.
    static readonly Dictionary<string, int> FitCache = new Dictionary<string, int>();

    static int FitSize(Rect r, string text, GUIStyle style, int size)
    {
        // Tiny rects, empty text and sizes of 9 or below skip fitting and keep the asked size.
        if (string.IsNullOrEmpty(text) || r.width <= 4f || r.height <= 4f || size <= 9) return size;
        string key = text + "\x1" + size + "\x1" + (int)r.width + "\x1" + (int)r.height + "\x1"
                   + (style.wordWrap ? 1 : 0) + ((int)style.fontStyle);
        if (FitCache.TryGetValue(key, out int cached)) return cached;
        int keep = size;
        try
        {
            GUIContent content = new GUIContent(text);
            // The floor is max(9, size × 0.55). For size 20 the floor is 11: sizes 20 down to 12
            // are tried, and if none fits the loop exits at 11 without testing it.
            for (int s = Math.Max(9, (int)(size * 0.55f)); keep > s; keep--)
            {
                style.fontSize = keep;
                bool ok;
                if (!style.wordWrap)
                {
                    ok = style.CalcSize(content).x <= r.width + 2f;
                }
                else
                {
                    // Too tall at this size, so the loop moves on to the next smaller size.
                    if (style.CalcHeight(content, r.width) > r.height + 2f) continue;
                    // Text with spaces wraps, so fitting the height is enough; a single word
                    // has to fit the width as well.
                    if (text.IndexOf(' ') >= 0) break;
                    ok = style.CalcSize(content).x <= r.width + 2f;
                }
                if (ok) break;
            }
        }
        catch
        {
            keep = size;
        }
        // The style is shared through the Styles cache, so its size is restored whatever was
        // tried.
        style.fontSize = size;
        // The cache is cleared wholesale past 3000 entries.
        if (FitCache.Count > 3000) FitCache.Clear();
        FitCache[key] = keep;
        return keep;
    }

    public static void Text(Rect r, string s, int size, Color c,
        TextAnchor a = TextAnchor.MiddleCenter, bool bold = true, bool wrap = true)
    {
        // Anchor values run 0 to 8, so anchor × 4 + 3 stays below 64. Each size, anchor, bold and
        // wrap combination therefore gets its own key.
        int key = size * 64 + (int)a * 4 + (bold ? 2 : 0) + (wrap ? 1 : 0);
        if (!Styles.TryGetValue(key, out GUIStyle st) || st == null)
        {
            st = new GUIStyle(GUI.skin.label)
            {
                fontSize = size,
                alignment = a,
                fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                wordWrap = wrap
            };
            Styles[key] = st;
        }
        // The colour is set on every call because one style serves every colour.
        st.normal.textColor = c;
        string text = s ?? "";
        st.fontSize = FitSize(r, text, st, size);
        GUI.Label(r, text, st);
        st.fontSize = size;
    }

    public static bool Button(Rect r, string label, bool enabled = true, bool selected = false, int size = 17)
    {
        // A disabled button never highlights, and because of the short-circuit on return it never
        // consumes a click either.
        bool hot = enabled && Hover(r);
        Color back = !enabled ? new Color(0.13f, 0.13f, 0.14f, 0.9f)
            : selected ? new Color(0.45f, 0.83f, 0.38f, 0.97f)
            : hot ? new Color(0.27f, 0.27f, 0.30f, 0.97f)
            : new Color(0.15f, 0.15f, 0.17f, 0.95f);
        Fill(r, back);
        Frame(r, enabled ? new Color(1, 1, 1, hot ? 0.30f : 0.12f) : new Color(1, 1, 1, 0.06f), 1f);
        Text(r, label, size,
            !enabled ? new Color(0.50f, 0.50f, 0.55f) : selected ? Color.black : Color.white);
        return enabled && Click(r);
    }
}
