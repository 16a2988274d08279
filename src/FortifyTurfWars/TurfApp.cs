/*
 * Builds a phone screen with six block rows, an optional street map and a standings board, plus a
 * hidden crew page for renaming the crew and picking its colour. OnCreatedUI calls Build, which
 * lays out every control and binds each button handler. If Build throws, the screen is torn down
 * and replaced by a single message. Build itself does not repeat: Fill and FillCrew rewrite text
 * and colours in place. They are driven by the static Tick about once a second, and by Refresh,
 * both reaching the app through _instance, which OnCreated sets. The _view counter picks which of
 * the three views FillInner draws.
 */
using System;
using System.Collections.Generic;
using FortifyTurfWars;
using UnityEngine;
using UnityEngine.UI;
using S1UI = S1API.UI.UIFactory;
using S2Ui = Schedule2.S2Ui;

namespace FortifyTurfWars;

/// <summary>
///     The Turf app on the phone. It lists the blocks and who holds them, swaps the list for a map
///     of the streets or the Rivals board, and opens the crew page, where the crew is renamed and
///     its colour picked.
///
///     Every control here is a game Button asked for through the game's own factory, and each
///     handler is bound once and reads live state when it runs, instead of a fresh handler per
///     pass.
/// </summary>
public sealed class TurfApp : global::S1API.PhoneApp.PhoneApp
{
    /// <summary>
    /// Static, so it is painted once by MakeIcon on the first IconSprite read and reused by every
    /// later instance.
    /// </summary>
    private static Sprite _icon;
    private Text _head;
    /// <summary>
    /// _rows and _edges line up by index, one Text and one band per row; a failed band is stored as
    /// null so index i still names the same row in both.
    /// </summary>
    private readonly List<Text> _rows = new();
    private readonly List<Image> _edges = new();
    private Text _foot;

    private static readonly Color Bg = new(0.93f, 0.93f, 0.94f);
    /// <summary>
    /// Used for the title strip and the Rename button; Ink is the text colour and also marks the
    /// chosen swatch ring.
    /// </summary>
    private static readonly Color Bar = new(0.62f, 0.13f, 0.12f);
    private static readonly Color Ink = new(0.12f, 0.12f, 0.14f);
    /// <summary>
    /// Shown in the heading when the core didn't start or when a fill throws, so it also covers a
    /// screen that built but can't read state.
    /// </summary>
    private const string NotRunning = "Turf Wars isn't running.\n\nIt needs S1API (Bars fork) 3.2.3 or newer. Check MelonLoader/Latest.log for what went wrong.";

    private TurfMap _map;
    private bool _showMap;         // false for the list, true for the picture
    private int _view;             // 0 the list, 1 the map, 2 the standings
    /// <summary>
    /// The Map button's label, rewritten by FillInner to name the view the next press opens.
    /// </summary>
    private Text _mapLabel;

    protected override string AppName => "FortifyTurfWars_Turf";
    protected override string AppTitle => "Turf";
    protected override string IconLabel => "Turf";
    protected override string IconFileName => "FortifyTurfWars_Turf.png";

    protected override Sprite IconSprite =>
        _icon != null ? _icon : _icon = MakeIcon();

    /// <summary>
    ///     Builds the screen. If that fails, the half-built screen is replaced with a plain page
    ///     saying that Turf Wars isn't running.
    /// </summary>
    protected override void OnCreatedUI(GameObject container)
    {
        try { Build(container); }
        catch (Exception e)
        {
            // The log call is wrapped as well, so a missing logger can't stop the fallback page
            // from being built.
            try { TurfCore.Log?.Warning("Turf app: couldn't build its screen (" + e.Message + ")."); } catch { }
            try
            {
                // Half-built would show buttons that do nothing, so start again with the page that
                // says to load a mod that works. Destroying frees the rows and map this pass left
                // behind.
                for (var i = container.transform.childCount - 1; i >= 0; i--)
                    UnityEngine.Object.Destroy(container.transform.GetChild(i).gameObject);
                // Emptying _rows and nulling _foot makes FillInner stop after the heading, so
                // later ticks only write NotRunning and never touch the rows being destroyed.
                _rows.Clear();
                _foot = null;
                var plain = S1UI.Panel("TurfPanel", container.transform, new Color(0.07f, 0.06f, 0.07f));
                _head = S1UI.Text("Head", NotRunning, plain.transform, 16,
                    TextAnchor.UpperCenter, FontStyle.Normal);
                _head.horizontalOverflow = HorizontalWrapMode.Wrap;
                // 30 down, 300 tall, and 10 in from each side (Place takes 20 off the width).
                Place(_head.rectTransform, -30, 300);
            }
            catch { }
        }
    }

    private void Build(GameObject container)
    {
        // Every control below is parented to this panel, so its Bg fill lies under all of them.
        var panel = S1UI.Panel("TurfPanel", container.transform, Bg);

        // A plain red bar that fills the row at the top of the panel.
        try
        {
            // Anchored across the top edge with a top-centre pivot: sizeDelta (0, 54) means full
            // width, 54 tall, flush with the top.
            var barGo = new GameObject("TitleBar");
            barGo.transform.SetParent(panel.transform, false);
            var barRt = barGo.AddComponent<RectTransform>();
            barRt.anchorMin = new Vector2(0, 1);
            barRt.anchorMax = new Vector2(1, 1);
            barRt.pivot = new Vector2(0.5f, 1);
            barRt.sizeDelta = new Vector2(0, 54);
            barRt.anchoredPosition = Vector2.zero;
            barGo.AddComponent<Image>().color = Bar;
        }
        catch { } // a red strip is wanted, not needed
        var title = S1UI.Text("Title", "Turf Wars", panel.transform, 24, TextAnchor.MiddleCenter, FontStyle.Bold);
        title.color = Color.white;
        // The title sits 6 down in a 42-tall band, inside the 54-tall strip.
        Place(title.rectTransform, -6, 42);

        // Three things to see: the list, the streets, and the standings. One button steps
        // through all three.
        var (mapGo, mapBtn, mapLabel) = S2Ui.ButtonWithLabel("MapBtn", "Map", panel.transform, new Color(0.16f, 0.16f, 0.18f), 110f, 32f);
        // Top-left, 12 in and 10 down (see Corner).
        Corner(mapGo.GetComponent<RectTransform>(), right: false);
        _mapLabel = mapLabel;
        // Bound once; the handler reads the live view rather than being built fresh on every Build.
        S2Ui.AddFresh(() => { _view = (_view + 1) % 3; _showMap = _view == 1; Fill(); }, mapBtn.onClick);

        var (crewGo, crewBtn, _) = S2Ui.ButtonWithLabel("CrewBtn", "Your crew", panel.transform, new Color(0.16f, 0.16f, 0.18f), 130f, 32f);
        Corner(crewGo.GetComponent<RectTransform>(), right: true);
        S2Ui.AddFresh(() =>
        {
            // Toggled in place rather than rebuilt. Without the page, this opens the crew-name
            // editor instead.
            try
            {
                // _crewPanel is null only when BuildCrew threw. FillCrew runs after the toggle
                // because it does nothing while the page is hidden.
                if (_crewPanel != null) { _crewPanel.SetActive(!_crewPanel.activeSelf); FillCrew(); }
                else YourCrew.Begin();
            }
            catch (Exception e) { TurfCore.Log.Warning("Crew page: " + e.Message); }
        }, crewBtn.onClick);

        // A heading band 60 down and 22 tall; both FillInner and FillRivals rewrite its text and
        // colour.
        _head = S1UI.Text("Head", "", panel.transform, 15, TextAnchor.UpperCenter, FontStyle.Bold);
        _head.color = Ink;
        Place(_head.rectTransform, -60, 22);

        // Cleared first so a second Build doesn't keep entries from an earlier screen.
        _rows.Clear(); _edges.Clear();
        // Six rows, the same count the heading's "/6" uses.
        for (int i = 0; i < 6; i++)
        {
            var go = new GameObject("Row" + i); go.transform.SetParent(panel.transform, false);
            var r = go.AddComponent<RectTransform>();
            // Stretched to the panel's width, so a long line wraps instead of running off the
            // side of the phone.
            r.anchorMin = new Vector2(0, 1); r.anchorMax = new Vector2(1, 1); r.pivot = new Vector2(0.5f, 1);
            // Each row is 56 tall at -88 - 62i, leaving 6 between rows. Row 0 sits at -88 and row
            // 5 at -398, ending at -454, just above the footer at -462. The -24 width leaves 12 on
            // each side.
            r.sizeDelta = new Vector2(-24, 56); r.anchoredPosition = new Vector2(0, -88 - i * 62);
            go.AddComponent<Image>().color = Color.white;
            // A slim band down the block's left side in its crew's colour, so ownership
            // reads before the name does. It sits outside the Text's own area.
            try
            {
                var eg = new GameObject("Edge"); eg.transform.SetParent(go.transform, false);
                var er = eg.AddComponent<RectTransform>();
                er.anchorMin = new Vector2(0, 0); er.anchorMax = new Vector2(0, 1); er.pivot = new Vector2(0, 0.5f);
                er.sizeDelta = new Vector2(6, 0); er.anchoredPosition = Vector2.zero;
                // Neutral grey until FillInner paints the owner's colour.
                var img = eg.AddComponent<Image>(); img.color = new Color(0.8f, 0.8f, 0.8f);
                _edges.Add(img);
            }
            catch { _edges.Add(null); }
            var t = S1UI.Text("Text", "", go.transform, 16, TextAnchor.MiddleLeft);
            t.color = Ink; t.supportRichText = true; t.horizontalOverflow = HorizontalWrapMode.Wrap;
            var tr = t.rectTransform;
            tr.anchorMin = Vector2.zero; tr.anchorMax = Vector2.one;
            // The text is inset 16 from the left, clearing the 6-wide band, 12 from the right, and
            // 2 top and bottom.
            tr.offsetMin = new Vector2(16, 2); tr.offsetMax = new Vector2(-12, -2);
            _rows.Add(t);
        }
        _foot = S1UI.Text("Foot", "", panel.transform, 14, TextAnchor.UpperCenter);
        _foot.horizontalOverflow = HorizontalWrapMode.Wrap;
        _foot.color = new Color(0.35f, 0.35f, 0.38f);
        // The footer starts 462 down and is 70 tall, below the last row.
        Place(_foot.rectTransform, -462, 70);
        // The street map, under the tabs. It's optional: if it fails to build we keep the list and
        // say so, and the Map button then only steps the list and the standings.
        try { _map = new TurfMap(panel.transform, -84, 366); _map.Root.SetActive(false); }
        catch (Exception e) { _map = null; TurfCore.Log.Warning("Turf map: " + e.Message); }

        // The game's own typeface.
        try { Schedule2.GameUi.UseGameFont(panel); } catch { }

        // The crew page waits until after the game's type has gone over everything, so its own
        // labels don't get reset on the way.
        try { BuildCrew(panel.transform); }
        catch (Exception e) { _crewPanel = null; TurfCore.Log.Warning("Crew page: " + e.Message); }

        // First fill, so the screen isn't blank until the next tick.
        Fill();
    }

    // ------ Crew page ------
    // The crew's name, a button to rename it, and the colour swatches.

    private GameObject _crewPanel;
    private Text _crewName;

    /// <summary>
    /// Builds the crew page as a second panel laid over the list and hides it at the end. The crew
    /// button and Back toggle it, and FillCrew paints it only while it is shown.
    /// </summary>
    private void BuildCrew(Transform parent)
    {
        _crewPanel = S1UI.Panel("CrewPage", parent, Bg);
        var rt = _crewPanel.GetComponent<RectTransform>();
        rt.offsetMax = new Vector2(0, -54);          // keep clear of the red bar

        var head = S1UI.Text("CrewHead", "Your crew", _crewPanel.transform, 20, TextAnchor.MiddleCenter, FontStyle.Bold);
        head.color = Ink;
        Place(head.rectTransform, -14, 30);

        _crewName = S1UI.Text("CrewName", "", _crewPanel.transform, 17, TextAnchor.MiddleCenter, FontStyle.Bold);
        _crewName.color = Ink;
        Place(_crewName.rectTransform, -50, 28);

        // Renaming opens the crew-name editor.
        var (nameGo, nameBtn, _) = S2Ui.ButtonWithLabel("Rename", "Rename", _crewPanel.transform,
            Bar, 160f, 36f);
        var nameRt = nameGo.GetComponent<RectTransform>();
        nameRt.anchorMin = nameRt.anchorMax = new Vector2(0.5f, 1f); nameRt.pivot = new Vector2(0.5f, 1f);
        nameRt.anchoredPosition = new Vector2(0, -86);
        // The same editor the crew button opens when the page doesn't exist; a failure only logs.
        S2Ui.AddFresh(() => { try { YourCrew.Begin(); } catch (Exception e) { TurfCore.Log.Warning("Crew name: " + e.Message); } }, nameBtn.onClick);

        var colHead = S1UI.Text("ColHead", "Colours", _crewPanel.transform, 16, TextAnchor.MiddleCenter, FontStyle.Bold);
        colHead.color = Ink;
        Place(colHead.rectTransform, -140, 24);

        // _swatchRings is filled in palette order, so ring i matches palette entry i, which
        // FillCrew compares with ColourIndex.
        _swatchRings.Clear();
        for (int i = 0; i < YourCrew.Palette.Length; i++)
        {
            // A for loop shares one i across passes, so each handler captures its own copy instead
            // of the loop's final value.
            int idx = i;
            // Four per row, 80 apart starting at -120, with 92 between rows. For example, i = 5
            // gives x = -120 + 1*80 = -40 and y = -172 - 1*92 = -264.
            float x = -120f + (i % 4) * 80f;
            float y = -172f - (i / 4) * 92f;

            // A ring around the chosen one: a plain square plate behind the swatch.
            var ringGo = new GameObject("Ring" + i);
            ringGo.transform.SetParent(_crewPanel.transform, false);
            var ringRt = ringGo.AddComponent<RectTransform>();
            ringRt.anchorMin = ringRt.anchorMax = new Vector2(0.5f, 1f); ringRt.pivot = new Vector2(0.5f, 1f);
            ringRt.sizeDelta = new Vector2(64, 64); ringRt.anchoredPosition = new Vector2(x, y);
            var ring = ringGo.AddComponent<Image>();
            // Fully transparent until FillCrew marks this one as chosen.
            ring.color = new Color(0, 0, 0, 0);
            _swatchRings.Add(ring);

            // A 54-wide swatch centred on a 64-wide ring leaves a 5-unit rim of ring showing.
            var (swatchGo, btn, _) = S2Ui.ButtonWithLabel("Swatch" + i, "", ringGo.transform, YourCrew.Palette[i].Colour, 54f, 54f);
            var brt = swatchGo.GetComponent<RectTransform>();
            brt.anchorMin = brt.anchorMax = new Vector2(0.5f, 0.5f);
            brt.anchoredPosition = Vector2.zero;
            // The ring moves when FillCrew next runs, on a tick or a Refresh.
            S2Ui.AddFresh(() => YourCrew.SetColour(idx), btn.onClick);

            var nm = S1UI.Text("SwName" + i, YourCrew.Palette[i].Name, _crewPanel.transform, 12, TextAnchor.UpperCenter);
            nm.color = Ink;
            var nrt = nm.rectTransform;
            nrt.anchorMin = nrt.anchorMax = new Vector2(0.5f, 1f); nrt.pivot = new Vector2(0.5f, 1f);
            // The name sits 66 below the ring's top, just under the 64-tall ring.
            nrt.sizeDelta = new Vector2(80, 20); nrt.anchoredPosition = new Vector2(x, y - 66);
        }

        var (backGo, backBtn, _) = S2Ui.ButtonWithLabel("CrewBack", "Back", _crewPanel.transform,
            new Color(0.16f, 0.16f, 0.18f), 120f, 34f);
        var backRt = backGo.GetComponent<RectTransform>();
        backRt.anchorMin = backRt.anchorMax = new Vector2(0.5f, 1f); backRt.pivot = new Vector2(0.5f, 1f);
        backRt.anchoredPosition = new Vector2(0, -372);
        // It only hides the page; the list underneath stayed in place, so nothing else needs
        // restoring.
        S2Ui.AddFresh(() => { if (_crewPanel != null) _crewPanel.SetActive(false); }, backBtn.onClick);

        // Build's font pass ran before this page existed, so the page gets its own.
        try { Schedule2.GameUi.UseGameFont(_crewPanel); } catch { }
        // Starts hidden; FillCrew does nothing until it's shown.
        _crewPanel.SetActive(false);
    }

    private readonly List<Image> _swatchRings = new();

    private void FillCrew()
    {
        // With the page hidden or never built there is nothing to paint, which keeps the
        // one-second tick light.
        if (_crewPanel == null || !_crewPanel.activeSelf) return;
        if (_crewName != null)
        {
            _crewName.text = YourCrew.Named ? YourCrew.Title : "No name yet (you go by \"You\")";
            // A Lerp at 0.45 gives 55% crew colour and 45% Ink, dark enough to read on the light
            // panel.
            _crewName.color = Color.Lerp(YourCrew.Colour, Ink, 0.45f);
        }
        int chosen = YourCrew.ColourIndex;
        for (int i = 0; i < _swatchRings.Count; i++)
            if (_swatchRings[i] != null) _swatchRings[i].color = (i == chosen) ? Ink : new Color(0, 0, 0, 0);
    }

    /// <summary>
    /// Lets other code repaint at once instead of waiting for the tick. It does nothing before an
    /// app exists, and any error is swallowed.
    /// </summary>
    internal static void Refresh() { try { _instance?.Fill(); _instance?.FillCrew(); } catch { } }

    /// <summary>
    /// Pins a rect to the top-left or top-right with its pivot on the same corner, so the offset is
    /// measured inward: x is +12 on the left or -12 on the right, and 10 down either way.
    /// </summary>
    private static void Corner(RectTransform rt, bool right)
    {
        rt.pivot = new Vector2(right ? 1f : 0f, 1f);
        rt.anchorMax = rt.anchorMin = new Vector2(right ? 1f : 0f, 1f);
        rt.anchoredPosition = new Vector2(right ? -12f : 12f, -10f);
    }

    // ------ The open view ------
    // The app refreshes itself about once a second from the mod's update.

    protected override void OnCreated()
    {
        base.OnCreated();
        // Publishes this instance to the static Tick and Refresh, which do nothing until it's set.
        _instance = this;
    }

    internal static void Tick()
    {
        // Unscaled time keeps running when the game's time scale is slowed or stopped, so the app
        // still refreshes then.
        if (_instance == null || Time.unscaledTime < _nextFill) return;
        // A tick at 10.3 sets the next one to 11.3; calls in between return at the check above.
        _nextFill = Time.unscaledTime + 1f;
        try { _instance.Fill(); _instance.FillCrew(); }
        catch { /* nothing to refresh, and the next second is another attempt */ }
    }

    private static TurfApp _instance;
    /// <summary>
    /// _nextWarn is shared by Fill and the map fill, so their warnings together log at most once a
    /// minute.
    /// </summary>
    private static float _nextFill, _nextWarn;

    /// <summary>
    ///     Anchors a rect to its own band across the panel's width, <paramref name="y"/> down from
    ///     the top and <paramref name="h"/> tall.
    /// </summary>
    private static void Place(RectTransform rt, float y, float h)
    {
        rt.anchorMin = new Vector2(0, 1);
        rt.anchorMax = new Vector2(1, 1);
        rt.pivot = new Vector2(0.5f, 1);
        // A width 20 short of the parent's, 10 in on each side.
        rt.sizeDelta = new Vector2(-20, h);
        rt.anchoredPosition = new Vector2(0, y);
    }

    private void Fill()
    {
        // Any error leaves the heading on NotRunning, and the log gets at most one line per 60
        // seconds.
        try { FillInner(); }
        catch (Exception e)
        {
            if (_head != null) _head.text = NotRunning;
            if (Time.unscaledTime > _nextWarn)
            {
                _nextWarn = Time.unscaledTime + 60f;
                try { TurfCore.Log?.Warning("Turf app: " + e.Message); } catch { }
            }
        }
    }

    private void FillInner()
    {
        if (_head == null) return;
        // The core never started: show the message, wrapped because it's longer than one line.
        if (!TurfCore.Ok) { _head.horizontalOverflow = HorizontalWrapMode.Wrap; _head.text = NotRunning; return; }
        // _foot is null on the fallback page, so nothing below runs there.
        if (_foot == null) return;
        // No save loaded yet, so only the heading changes.
        if (!Turf.Ready) { _head.text = "Load a save to see the streets."; return; }

        // A named crew holding 2 blocks that pay 1500 a day reads "<Title> hold 2/6 blocks   -
        // $1,500 a day"; N0 adds the thousands separator.
        _head.text = (YourCrew.Named ? YourCrew.Title + " hold" : "You hold") + " " + Turf.Held() +
            "/6 blocks   -   $" + Turf.DailyIncome().ToString("N0") + " a day";
        // The heading wears the crew's colour once one's been picked, so it's clear whose
        // banner this is.
        _head.color = Color.Lerp(YourCrew.Colour, Ink, 0.45f);

        // The map shows only on its own view, and only if it was built.
        bool map = _showMap && _map != null;
        // The label names the next view: the list shows "Map", the map shows "Rivals", the
        // standings show "List".
        if (_mapLabel != null) _mapLabel.text = _view == 0 ? "Map" : (_view == 1 ? "Rivals" : "List");
        foreach (var t in _rows)
            if (t != null) t.transform.parent.gameObject.SetActive(!map);
        if (_view == 2)
        {
            // The standings sit where the list is, with the map hidden.
            if (_map != null) _map.Root.SetActive(false);
            FillRivals();
            return;
        }
        if (_map != null) _map.Root.SetActive(map);
        if (map)
        {
            try { _map.Fill(); }
            catch (Exception e)
            {
                // The picture is a nicety. If it can't be drawn we say so once a minute, quietly,
                // rather than tearing down the views that do work.
                if (Time.unscaledTime > _nextWarn)
                {
                    _nextWarn = Time.unscaledTime + 60f;
                    TurfCore.Log.Warning("Turf map: " + e.Message);
                }
            }
        }
        for (int i = 0; i < _rows.Count; i++)
        {
            // Rows past the number of blocks are blanked.
            if (i >= Turf.Blocks.Count) { _rows[i].text = ""; continue; }
            var b = Turf.Blocks[i];
            var col = CrewInfo.Colour(b.Owner);
            if (i < _edges.Count && _edges[i] != null) _edges[i].color = col;
            // Tinted rather than full chroma on white, so it stays readable. The edge band
            // carries the stronger colour.
            string hex = ColorUtility.ToHtmlStringRGB(Color.Lerp(col, Ink, 0.35f));
            _rows[i].text =
                "<b>" + b.Name + "</b>  <color=#" + hex + "><b>" + CrewInfo.Title(b.Owner) + "</b></color>\n" +
                "<size=13>Corner: " + b.Spot + "   Pays $" + b.Income.ToString("N0") + "/day</size>";
        }
        var s = Turf.State;
        // The second footer line gives running totals from Turf.State, with money in
        // thousands-separated form.
        _foot.text = Turf.ThreatLine() + "\nTaken " + s.Taken + "   Held off " + s.Defended + "   Lost " + s.Lost + "   Earned $" + s.Earned.ToString("N0");
    }

    /// <summary>
    ///     Who's running the streets: the Rivals board, one row per name, with blocks held,
    ///     corners taken and product moved.
    /// </summary>
    private void FillRivals()
    {
        // The board reuses the list rows, so board entry i lands in row i and at most six entries
        // show, however long the board is.
        var board = Rivals.Board();
        _head.text = "RIVALS: who runs the most turf and moves the most product";
        _head.color = Ink;
        for (int i = 0; i < _rows.Count; i++)
        {
            // An empty board says so in the first row and blanks the rest, each with a neutral band.
            if (i >= board.Count)
            {
                _rows[i].text = i == 0 ? "Nobody's on the board yet." : "";
                if (i < _edges.Count && _edges[i] != null) _edges[i].color = new Color(0.8f, 0.8f, 0.8f);
                continue;
            }
            var r = board[i];
            if (i < _edges.Count && _edges[i] != null)
                _edges[i].color = i == 0 ? new Color(0.72f, 0.53f, 0.04f) : new Color(0.75f, 0.75f, 0.78f);
            // Fixed name colours for places one to three, and one shared colour from fourth place
            // on.
            string hex = i switch { 0 => "#B8860B", 1 => "#6E6E78", 2 => "#A0522D", _ => "#555555" };
            _rows[i].text =
                "<color=" + hex + "><b>" + (i + 1) + ". " + r.Name + "</b></color>   <b>" +
                r.Blocks + " block" + (r.Blocks == 1 ? "" : "s") + "</b>\n" +
                "<size=13>Corners taken " + r.Taken + "   Product moved " + r.Moved.ToString("N0") + "</size>";
        }
        // With more than one name on the board the footer speaks to competition; with one or none
        // it covers solo play.
        _foot.text = board.Count > 1
            ? "Take blocks and hand over deals yourself to climb the board."
            : "Play co-op with friends to see who runs the town.\nOn your own, this is your record.";
    }

    // ------ Icon ------
    // The app's icon, painted in code.
    private static Sprite MakeIcon()
    {
        // Paints a 128 by 128 pixel array, then wraps it in a texture and a sprite.
        const int S = 128;
        var p = new Color32[S * S];
        // Four quarters, one for each crew, with a gold fort wall in the middle and a dark cross through it.
        var quarters = new[]
        {
            global::FortifyTurfWars.CrewInfo.Colour(global::FortifyTurfWars.CrewId.Benzies),
            global::FortifyTurfWars.CrewInfo.Colour(global::FortifyTurfWars.CrewId.LosRojos),
            global::FortifyTurfWars.CrewInfo.Colour(global::FortifyTurfWars.CrewId.BlueTide),
            global::FortifyTurfWars.CrewInfo.Colour(global::FortifyTurfWars.CrewId.You),
        };
        for (int y = 0; y < S; y++)
        for (int x = 0; x < S; x++)
        {
            // Quarter index: +1 for the right half, +2 for the upper half (texture row 0 is the
            // bottom). For example, x = 100 and y = 20 gives 1, the second colour.
            int q = (x >= S / 2 ? 1 : 0) + (y >= S / 2 ? 2 : 0);
            var col = quarters[q];
            // A dark cross 5 pixels wide: |x - 64| < 3 covers columns 62 to 66.
            if (Mathf.Abs(x - S / 2) < 3 || Mathf.Abs(y - S / 2) < 3)
                col = new Color(0.08f, 0.08f, 0.08f);
            float dx = x - S / 2f, dy = y - S / 2f, r = Mathf.Sqrt(dx * dx + dy * dy);
            float a = Mathf.Atan2(dy, dx);
            // The wall's radius swings between 7 and 25, with five lobes around the centre. It is
            // painted last, so it covers the cross.
            float wall = 16f + 9f * Mathf.Cos(a * 5f);
            if (r < wall) col = new Color(0.98f, 0.80f, 0.25f);
            p[y * S + x] = col;
        }
        var tex = new Texture2D(S, S, TextureFormat.RGBA32, false);
        // SetPixels32 here takes an Il2Cpp array, so the managed pixels are wrapped first.
        tex.SetPixels32(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32>(p));
        tex.Apply();
        // The texture and the sprite are both flagged so that unloading unused assets leaves them
        // alone while the static _icon still refers to them.
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        var sprite = Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100f);
        sprite.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return sprite;
    }
}
