using System.Collections.Generic;
using S2_TW.FybCommon;
using Schedule2;
using UnityEngine;
using Player = Il2CppScheduleOne.PlayerScripts.Player;

namespace FortifyTurfWars;

/// <summary>
/// The player's own crew: the name and colour saved in Turf.State, the naming popup, and the
/// bands its members wear in its colour.
/// </summary>
internal static class YourCrew
{
    internal readonly struct Swatch
    {
        public readonly string Name;
        public readonly Color Colour;
        public Swatch(string name, Color colour) { Name = name; Colour = colour; }
    }

    /// <summary>
    /// The colours a crew can pick. None is the Benzies' green, Los Rojos' red or Blue Tide's
    /// blue, so your blocks never read as a rival's.
    /// </summary>
    public static readonly Swatch[] Palette =
    {
        new("Gold",   new Color(0.95f, 0.72f, 0.10f)),
        new("Purple", new Color(0.52f, 0.22f, 0.78f)),
        new("Orange", new Color(0.96f, 0.48f, 0.08f)),
        new("Pink",   new Color(0.93f, 0.35f, 0.62f)),
        new("Teal",   new Color(0.08f, 0.66f, 0.64f)),
        new("White",  new Color(0.92f, 0.92f, 0.90f)),
        new("Black",  new Color(0.16f, 0.16f, 0.18f)),
        new("Lime",   new Color(0.62f, 0.86f, 0.18f)),
    };

    // The longest name the popup keeps.
    private const int MaxName = 24;

    /// <summary>True once the crew has a name of its own.</summary>
    public static bool Named => !string.IsNullOrEmpty(Turf.State.CrewName);

    /// <summary>Lower-case for mid-sentence use, like the other crews' names.</summary>
    public static string Name => Named ? Turf.State.CrewName : "you";

    public static string Title => Named ? Turf.State.CrewName : "You";

    /// <summary>The saved colour choice, kept inside the palette.</summary>
    public static int ColourIndex => Mathf.Clamp(Turf.State.CrewColour, 0, Palette.Length - 1);

    public static Color Colour => Palette[ColourIndex].Colour;

    /// <summary>Picks a colour, then repaints your corners and the app.</summary>
    public static void SetColour(int i)
    {
        if (i < 0 || i >= Palette.Length || i == Turf.State.CrewColour) return;
        Turf.State.CrewColour = i;
        Turf.RefreshYourFlags();
        TurfApp.Refresh();
        TurfCore.Log.Msg("Turf Wars: your crew's colour is now " + Palette[i].Name + ".");
    }

    // ---------- The naming popup ----------

    /// <summary>True while the naming popup is up.</summary>
    public static bool Open { get; private set; }
    private static string _draft;

    /// <summary>Opens the naming popup on the current name.</summary>
    public static void Begin()
    {
        _draft = Turf.State.CrewName ?? "";
        Open = true;
    }

    public static void DrawGui()
    {
        if (!Open) return;
        var r = new Rect(Screen.width * 0.5f - 200f, Screen.height * 0.5f - 60f, 400f, 120f);
        GUI.Box(r, "Name your crew\nEnter to keep it, Esc to cancel. Leave it empty to go by \"You\".");
        _draft = GUI.TextField(new Rect(r.x + 20f, r.y + 64f, r.width - 40f, 30f), _draft ?? "");
        if (_draft.Length > MaxName) _draft = _draft.Substring(0, MaxName);
    }

    /// <summary>Enter keeps the typed name, Escape drops it.</summary>
    public static void Update()
    {
        if (!Open) return;
        if (FortifyApi.KeyDown(KeyCode.Escape)) { Open = false; return; }
        if (!FortifyApi.KeyDown(KeyCode.Return)) return;
        Open = false;
        // '|' separates the fields of the shared turf line, so it never reaches a name. DrawGui
        // already keeps the draft within MaxName.
        string name = (_draft ?? "").Replace("|", "").Trim();
        Turf.State.CrewName = name.Length == 0 ? null : name;
        TurfApp.Refresh();
        TurfCore.Log.Msg("Turf Wars: your crew now goes by " + Title + ".");
    }

    // ---------- Bands ----------

    private static readonly Dictionary<Player, Renderer> Bands = new();
    private static float _nextBands;

    /// <summary>
    /// Once a second, every player wears an arm band in the crew's colour; a new colour repaints
    /// the bands already worn.
    /// </summary>
    public static void UpdateBands()
    {
        if (Time.unscaledTime < _nextBands) return;
        _nextBands = Time.unscaledTime + 1f;
        Material mat = FortifyApi.Emissive("turf_band_" + ColourIndex, Colour, Colour * 0.35f, 0.3f);
        var all = Player.PlayerList;
        for (int i = 0; all != null && i < all.Count; i++)
        {
            Player p = all[i];
            if (p == null) continue;
            if (!Bands.TryGetValue(p, out Renderer band) || band == null)
            {
                var go = Prim.Part(p.transform, PrimitiveType.Cylinder, new Vector3(0.24f, 1.3f, 0f),
                                   new Vector3(0.11f, 0.035f, 0.11f), mat, name: "TurfBand");
                Bands[p] = band = go.GetComponent<Renderer>();
            }
            if (band.sharedMaterial != mat) band.sharedMaterial = mat;
        }
    }

    /// <summary>A guest takes the host's crew name and colour from the shared line.</summary>
    public static void FromHost(string name, int colour)
    {
        Turf.State.CrewName = string.IsNullOrEmpty(name) ? null : name;
        if (colour != Turf.State.CrewColour) SetColour(colour);
    }

    /// <summary>Logs how the crew looks right now.</summary>
    public static void DevLook()
    {
        int worn = 0;
        foreach (var kv in Bands) if (kv.Value != null) worn++;
        TurfCore.Log.Msg($"Turf Wars dev: crew {Title}, colour {Palette[ColourIndex].Name} (#{ColorUtility.ToHtmlStringRGB(Colour)}), {worn} band(s) worn.");
    }

    /// <summary>Closes the popup and takes the bands off, for the next save.</summary>
    public static void Reset()
    {
        Open = false;
        _draft = null;
        foreach (var band in Bands.Values) if (band != null) Object.Destroy(band.gameObject);
        Bands.Clear();
        _nextBands = 0f;
    }
}
