using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.Injection;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;
using S1API.PhoneApp;
using S1API.Console;
using S1API.UI;
using S1API.Utils;
using Schedule2;
using Image = UnityEngine.UI.Image;

namespace FortifyTurfWars
{
    // the phone app: who holds what.
    public sealed class TurfApp : PhoneApp
    {
        protected override string AppName      => "FortifyTurfWars_Turf";
        protected override string AppTitle     => "Turf";
        protected override string IconLabel    => "Turf";
        protected override string IconFileName => "FortifyTurfWars_Turf.png";

        private static Sprite _icon;
        /// <summary>
        /// Built once and cached in a static, so every instance shares one sprite.
        /// </summary>
        protected override Sprite IconSprite   => _icon ??= MakeIcon();

        // light: pale grey ground, dark ink, red title bar
        static readonly Color Bg  = new(0.93f, 0.93f, 0.94f);
        static readonly Color Bar = new(0.62f, 0.13f, 0.12f);
        static readonly Color Ink = new(0.12f, 0.12f, 0.14f);

        readonly List<Text> _rows = new();
        readonly List<Image> _edges = new();
        Text _head, _foot;
        const string NotRunning = "Turf Wars isn't running.\n\nIt needs S1API (Bars fork) 3.2.3 or newer. Check MelonLoader/Latest.log for what went wrong.";
        TurfMap _map;
        bool _showMap;
        int _view;          // 0 list, 1 map, 2 rivals
        Text _mapLabel;

        protected override void OnCreatedUI(GameObject container)
        {
            try { Build(container); }
            catch (Exception e)
            {
                try { TurfCore.Log?.Warning("Turf app: couldn't build its screen (" + e.Message + ")."); } catch { }
                // clear what was half built and put the reason on screen instead
                try
                {
                    // Destroy only takes effect at the end of the frame, so childCount stays the
                    // same while this loop runs.
                    for (int i = container.transform.childCount - 1; i >= 0; i--)
                        UnityEngine.Object.Destroy(container.transform.GetChild(i).gameObject);
                    _rows.Clear();
                    _foot = null;
                    var p = UIFactory.Panel("TurfPanel", container.transform, new Color(0.07f, 0.06f, 0.07f));
                    _head = UIFactory.Text("Head", NotRunning, p.transform, 16, TextAnchor.UpperCenter);
                    _head.horizontalOverflow = HorizontalWrapMode.Wrap;
                    Place(_head.rectTransform, -30f, 300f);
                }
                catch { }
            }
        }

        void Build(GameObject container)
        {
            var root = UIFactory.Panel("TurfPanel", container.transform, Bg);

            // the red title bar, with the page button on the left and the crew button on the right
            try
            {
                var bar = new GameObject("TitleBar");
                bar.transform.SetParent(root.transform, false);
                var rt = bar.AddComponent<RectTransform>();
                rt.anchorMin = new Vector2(0f, 1f); rt.anchorMax = new Vector2(1f, 1f);
                rt.pivot = new Vector2(0.5f, 1f); rt.sizeDelta = new Vector2(0f, 54f);
                rt.anchoredPosition = Vector2.zero;
                var img = bar.AddComponent<Image>(); img.color = Bar;
            }
            catch { }

            var title = UIFactory.Text("Title", "Turf Wars", root.transform, 24, TextAnchor.MiddleCenter, FontStyle.Bold);
            title.color = Color.white;
            Place(title.rectTransform, -6f, 42f);

            var (mapGo, mapBtn, mapT) = S2Ui.ButtonWithLabel("MapBtn", "Map", root.transform, new Color(0.16f, 0.16f, 0.18f), 110f, 32f);
            Corner(mapGo.GetComponent<RectTransform>(), right: false);
            _mapLabel = mapT;
            // Cycles 0 → 1 → 2 → 0 (list, map, rivals). _showMap is true only on view 1.
            EventHelper.AddListener(new System.Action(() => { _view = (_view + 1) % 3; _showMap = _view == 1; Fill(); }), mapBtn.onClick);

            var (crewGo, crewBtn, crewLabel) = S2Ui.ButtonWithLabel("CrewBtn", "Your crew", root.transform, new Color(0.16f, 0.16f, 0.18f), 130f, 32f);
            Corner(crewGo.GetComponent<RectTransform>(), right: true);
            EventHelper.AddListener(new System.Action(() =>
            {
                try { YourCrew.Begin(); }
                catch (Exception e) { TurfCore.Log.Warning("Crew name: " + e.Message); }
            }), crewBtn.onClick);

            _head = UIFactory.Text("Head", "", root.transform, 15, TextAnchor.UpperCenter, FontStyle.Bold);
            _head.color = Ink;
            Place(_head.rectTransform, -60f, 22f);

            _rows.Clear();
            _edges.Clear();
            for (int i = 0; i < 6; i++)
            {
                var row = new GameObject("Row" + i);
                row.transform.SetParent(root.transform, false);
                var rt = row.AddComponent<RectTransform>();
                rt.anchorMin = new Vector2(0f, 1f); rt.anchorMax = new Vector2(1f, 1f);
                rt.pivot = new Vector2(0.5f, 1f); rt.sizeDelta = new Vector2(-24f, 56f);
                // Rows step 62 px down from −88, so the sixth row ends at −454, just above the
                // footer at −462.
                rt.anchoredPosition = new Vector2(0f, -88f - i * 62f);
                var img = row.AddComponent<Image>(); img.color = Color.white;
                try
                {
                    var edge = new GameObject("Edge");
                    edge.transform.SetParent(row.transform, false);
                    var er = edge.AddComponent<RectTransform>();
                    er.anchorMin = new Vector2(0f, 0f); er.anchorMax = new Vector2(0f, 1f);
                    er.pivot = new Vector2(0f, 0.5f); er.sizeDelta = new Vector2(6f, 0f);
                    er.anchoredPosition = Vector2.zero;
                    var eimg = edge.AddComponent<Image>(); eimg.color = new Color(0.8f, 0.8f, 0.8f);
                    _edges.Add(eimg);
                }
                catch { _edges.Add(null); }
                var t = UIFactory.Text("Text", "", row.transform, 16, TextAnchor.MiddleLeft);
                t.color = Ink;
                t.supportRichText = true;
                t.horizontalOverflow = HorizontalWrapMode.Wrap;
                var trt = t.rectTransform;
                trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one;
                trt.offsetMin = new Vector2(16f, 2f); trt.offsetMax = new Vector2(-12f, -2f);
                _rows.Add(t);
            }

            _foot = UIFactory.Text("Foot", "", root.transform, 14, TextAnchor.UpperCenter);
            _foot.horizontalOverflow = HorizontalWrapMode.Wrap;
            _foot.color = new Color(0.35f, 0.35f, 0.38f);
            Place(_foot.rectTransform, -462f, 70f);

            // the map view lives in the same panel and shows instead of the rows
            try
            {
                // The map spans −84 to −450, over the same area as the rows it replaces.
                _map = new TurfMap(root.transform, -84f, 366f);
                _map.Root.SetActive(false);
            }
            catch (Exception e) { _map = null; TurfCore.Log.Warning("Turf map: " + e.Message); }
            Fill();
        }

        // pin a button to a top corner of the title bar (right = true is the right one)
        static void Corner(RectTransform rt, bool right)
        {
            // Pivot and anchors share one corner, so the position below is an offset from that
            // corner: 12 px in and 10 px down.
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(right ? 1f : 0f, 1f);
            rt.anchoredPosition = new Vector2(right ? -12f : 12f, -10f);
        }

        static TurfApp _instance;
        static float _nextFill, _nextWarn;

        protected override void OnCreated()
        {
            base.OnCreated();
            // Only the most recently created instance gets the once-a-second refresh.
            _instance = this;
        }

        // TurfCore's loop calls this every frame; it refills once a second, so the numbers move on their own
        internal static void Tick()
        {
            // Unscaled time keeps the once-a-second refresh going when the game's time scale is 0.
            if (_instance == null || Time.unscaledTime < _nextFill) return;
            _nextFill = Time.unscaledTime + 1f;
            try { _instance.Fill(); } catch { }
        }

        // full-width band along the top of the content area, y measured down
        static void Place(RectTransform rt, float y, float h)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            // With stretched anchors, −20 leaves a 10 px margin on each side.
            rt.sizeDelta = new Vector2(-20f, h);
            rt.anchoredPosition = new Vector2(0f, y);
        }

        void Fill()
        {
            try { FillInner(); }
            catch (Exception e)
            {
                if (_head != null) _head.text = NotRunning;
                if (Time.unscaledTime > _nextWarn)
                {
                    // The timer is static and shared with the map warning below. Across all
                    // instances, at most one warning is logged per 60 s.
                    _nextWarn = Time.unscaledTime + 60f;
                    try { TurfCore.Log?.Warning("Turf app: " + e.Message); } catch { }
                }
            }
        }

        void FillInner()
        {
            if (_head == null) return;
            if (!TurfCore.Ok)
            {
                _head.horizontalOverflow = HorizontalWrapMode.Wrap;
                _head.text = NotRunning;
                return;
            }
            // _foot is null when Build threw before the footer was made, or the fallback screen
            // replaced it. The head then keeps whatever it shows.
            if (_foot == null) return;           // the screen didn't finish building
            if (!Turf.Ready) { _head.text = "Load a save to see the streets."; return; }

            // For example, "You hold 3/6 blocks   -   $1,500 a day". N0 adds thousands separators
            // and drops decimals.
            _head.text = $"{(YourCrew.Named ? YourCrew.Title + " hold" : "You hold")} {Turf.Held()}/6 blocks   -   ${Turf.DailyIncome():N0} a day";
            // Pulling 45% toward the ink darkens light crew colours, so they still read on the
            // pale background.
            _head.color = Color.Lerp(YourCrew.Colour, Ink, 0.45f);

            bool map = _showMap && _map != null;
            if (_mapLabel != null) _mapLabel.text = _view == 0 ? "Map" : (_view == 1 ? "Rivals" : "List");
            foreach (var t in _rows) if (t != null) t.transform.parent.gameObject.SetActive(!map);

            // Rivals is handled before the map toggle, so the map stays hidden and the rows stay
            // visible on that view.
            if (_view == 2)
            {
                if (_map != null) _map.Root.SetActive(false);
                FillRivals();
                return;
            }

            if (_map != null) _map.Root.SetActive(map);
            if (map)
            {
                try { _map.Fill(); }
                catch (Exception e) { if (Time.unscaledTime > _nextWarn) { _nextWarn = Time.unscaledTime + 60f; TurfCore.Log.Warning("Turf map: " + e.Message); } }
            }

            for (int i = 0; i < _rows.Count; i++)
            {
                // Only six rows exist. Any block past the sixth is never shown, and a row with no
                // block is blanked.
                if (i >= Turf.Blocks.Count) { _rows[i].text = ""; continue; }
                var b = Turf.Blocks[i];
                var c = CrewInfo.Colour(b.Owner);
                // _edges holds null wherever an edge failed to build, and may be shorter than
                // _rows.
                if (i < _edges.Count && _edges[i] != null) _edges[i].color = c;
                var who = ColorUtility.ToHtmlStringRGB(Color.Lerp(c, Ink, 0.35f));
                _rows[i].text = $"<b>{b.Name}</b>  <color=#{who}><b>{CrewInfo.Title(b.Owner)}</b></color>\n<size=13>Corner: {b.Spot}   Pays ${b.Income:N0}/day</size>";
            }
            var s = Turf.State;
            _foot.text = $"{Turf.ThreatLine()}\nTaken {s.Taken}   Held off {s.Defended}   Lost {s.Lost}   Earned ${s.Earned:N0}";
        }

        // the rivals board, one row a place, first place at the top
        void FillRivals()
        {
            var board = Rivals.Board();
            _head.text = "RIVALS: who runs the most turf and moves the most product";
            _head.color = Ink;
            for (int i = 0; i < _rows.Count; i++)
            {
                if (i >= board.Count) { _rows[i].text = i == 0 ? "Nobody's on the board yet." : ""; continue; }
                var r = board[i];
                if (i < _edges.Count && _edges[i] != null) _edges[i].color = i == 0 ? new Color(0.72f, 0.53f, 0.04f) : new Color(0.75f, 0.75f, 0.78f);
                var rank = i == 0 ? "#B8860B" : (i == 1 ? "#6E6E78" : (i == 2 ? "#A0522D" : "#555555"));
                // Gives "1 block" but "0 blocks" and "2 blocks".
                _rows[i].text = $"<color={rank}><b>{i + 1}. {r.Name}</b></color>   <b>{r.Blocks} block{((r.Blocks == 1) ? "" : "s")}</b>\n<size=13>Corners taken {r.Taken}   Product moved {r.Moved:N0}</size>";
            }
            // With one entry or none, the board holds only the local player, so it shows the co-op
            // hint.
            _foot.text = board.Count > 1 ? "Take blocks and hand over deals yourself to climb the board." : "Play co-op with friends to see who runs the town.\nOn your own, this is your record.";
        }

        // four crew colours in quarters, a dark cross between them and a yellow star
        // in the middle. Written out as pixels, then handed over as one Il2Cpp array.
        static Sprite MakeIcon()
        {
            const int n = 128;
            var px = new UnityEngine.Color32[n * n];
            var colours = new Color[] { CrewInfo.Colour(CrewId.Benzies), CrewInfo.Colour(CrewId.LosRojos), CrewInfo.Colour(CrewId.BlueTide), CrewInfo.Colour(CrewId.You) };
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    // Quarters in texture space, where y = 0 is the bottom row: q is 0
                    // bottom-left, 1 bottom-right, 2 top-left and 3 top-right. So the player's
                    // crew colour lands top-right.
                    int q = (x >= n / 2 ? 1 : 0) + (y >= n / 2 ? 2 : 0);   // the four crews, one per square
                    var c = colours[q];
                    // |x − 64| < 3 covers x = 62..66, so each arm of the cross is 5 px wide.
                    if (Mathf.Abs(x - n / 2) < 3 || Mathf.Abs(y - n / 2) < 3) c = new Color(0.08f, 0.08f, 0.08f);
                    float dx = x - n / 2f, dy = y - n / 2f, d = Mathf.Sqrt(dx * dx + dy * dy);
                    // The star's edge is 16 ± 9 px, waving with cos(5a). That gives five points
                    // reaching 25 px from the centre, with 7 px between them.
                    float a = Mathf.Atan2(dy, dx), R = 16f + 9f * Mathf.Cos(a * 5f);
                    if (d < R) c = new Color(0.98f, 0.80f, 0.25f);
                    px[y * n + x] = c;
                }
            }
            var tex = new Texture2D(n, n, TextureFormat.RGBA32, false);
            tex.SetPixels32(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<UnityEngine.Color32>(px));
            tex.Apply();
            // Keeps Resources.UnloadUnusedAssets from dropping the texture while the cached _icon
            // still uses it.
            tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
            var sp = Sprite.Create(tex, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), 100f);
            sp.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return sp;
        }
    }
}
