// Stand-in for UnityEngine's IMGUI (GUI, GUIStyle) and RectTransform, UnityEngine.UI,
// UnityEngine.Events, UnityEngine.AI and UnityEngine.InputSystem. GUI calls are recorded per frame
// (GUI.Drawn) in place of being painted; the navmesh is a set of flat floors.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new(100, 100);
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public Rect rect
        {
            get
            {
                var size = parent is RectTransform p ? Vector2.Scale(p.rect.size, anchorMax - anchorMin) + sizeDelta : sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public class GUIContent { public string text; public GUIContent(string t) { text = t; } }
    public class RectOffset { public int left, right, top, bottom; public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; } }
    public class GUIStyleState { public Texture2D background; public Color textColor = Color.black; }

    public class GUIStyle
    {
        public GUIStyleState normal = new();
        public RectOffset border, padding, margin;
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool wordWrap;
        public GUIStyle() { }
        /// <summary>
        /// Copies only the normal state, font size, alignment, font style and word wrap; border,
        /// padding and margin stay null in this stub, whereas Unity's copy constructor copies the
        /// whole style.
        /// </summary>
        public GUIStyle(GUIStyle o)
        {
            normal = new GUIStyleState { background = o.normal.background, textColor = o.normal.textColor };
            fontSize = o.fontSize; alignment = o.alignment; fontStyle = o.fontStyle; wordWrap = o.wordWrap;
        }
        // A plain estimate of text size: half the font size a character, 1.2 a line.
        float Size => fontSize > 0 ? fontSize : 13;
        public Vector2 CalcSize(GUIContent c) =>
            new((c.text ?? "").Split('\n').Max(l => l.Length) * Size * 0.5f, (c.text ?? "").Split('\n').Length * Size * 1.2f);
        public float CalcHeight(GUIContent c, float width) =>
            (c.text ?? "").Split('\n').Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * Size * 0.5f / Math.Max(1f, width)))) * Size * 1.2f;
    }

    public class GUISkin { public GUIStyle label = new(), box = new(), textField = new(); }

    public static class GUI
    {
        public sealed class Drawing { public string Kind; public Rect Rect; public string Text; public Color Colour; public Texture2D Fill; }

        /// <summary>What was drawn since the frame began, in order.</summary>
        public static readonly List<Drawing> Drawn = new();
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new();

        static void Add(string kind, Rect r, string text, GUIStyle s) =>
            Drawn.Add(new Drawing { Kind = kind, Rect = r, Text = text, Colour = s?.normal.textColor ?? color, Fill = s?.normal.background });

        public static void Box(Rect r, string text) => Add("box", r, text, null);
        public static void Label(Rect r, string text) => Add("label", r, text, null);
        public static void Label(Rect r, string text, GUIStyle s) => Add("label", r, text, s);
        // Typing reaches the field through Input.inputString; Backspace takes a character off.
        public static string TextField(Rect r, string text)
        {
            text ??= "";
            if (Input.GetKeyDown(KeyCode.Backspace) && text.Length > 0) text = text.Substring(0, text.Length - 1);
            // Every field drawn in a frame appends the same typed text, since this stub has no
            // keyboard focus; in Unity only the focused field takes input.
            text += Input.inputString;
            Add("field", r, text, null);
            return text;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _calls = new();
        public void AddListener(UnityAction a) => _calls.Add(a);
        public void RemoveAllListeners() => _calls.Clear();
        public int Count => _calls.Count;
        public void Invoke() { foreach (var a in _calls.ToArray()) a(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic { public Sprite sprite { get; set; } }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
    }

    public class Selectable : MonoBehaviour { public Graphic targetGraphic { get; set; } }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new();
    }

    public class Shadow : MonoBehaviour { public Color effectColor { get; set; } public Vector2 effectDistance { get; set; } }
    public class Outline : Shadow { }
    public class RectMask2D : MonoBehaviour { }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public struct NavMeshHit { public Vector3 position; public float distance; public bool hit; }
    public class NavMeshPath { public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid; }

    public class NavMeshAgent : Behaviour
    {
        public bool isOnNavMesh => NavMesh.FloorAt(transform.position) >= 0;
        public Vector3 destination { get; set; }
    }

    /// <summary>Walkable ground as flat rectangles (x/z extent at a height); a path needs one floor.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly List<(Rect Area, float Y)> Floors = new();

        public static void AddFloor(Rect xz, float y) => Floors.Add((xz, y));
        public static void Clear() => Floors.Clear();

        internal static int FloorAt(Vector3 p)
        {
            for (int i = 0; i < Floors.Count; i++)
                if (Floors[i].Area.Contains(new Vector2(p.x, p.z)) && Math.Abs(p.y - Floors[i].Y) < 0.6f) return i;
            return -1;
        }

        /// <summary>
        /// The area mask is ignored in this stub, whereas Unity samples only areas in the mask.
        /// </summary>
        public static bool SamplePosition(Vector3 near, out NavMeshHit hit, float range, int mask)
        {
            hit = default;
            float best = range;
            foreach (var (a, y) in Floors)
            {
                var p = new Vector3(Mathf.Clamp(near.x, a.x, a.xMax - 0.01f), y, Mathf.Clamp(near.z, a.y, a.yMax - 0.01f));
                float d = Vector3.Distance(p, near);
                if (d <= best) { best = d; hit = new NavMeshHit { position = p, distance = d, hit = true }; }
            }
            return hit.hit;
        }

        public static bool CalculatePath(Vector3 from, Vector3 to, int mask, NavMeshPath path)
        {
            int a = FloorAt(from), b = FloorAt(to);
            // Unity searches for a route across the mesh and honours the mask; here the mask is
            // ignored, and two different floors always give PathPartial.
            path.status = a < 0 || b < 0 ? NavMeshPathStatus.PathInvalid : a == b ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return path.status != NavMeshPathStatus.PathInvalid;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class Vector2Control { public Vector2 ReadValue() => Input.mousePosition; }
    public class ButtonControl { public bool wasPressedThisFrame => Input.GetMouseButtonDown(0); }

    /// <summary>The Input System's mouse, reading the same state as the legacy Input.</summary>
    public class Mouse
    {
        public static Mouse current { get; } = new();
        public Vector2Control position { get; } = new();
        public ButtonControl leftButton { get; } = new();
    }
}
