// Stand-in for S1API, the modding API the mod builds on: its NPC base class and prefab builder,
// appearances, the cartel's goons, phone apps and UI factory, the clock and money. Start() plays
// the API's own start: on each game load it creates the NPC classes and phone apps of the mods
// loaded beside it, and removes them again on unload.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Loader;
using Il2CppScheduleOne.Persistence;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Native = Il2CppScheduleOne.NPCs.NPC;

namespace S1API
{
    public static class S1APIStandIn
    {
        static readonly List<Entities.NPC> Made = new();

        /// <summary>Hooks the game's load and unload, as the API does when the loader starts it.</summary>
        public static void Start()
        {
            var load = LoadManager.Instance;
            load.onLoadComplete.AddListener(new UnityAction(CreateAll));
            load.onPreSceneChange.AddListener(new UnityAction(RemoveAll));
        }

        static IEnumerable<Type> Kinds<T>() =>
            AssemblyLoadContext.GetLoadContext(typeof(T).Assembly).Assemblies
                .SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
                .Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);

        static void CreateAll()
        {
            foreach (var t in Kinds<Entities.NPC>())
            {
                var n = (Entities.NPC)Activator.CreateInstance(t, true);
                n.Spawn();
                Made.Add(n);
            }
            foreach (var t in Kinds<PhoneApp.PhoneApp>())
                if (!PhoneApp.PhoneApp.Apps.Exists(a => a.GetType() == t)) ((PhoneApp.PhoneApp)Activator.CreateInstance(t, true)).Install();
        }

        static void RemoveAll()
        {
            foreach (var n in Made) if (n.gameObject != null) UnityEngine.Object.Destroy(n.gameObject);
            Made.Clear();
        }
    }
}

namespace S1API.Entities.Interfaces
{
    public interface IEntity
    {
        GameObject gameObject { get; }
        Vector3 Position { get; set; }
        float Scale { get; set; }
    }
}

namespace S1API.Entities.Appearances.FaceLayerFields { public sealed class Face { } }
namespace S1API.Entities.Appearances.BodyLayerFields { public sealed class Shirts { } public sealed class Pants { } }
namespace S1API.Entities.Appearances.AccessoryFields { public sealed class Feet { } public sealed class Head { } public sealed class Chest { } public sealed class Neck { } }
namespace S1API.Entities.Appearances.CustomizationFields { public sealed class HairStyle { } }

namespace S1API.Entities
{
    /// <summary>An avatar's look: body values and one layer per slot; Build puts it on.</summary>
    public sealed class AvatarLook
    {
        public float Gender, Height = 1f, Weight = 0.5f;
        public Color SkinColor, HairColor;
        public string HairPath;
        public readonly Dictionary<string, (string Path, Color Colour)> Layers = new();
        public bool Built;

        public AvatarLook Set<T>(string value) { if (typeof(T).Name == "HairStyle") HairPath = value; return this; }
        public AvatarLook WithFaceLayer<T>(string path, Color c) { Layers["Face." + typeof(T).Name] = (path, c); return this; }
        public AvatarLook WithBodyLayer<T>(string path, Color c) { Layers["Body." + typeof(T).Name] = (path, c); return this; }
        public AvatarLook WithAccessoryLayer<T>(string path, Color c) { Layers["Accessory." + typeof(T).Name] = (path, c); return this; }
        public void Build() => Built = true;
        internal AvatarLook Copy()
        {
            var c = new AvatarLook { Gender = Gender, Height = Height, Weight = Weight, SkinColor = SkinColor, HairColor = HairColor, HairPath = HairPath };
            foreach (var kv in Layers) c.Layers[kv.Key] = kv.Value;
            return c;
        }
    }

    public sealed class SchedulePlan
    {
        public readonly List<(Vector3 To, int Start)> Walks = new();
        public bool Enabled = true;
        public SchedulePlan WalkTo(Vector3 to, int startTime, bool faceDestination, float within, bool forceEnd, string name, Action onArrive)
        { Walks.Add((to, startTime)); return this; }
        public void Disable() => Enabled = false;
    }

    public sealed class NPCPrefabBuilder
    {
        internal string Id, First, Last;
        internal Vector3 SpawnAt;
        internal readonly AvatarLook Look = new();
        internal readonly SchedulePlan Plan = new();
        public NPCPrefabBuilder WithIdentity(string id, string first, string last) { Id = id; First = first; Last = last; return this; }
        public NPCPrefabBuilder WithSpawnPosition(Vector3 at) { SpawnAt = at; return this; }
        public NPCPrefabBuilder WithAppearanceDefaults(Action<AvatarLook> look) { look(Look); return this; }
        public NPCPrefabBuilder WithSchedule(Action<SchedulePlan> plan) { plan(Plan); return this; }
    }

    public sealed class NPCCombat
    {
        readonly Native _npc;
        internal NPCCombat(Native npc) { _npc = npc; }
        public void SetAndAttackTarget(Interfaces.IEntity target) => _npc.Behaviour.CombatBehaviour.SetTarget(target.gameObject);
    }

    public abstract class NPC
    {
        Native _native;
        public GameObject gameObject { get; private set; }
        public string FullName { get; private set; }
        public AvatarLook Appearance { get; private set; }
        public SchedulePlan Schedule { get; private set; }
        public NPCCombat CombatBehaviour { get; private set; }
        public Il2CppScheduleOne.NPCs.NPCMovement Movement => _native.Movement;
        public bool IsConscious => _native != null && !_native.Health.IsDead && !_native.Health.IsKnockedOut;
        public virtual bool IsPhysical => false;
        public void Revive() => _native.Health.Revive();

        protected virtual void ConfigurePrefab(NPCPrefabBuilder builder) { }
        protected virtual void OnCreated() { }

        // Builds the NPC from its prefab description, puts it in the world, then tells the class.
        internal void Spawn()
        {
            var b = new NPCPrefabBuilder();
            ConfigurePrefab(b);
            gameObject = new GameObject(b.Id);
            _native = gameObject.AddComponent<Native>();
            _native.ID = b.Id;
            FullName = b.First + " " + b.Last;
            gameObject.transform.position = b.SpawnAt;
            Appearance = b.Look.Copy();
            Schedule = b.Plan;
            CombatBehaviour = new NPCCombat(_native);
            OnCreated();
        }
    }
}

namespace S1API.Cartel
{
    public sealed class CartelGoon
    {
        internal Native Npc;
        internal GoonPool Pool;
        public GameObject GameObject => Npc != null ? Npc.gameObject : null;
        public bool IsSpawned => Npc != null;
        public bool IsConscious => Npc != null && !Npc.Health.IsDead && !Npc.Health.IsKnockedOut;
        public Vector3 Position => Npc.transform.position;
        public void WarpTo(Vector3 p) => Npc.Movement.Warp(p);
        public void Attack(Entities.Interfaces.IEntity target) => Npc.Behaviour.CombatBehaviour.SetTarget(target.gameObject);
        public void Despawn() { if (Npc == null) return; UnityEngine.Object.Destroy(Npc.gameObject); Npc = null; Pool.Out--; }
    }

    public sealed class GoonPool
    {
        /// <summary>How many goons the cartel has; Out of them are on the street.</summary>
        public int Size = 8;
        internal int Out;
        public int AvailableGoonCount => Size - Out;
        public CartelGoon SpawnGoon(Vector3 at)
        {
            if (AvailableGoonCount <= 0) return null;
            var go = new GameObject("CartelGoon");
            go.transform.position = at;
            Out++;
            return new CartelGoon { Npc = go.AddComponent<Native>(), Pool = this };
        }
    }

    public sealed class Cartel
    {
        public static Cartel Instance { get; } = new();
        public GoonPool GoonPool { get; } = new();
    }
}

namespace S1API.PhoneApp
{
    public abstract class PhoneApp
    {
        /// <summary>The apps on the phone, in install order.</summary>
        public static readonly List<PhoneApp> Apps = new();
        public GameObject Container { get; private set; }
        public Sprite Icon { get; private set; }
        protected abstract string AppName { get; }
        protected abstract string AppTitle { get; }
        protected abstract string IconLabel { get; }
        protected abstract string IconFileName { get; }
        protected virtual Sprite IconSprite => null;
        public string Title => AppTitle;
        protected virtual void OnCreated() { }
        protected virtual void OnCreatedUI(GameObject container) { }

        // The phone makes room for the app, then the app fills its screen.
        internal void Install()
        {
            Apps.Add(this);
            OnCreated();
            Icon = IconSprite;
            Container = new GameObject(AppName);
            var rt = Container.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(420, 720);
            OnCreatedUI(Container);
        }
    }
}

namespace S1API.UI
{
    public static class UIFactory
    {
        public static GameObject Panel(string name, Transform parent, Color bg)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero;
            go.AddComponent<Image>().color = bg;
            return go;
        }

        public static Text Text(string name, string text, Transform parent, int size, TextAnchor anchor = TextAnchor.UpperLeft, FontStyle style = FontStyle.Normal)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var t = go.AddComponent<Text>();
            t.text = text; t.fontSize = size; t.alignment = anchor; t.fontStyle = style;
            return t;
        }
    }
}

namespace S1API.GameTime
{
    public static class TimeManager
    {
        /// <summary>The time of day as hhmm, e.g. 1930.</summary>
        public static int CurrentTime { get; private set; } = 700;
        public static int ElapsedDays { get; private set; }
        public static bool IsNight => CurrentTime >= 1800 || CurrentTime < 600;
        public static int GetMinutesFrom24HourTime(int hhmm) => hhmm / 100 * 60 + hhmm % 100;
        public static void SetClock(int day, int hhmm) { ElapsedDays = day; CurrentTime = hhmm; }
    }
}

namespace S1API.Money
{
    public static class Money
    {
        static float _cash, _online;
        public static readonly List<string> Transactions = new();
        public static float GetCashBalance() => _cash;
        public static float GetOnlineBalance() => _online;
        public static void ChangeCashBalance(float change, bool visualize, bool playSound) => _cash += change;
        public static void CreateOnlineTransaction(string name, float unitAmount, float quantity, string note)
        {
            _online += unitAmount * quantity;
            Transactions.Add($"{name}: {unitAmount * quantity:0.##} ({note})");
        }
    }
}
