using UnityEngine;
using UnityEngine.UI;

namespace Schedule2;

internal static class S2Ui
{
    private static Font _font;
    /// <summary>Runtime button: a colored Image + Button with a child Text label.</summary>
    internal static (GameObject go, Button btn, Text label) ButtonWithLabel(string name, string label,
        Transform parent, Color bgColor, float width, float height)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var rt = go.AddComponent<RectTransform>();
        // The width and height set the size directly, so the parent layout decides the position.
        rt.sizeDelta = new Vector2(width, height);
        var img = go.AddComponent<Image>();
        img.color = bgColor;
        var btn = go.AddComponent<Button>();
        // Makes the button's hover and press colour changes tint the background image.
        btn.targetGraphic = img;

        var lgo = new GameObject("Label");
        lgo.transform.SetParent(go.transform, false);
        var lrt = lgo.AddComponent<RectTransform>();
        // Zero-to-one anchors with zero offsets stretch the label to fill the whole button.
        lrt.anchorMin = Vector2.zero;
        lrt.anchorMax = Vector2.one;
        lrt.offsetMin = Vector2.zero;
        lrt.offsetMax = Vector2.zero;
        var text = lgo.AddComponent<Text>();
        text.text = label;
        text.alignment = TextAnchor.MiddleCenter;
        text.fontSize = 16;
        text.fontStyle = FontStyle.Bold;
        text.color = Color.white;
        // The built-in font is loaded on first use and shared by all labels.
        if (_font == null) _font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.font = _font;
        return (go, btn, text);
    }

    /// <summary>Makes <paramref name="action"/> the click's only handler.</summary>
    internal static void AddFresh(System.Action action, UnityEngine.Events.UnityEvent onClick)
    {
        onClick.RemoveAllListeners();
        onClick.AddListener(new UnityEngine.Events.UnityAction(action));
    }
}
