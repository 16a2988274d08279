/*
 * Draws the turf blocks over a copy of the game's phone map inside a clipped panel. Build runs
 * once, on the first Fill. It copies the game's map picture and pin frame into a scaled "TownMap"
 * rectangle. Fill is called repeatedly: it converts each block centre and the local player into
 * that rectangle's frame, then zooms and centres the map on the blocks' spread. Markers sit in a
 * separate unscaled layer that uses the same transform, and a zero-size probe inside the copied
 * pin frame converts world positions through the game's own map utility.
 */
using System.Collections.Generic;
using S1API.UI;
using UnityEngine;
using UnityEngine.UI;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.UI.Phone.Map;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.DevUtilities;

namespace FortifyTurfWars;

/// <summary>
/// Puts the turf on the game's own phone map, with the phone's own picture under it.
/// </summary>
sealed class TurfMap
{
    /// <summary>
    /// One slot per block, in the order of Turf.Blocks: a translucent area disc, a solid centre
    /// disc, a name label, and a warning ring with its "!" text. Build makes six, so blocks past
    /// the sixth get no marker.
    /// </summary>
    readonly List<(Image Area, Image Dot, Text Label, Image Ring, Text RingWord)> _blocks = new();
    readonly RectTransform _view;

    /// <summary>
    /// Fill scales _map to zoom. _probe sits inside it and is moved to read map positions. _pins is
    /// a child of the view, not of _map, so markers keep their pixel size at any zoom.
    /// </summary>
    RectTransform _map, _probe, _pins;
    Image _me;
    Text _legend;
    bool _built, _logged;
    /// <summary>
    /// Shared by every instance and created once, by CircleSprite.
    /// </summary>
    static Sprite _circle;

    public GameObject Root => _view.gameObject;

    /// <summary>
    /// The view stretches across the parent less 12 px on each side and hangs from the parent's top
    /// edge at the given offset. The RectMask2D clips the zoomed map to it.
    /// </summary>
    public TurfMap(Transform parent, float top, float height)
    {
        var root = new GameObject("TurfMapView");
        root.transform.SetParent(parent, false);
        _view = root.AddComponent<RectTransform>();
        _view.anchorMin = new Vector2(0f, 1f);
        _view.anchorMax = new Vector2(1f, 1f);
        _view.pivot = new Vector2(0.5f, 1f);
        _view.sizeDelta = new Vector2(-24f, height);
        _view.anchoredPosition = new Vector2(0f, top);
        root.AddComponent<Image>().color = new Color(0.10f, 0.12f, 0.14f);
        root.AddComponent<RectMask2D>();
    }

    void Build()
    {
        // Set before any work, so a Build that throws partway is not retried on later Fill calls.
        _built = true;

        MapApp app = null;
        try
        {
            // FindObjectsOfTypeAll also returns inactive objects, so the map app is found even
            // when the phone is closed. The first one with a content rectangle is used, and a
            // throw leaves app null.
            foreach (var m in Resources.FindObjectsOfTypeAll<MapApp>())
            {
                if (m != null && m.ContentRect != null) { app = m; break; }
            }
        }
        catch { }

        // One world, fitted to the MAP's rectangle so nothing is clipped and every block shows at
        // once. The picture is drawn to the SAME world - stretched over the same rectangle - so it
        // can't drift off the blocks.
        var townMap = new GameObject("TownMap");
        townMap.transform.SetParent(_view, false);
        _map = townMap.AddComponent<RectTransform>();
        _map.pivot = _map.anchorMin = _map.anchorMax = new Vector2(0.5f, 0.5f);
        var area = new Vector2(1000f, 1000f);
        try { if (app != null) area = app.ContentRect.rect.size; } catch { }
        // A size under 10 px on either side, such as one read before the game laid out its map, is
        // replaced by 1000 × 1000.
        if (area.x < 10f || area.y < 10f) area = new Vector2(1000f, 1000f);
        _map.sizeDelta = area;

        try
        {
            var shot = app?.BackgroundImage;
            var picture = new GameObject("Picture");
            picture.transform.SetParent(_map, false);
            var image = picture.AddComponent<Image>();
            // Prefers the main map sprite, then whatever the background image shows. With no app
            // both are null and the image is a plain tinted rectangle.
            image.sprite = app?.MainMapSprite ?? shot?.sprite;
            image.color = new Color(0.8f, 0.8f, 0.85f);
            // The game's own placement, so the game draws the picture exactly as it does on its map.
            Copy(image.rectTransform, shot != null && shot.transform.parent == app.ContentRect ? shot.rectTransform : null);
        }
        catch { }

        var frame = new GameObject("PinFrame");
        frame.transform.SetParent(_map, false);
        var pf = frame.AddComponent<RectTransform>();
        // The frame copies the game's pin container only when that container sits directly in the
        // content rectangle, so its anchored positions mean the same here. Otherwise the frame
        // fills the town map.
        try { Copy(pf, app?.PoIContainer != null && app.PoIContainer.parent == app.ContentRect ? app.PoIContainer : null); }
        catch { Copy(pf, null); }

        // OnMap writes the game's map position into the probe's anchoredPosition and reads its
        // world position back. The probe must therefore live inside the pin frame for the
        // conversion to match the game's pins.
        var probe = new GameObject("Probe");
        probe.transform.SetParent(pf, false);
        _probe = probe.AddComponent<RectTransform>();
        _probe.pivot = _probe.anchorMin = _probe.anchorMax = new Vector2(0.5f, 0.5f);
        _probe.sizeDelta = Vector2.zero;

        var np = new GameObject("Pins");
        np.transform.SetParent(_view, false);
        _pins = np.AddComponent<RectTransform>();
        _pins.pivot = _pins.anchorMin = _pins.anchorMax = new Vector2(0.5f, 0.5f);
        _pins.sizeDelta = Vector2.zero;

        for (int i = 0; i < 6; i++)
        {
            var a = Circle("Area" + i, 86f, Color.gray);
            var d = Circle("Ring" + i, 22f, Color.white);
            var l = UIFactory.Text("Label" + i, "", _pins, 13, TextAnchor.UpperCenter, FontStyle.Bold);
            l.supportRichText = true;
            l.horizontalOverflow = HorizontalWrapMode.Overflow;
            l.rectTransform.sizeDelta = new Vector2(160f, 40f);
            // A black edge round the words, so the crew colour still reads as land but the names are
            // readable over it.
            try { var o = l.gameObject.AddComponent<Outline>(); o.effectColor = new Color(0f, 0f, 0f, 0.95f); o.effectDistance = new Vector2(1.2f, -1.2f); } catch { }
            // Each slot's parts are created in order, so later blocks' markers draw over earlier
            // ones. The warning ring draws above its own block's disc and label, and Fill places
            // it up and to the right of the dot.
            var ring = Circle("Warn" + i, 30f, new Color(0.95f, 0.15f, 0.10f));
            var exclaim = UIFactory.Text("WarnText" + i, "!", ring.transform, 20, TextAnchor.MiddleCenter, FontStyle.Bold);
            exclaim.rectTransform.anchorMin = Vector2.zero;
            exclaim.rectTransform.anchorMax = Vector2.one;
            exclaim.rectTransform.sizeDelta = Vector2.zero;
            _blocks.Add((a, d, l, ring, exclaim));
        }

        // A 14 px white disc with an 8 px blue disc centred on it, which gives the player marker a
        // white edge.
        _me = Circle("You", 14f, Color.white);
        var you = Circle("YouDot", 8f, new Color(0.10f, 0.60f, 1f));
        you.transform.SetParent(_me.transform, false);
        you.rectTransform.anchoredPosition = Vector2.zero;

        // Anchored to the bottom edge, 22 px tall and raised 4 px. Fill keeps 26 px of view height
        // free for it.
        _legend = UIFactory.Text("Legend", "", _view, 13, TextAnchor.LowerCenter, FontStyle.Normal);
        _legend.supportRichText = true;
        var lr = _legend.rectTransform;
        lr.anchorMin = new Vector2(0f, 0f);
        lr.anchorMax = new Vector2(1f, 0f);
        lr.pivot = new Vector2(0.5f, 0f);
        lr.sizeDelta = new Vector2(0f, 22f);
        lr.anchoredPosition = new Vector2(0f, 4f);
        try { _legend.gameObject.AddComponent<Shadow>().effectColor = Color.black; } catch { }

        if (app == null) TurfCore.Log.Msg("Turf map: the game's map wasn't found, so the turf map has no picture under it.");
    }

    /// <summary>
    /// Copies one RectTransform's layout onto another. A null source makes the target fill its
    /// parent exactly, with no offset.
    /// </summary>
    static void Copy(RectTransform to, RectTransform from)
    {
        if (from == null) { to.anchorMin = Vector2.zero; to.anchorMax = Vector2.one; to.pivot = new Vector2(0.5f, 0.5f); to.sizeDelta = Vector2.zero; to.anchoredPosition = Vector2.zero; return; }
        to.anchorMin = from.anchorMin; to.anchorMax = from.anchorMax; to.pivot = from.pivot; to.sizeDelta = from.sizeDelta;
        to.anchoredPosition = from.anchoredPosition;
        to.localScale = from.localScale; to.localRotation = from.localRotation;
    }

    Image Circle(string name, float size, Color c)
    {
        var img = new GameObject(name).AddComponent<Image>();
        img.transform.SetParent(_pins, false);
        img.sprite = CircleSprite();
        img.color = c;
        // Markers never take clicks, so they don't block whatever lies under the view.
        img.raycastTarget = false;
        img.rectTransform.sizeDelta = new Vector2(size, size);
        return img;
    }

    /// <summary>
    /// Builds a 64 × 64 white disc whose alpha falls from full to zero over the outer eighteenth of
    /// its radius, giving a soft edge about two pixels wide.
    /// </summary>
    static Sprite CircleSprite()
    {
        if (_circle != null) return _circle;
        var px = new Color32[64 * 64];
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 64; x++)
            {
                float dx = x - 32f + 0.5f, dy = y - 32f + 0.5f;
                float r = Mathf.Sqrt(dx * dx + dy * dy) / 32f;
                // r is the distance from the pixel centre, in radii. For example, r = 0.95 gives
                // (0.05 × 18) = 0.9, so alpha is 229. Anything inside about r = 0.944 is fully
                // opaque, and r ≥ 1 is transparent.
                byte a = (byte)(Mathf.Clamp01((1f - r) * 18f) * 255f);
                px[y * 64 + x] = new Color32(255, 255, 255, a);
            }
        var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
        tex.SetPixels32(new Il2CppStructArray<Color32>(px));
        tex.Apply();
        // HideAndDontSave keeps the texture and sprite out of the hierarchy and stops them being
        // unloaded with scenes, so the cached static stays valid.
        tex.hideFlags = HideFlags.HideAndDontSave;
        _circle = Sprite.Create(tex, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f);
        _circle.hideFlags = HideFlags.HideAndDontSave;
        return _circle;
    }

    /// <summary>A point in the world, on the map, in the town map's own frame.</summary>
    Vector2 OnMap(Vector3 world)
    {
        // Without the game's map utility, it falls back to raw world x and z.
        var u = MapPositionUtility.Instance;
        if (u == null) return new Vector2(world.x, world.z);
        _probe.anchoredPosition = u.GetMapPosition(world);
        return _map.InverseTransformPoint(_probe.position);
    }

    public void Fill()
    {
        // Drawing waits until Turf is ready and the view has a real size. Before layout, its rect
        // can be zero, which would give a zero zoom.
        if (!_built) Build();
        if (!Turf.Ready || _map == null) return;
        var r = _view.rect;
        if (r.width < 10f || r.height < 10f) return;

        // Where each block's centre is, in the map's own world. Then one world, fitted to the spread
        // of the blocks plus a margin.
        var at = new List<Vector2>();
        foreach (var b in Turf.Blocks) at.Add(OnMap(b.Centre));

        var lo = new Vector2(float.MaxValue, float.MaxValue);
        var hi = new Vector2(float.MinValue, float.MinValue);
        foreach (var p in at) { lo = Vector2.Min(lo, p); hi = Vector2.Max(hi, p); }
        // Checked after the loop because lo and hi stay at their extremes when there are no
        // blocks.
        if (at.Count == 0) return;

        var me = Player.Local;
        Vector2? mine = null;
        try { if (me != null) mine = OnMap(me.transform.position); } catch { }

        var ext = hi - lo;
        // The margin is 18% of the wider spread plus 40 units, with 1.4 times as much at the top.
        // For example, a 500 × 300 spread gives a margin of 130 and a framed box of 760 × 612. In
        // a 400 × 300 view, the zoom is min(400/760, 274/612) ≈ 0.448, so the height sets the
        // limit.
        float margin = Mathf.Max(ext.x, ext.y) * 0.18f + 40f;
        lo -= new Vector2(margin, margin);
        hi += new Vector2(margin, margin * 1.4f);
        ext = hi - lo;
        // A little of the map's own bottom bar is left for the legend.
        float s = Mathf.Min(r.width / Mathf.Max(ext.x, 1f), (r.height - 26f) / Mathf.Max(ext.y, 1f));

        var centre = (lo + hi) * 0.5f;
        // Maps a point in the town map's frame to the view: taken relative to the framed centre,
        // scaled, and raised 11 px, which is half the height kept for the legend.
        Vector2 ToView(Vector2 p) => (p - centre) * s + new Vector2(0f, 11f);

        _map.localScale = new Vector3(s, s, 1f);
        // _map is pivoted and anchored at its centre, so a local point p lands at anchoredPosition
        // + p × s. That equals ToView(p), which keeps the pins on the picture.
        _map.anchoredPosition = -centre * s + new Vector2(0f, 11f);

        var threat = Turf.Threatened(out bool imminent);
        // True during even whole seconds of unscaled time. An imminent warning is therefore shown
        // for one second and hidden the next, even while the game is paused.
        bool flash = ((int)Time.unscaledTime % 2) == 0;
        for (int i = 0; i < _blocks.Count; i++)
        {
            var t = _blocks[i];
            // at and Turf.Blocks share an order, so slot i, at[i] and Turf.Blocks[i] describe one
            // block. Spare slots hide all four of their parts.
            bool ok = i < Turf.Blocks.Count;
            t.Area.gameObject.SetActive(ok);
            t.Dot.gameObject.SetActive(ok);
            t.Label.gameObject.SetActive(ok);
            if (!ok) { t.Ring.gameObject.SetActive(false); continue; }

            var b = Turf.Blocks[i];
            var c = CrewInfo.Colour(b.Owner);
            var v = ToView(at[i]);

            t.Area.rectTransform.anchoredPosition = v;
            t.Area.color = new Color(c.r, c.g, c.b, 0.38f);

            t.Dot.rectTransform.anchoredPosition = v;
            t.Dot.color = new Color(c.r, c.g, c.b, 1f);

            t.Label.rectTransform.anchoredPosition = v + new Vector2(0f, -16f);
            t.Label.text = b.Name + "\n<size=12>" + CrewInfo.Title(b.Owner) + "</size>";

            bool here = ReferenceEquals(threat, b);
            // Only the block returned by Threatened gets a ring. It is steady orange while the
            // attack is not imminent, and red and blinking once it is.
            t.Ring.gameObject.SetActive(here && (!imminent || flash));
            if (here)
            {
                t.Ring.rectTransform.anchoredPosition = v + new Vector2(24f, 24f);
                t.Ring.color = imminent ? new Color(0.95f, 0.12f, 0.10f) : new Color(1f, 0.55f, 0.10f);
            }
        }

        if (_me != null)
        {
            bool mineIn = mine.HasValue;
            if (mineIn)
            {
                Vector2 v = ToView(mine.Value);
                // Hide rather than pin it to the edge.
                mineIn = Mathf.Abs(v.x) < r.width * 0.5f - 6f && Mathf.Abs(v.y) < r.height * 0.5f - 6f;
                // ToView is measured from the view's centre, so the player dot is shown only when
                // it falls at least 6 px inside the view's edges.
                if (mineIn) _me.rectTransform.anchoredPosition = v;
            }
            _me.gameObject.SetActive(mineIn);
            // Moved last among the pins so it draws over every block marker.
            _me.transform.SetAsLastSibling();
        }

        // Rebuilt on each Fill with brightened crew colours. The player's crew entry uses its
        // current title.
        _legend.text = $"<color=#{Hex(CrewId.Benzies)}>The Benzies</color>     <color=#{Hex(CrewId.LosRojos)}>Los Rojos</color>     <color=#{Hex(CrewId.BlueTide)}>Blue Tide</color>     <color=#{Hex(CrewId.You)}>{CrewInfo.Title(CrewId.You)}</color>     <color=#ff4433>!</color> they're coming";

        // The layout is logged once per instance, on the first Fill that gets this far.
        if (!_logged) { _logged = true; LogLayout(at, s); }
    }

    /// <summary>
    /// Gives legend colours as RGB hex without a leading '#'.
    /// </summary>
    static string Hex(CrewId c) => ColorUtility.ToHtmlStringRGB(Bright(CrewInfo.Colour(c)));

    /// <summary>
    /// Dark colours are lightened more. A colour whose strongest channel is under 0.35 moves 55% of
    /// the way to white; others move 20%. For example, (0.2, 0.1, 0.1) becomes about (0.64, 0.60,
    /// 0.60).
    /// </summary>
    static Color Bright(Color c) => Color.Lerp(c, Color.white, c.maxColorComponent < 0.35f ? 0.55f : 0.20f);

    /// <summary>
    /// Writes each block's map position, the picture size and the zoom to TurfCore's log. Any
    /// exception is swallowed, so logging can't stop the drawing.
    /// </summary>
    void LogLayout(List<Vector2> at, float s)
    {
        try
        {
            var where = new List<string>();
            for (int i = 0; i < at.Count && i < Turf.Blocks.Count; i++)
                where.Add($"{Turf.Blocks[i].Name} ({at[i].x:0},{at[i].y:0})");
            TurfCore.Log.Msg($"Turf map: picture {_map.sizeDelta.x:0}x{_map.sizeDelta.y:0}, zoom {s:0.###}, " +
                             string.Join(", ", where) + ".");
        }
        catch { }
    }
}
