// Stand-in for MelonLoader, the mod loader: the MelonMod base with its logger and Harmony
// instance, and MelonLogger writing to the console and keeping what it wrote. Also stands in for
// the Arsenal mod's public API (ArsenalMod.ArsenalApi), which another mod would publish, and holds
// StandIn.Engine, the frame tick that plays Unity's part (clock, keys, network).
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; }
        public Harmony HarmonyInstance { get; }

        protected MelonMod()
        {
            string name = GetType().Assembly.GetName().Name;
            LoggerInstance = new MelonLogger.Instance(name);
            HarmonyInstance = new Harmony(name + "#" + Guid.NewGuid().ToString("N"));
        }

        public virtual void OnInitializeMelon() { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
    }

    public static class MelonLogger
    {
        /// <summary>Every line written, oldest first.</summary>
        public static readonly List<string> History = new();
        /// <summary>Put before each console line, to tell side-by-side games apart.</summary>
        public static string Tag = "";
        /// <summary>When false, lines are kept but not printed.</summary>
        public static bool Echo = true;

        public sealed class Instance
        {
            public static readonly Instance Shared = new("MelonLoader");
            readonly string _name;
            public Instance(string name) { _name = name; }
            void Write(string level, string text)
            {
                string line = $"[{_name}]{level} {text}";
                History.Add(line);
                if (Echo) Console.WriteLine(Tag + line);
            }
            public void Msg(string text) => Write("", text);
            public void Warning(string text) => Write(" [Warning]", text);
            public void Error(string text) => Write(" [Error]", text);
        }
    }
}

namespace ArsenalMod
{
    /// <summary>The Arsenal mod's published API: the guns it registers for NPCs.</summary>
    public static class ArsenalApi
    {
        static readonly List<string[]> Guns = new();

        public static void Register(string id, string name, string kind, float price, float damage, int donor) =>
            Guns.Add(new[] { id, name, kind, price.ToString(System.Globalization.CultureInfo.InvariantCulture), damage.ToString(System.Globalization.CultureInfo.InvariantCulture), donor.ToString() });

        /// <summary>One line a gun: id|name|kind|price|damage|donor.</summary>
        public static string[] NpcGuns() => Guns.Select(g => string.Join("|", g)).ToArray();
        public static string NpcPath(string id) => Guns.Any(g => g[0] == id) ? "WoodArsenal/" + id : null;
        public static string ItemId(string id) => Guns.Any(g => g[0] == id) ? "arsenal_" + id : null;
    }
}

namespace StandIn
{
    /// <summary>Unity's frame loop: time, keys, typing and the mouse, and the network tick.</summary>
    public static class Engine
    {
        static readonly HashSet<KeyCode> Pressed = new();
        static string _typed = "";
        static bool _click;

        public static void Press(KeyCode k) => Pressed.Add(k);
        public static void Hold(KeyCode k, bool on) { if (on) Input.Held.Add(k); else Input.Held.Remove(k); }
        public static void Type(string text) => _typed += text;
        public static void Click(Vector2 screen) { Input.mousePosition = screen; _click = true; }

        /// <summary>Starts a frame: the clock moves on, and what was pressed since is down now.</summary>
        public static void BeginFrame(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.unscaledTime += dt;
            Time.time += dt;
            Input.Down.Clear();
            Input.Down.UnionWith(Pressed);
            Pressed.Clear();
            Input.inputString = _typed;
            _typed = "";
            Input.MouseDown = _click;
            _click = false;
            GUI.Drawn.Clear();
            Il2CppFishNet.InstanceFinder.NetworkManager?.Pump();
        }
    }
}
