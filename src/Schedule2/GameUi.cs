using UnityEngine;
using UnityEngine.UI;
using Il2CppScheduleOne.UI;

namespace Schedule2;

/// <summary>Puts our lines into the game's own HUD, in the game's own font.</summary>
internal static class GameUi
{
    private static Text _banner;

    /// <summary>
    /// Shows <paramref name="line"/> in the HUD's top-left feed, or hides it for null. False when
    /// the feed isn't built yet, so the caller tries again later.
    /// </summary>
    internal static bool Banner(string line)
    {
        var hud = HUD.Instance;
        if (hud == null || hud.TopLeftFeed == null) return false;
        if (_banner == null)
        {
            if (line == null) return true;
            var go = new GameObject("TurfBanner");
            go.transform.SetParent(hud.TopLeftFeed, false);
            _banner = go.AddComponent<Text>();
            _banner.fontSize = 18;
            _banner.fontStyle = FontStyle.Bold;
            _banner.color = Color.white;
            UseGameFont(go);
        }
        _banner.text = line ?? "";
        _banner.gameObject.SetActive(line != null);
        return true;
    }

    /// <summary>Gives every label under <paramref name="root"/> the font the HUD's labels use.</summary>
    internal static void UseGameFont(GameObject root)
    {
        var hud = HUD.Instance;
        if (hud == null || root == null) return;
        Font font = null;
        foreach (Text t in hud.gameObject.GetComponentsInChildren<Text>(true))
            if (t != _banner && t.font != null) { font = t.font; break; }
        if (font == null) return;
        foreach (Text t in root.GetComponentsInChildren<Text>(true)) t.font = font;
    }
}
