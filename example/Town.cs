// The example's town. It plays MelonLoader's part (creating TurfCore and calling its hooks) and the
// game's part (the map, the player, the police, the cartel, the clock, loading and saving, keys,
// phone taps and the player's shots) on the stand-ins in stubs/. None of the mod's logic is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FortifyTurfWars;
using Il2CppFishNet.Managing;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne;
using Il2CppScheduleOne.Cartel;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Interaction;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.Product;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone.Map;
using StandIn;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Map = Il2CppScheduleOne.Map.Map;

namespace Example;

public static class Town
{
    public static readonly string[] Names = { "Downtown", "Northtown", "Westside", "Docks", "Suburbia", "New Hampshire" };
    /// <summary>Each block's delivery spot; the mod puts its corner a few metres off it.</summary>
    public static readonly Vector3[] Spots =
    {
        new(0, 0, 400), new(400, 0, 400), new(-400, 0, 400), new(-400, 0, -400), new(400, 0, -400), new(0, 0, -400),
    };
    public static readonly Vector3 Home = Vector3.zero;
    public const float Dt = 0.1f;

    public static TurfCore Mod;
    public static Player Me;
    public static Customer Buyer;
    /// <summary>Another game running beside this one (a guest), ticked after each of our frames.</summary>
    public static Func<string, string> Beside;
    static int _newsSeen;

    /// <summary>
    /// The Main scene: map, HUD, phone, cartel, police, items, the player, and the network
    /// (0 none, 1 hosting, 2 joined as a guest).
    /// </summary>
    public static void Build(string playerName, int net)
    {
        var world = new GameObject("Managers");
        world.AddComponent<LoadManager>();
        world.AddComponent<SaveManager>();
        world.AddComponent<HUD>();
        world.AddComponent<NotificationsManager>();
        world.AddComponent<InteractionManager>();
        world.AddComponent<Cartel>().Status = ECartelStatus.Hostile;
        world.AddComponent<MapPositionUtility>();

        var regions = new List<MapRegionData>();
        for (int i = 0; i < 7; i++)
        {
            var loc = new GameObject("Delivery" + i).AddComponent<DeliveryLocation>();
            loc.LocationName = (i < 6 ? Names[i] : "Outskirts") + " laundromat";
            loc.transform.position = i < 6 ? Spots[i] : new Vector3(0, 0, 560);
            regions.Add(new MapRegionData { Region = (EMapRegion)i, Name = i < 6 ? Names[i] : "Outskirts", RegionDeliveryLocations = new Il2CppReferenceArray<DeliveryLocation>(new[] { loc }) });
        }
        new GameObject("Map").AddComponent<Map>().Regions = new Il2CppReferenceArray<MapRegionData>(regions.ToArray());
        NavMesh.AddFloor(new Rect(-600, -600, 1200, 1200), 0f);
        new GameObject("MapApp").AddComponent<MapApp>().MainMapSprite = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100f);

        foreach (var id in new[] { "m1911", "revolver", "pumpshotgun" })
            Registry.Register(new ItemDefinition { ID = id, Name = id, Icon = Sprite.Create(new Texture2D(4, 4, TextureFormat.RGBA32, false), new Rect(0, 0, 4, 4), Vector2.zero, 100f) });
        ArsenalMod.ArsenalApi.Register("wood_pistol", "Wood Pistol", "pistol", 600f, 28f, 0);
        ArsenalMod.ArsenalApi.Register("wood_pump", "Wood Pump", "shotgun", 1400f, 70f, 2);

        var cop = new GameObject("Officer").AddComponent<PoliceOfficer>();
        cop.transform.position = Spots[1] + new Vector3(25, 0, 0);
        Buyer = new GameObject("Customer").AddComponent<Customer>();

        var me = new GameObject("Player");
        Me = me.AddComponent<Player>();
        Me.PlayerName = playerName;
        Player.Local = Me;
        me.AddComponent<PlayerMovement>();
        me.AddComponent<PlayerCamera>();

        if (net == 1) NetworkManager.StartHost();
        if (net == 2) NetworkManager.StartClient(1);
        S1API.S1APIStandIn.Start();
    }

    /// <summary>What MelonLoader does at start: create the mod and initialise it.</summary>
    public static void Start()
    {
        Mod = new TurfCore();
        Mod.OnInitializeMelon();
    }

    /// <summary>The game loads a save: the scene comes up, then the save is read.</summary>
    public static void Load(string folder)
    {
        LoadManager.Instance.BeginLoad(folder);
        Mod.OnSceneWasInitialized(1, "Main");
        LoadManager.Instance.CompleteLoad();
        Run(3f);
    }

    public static void Frame()
    {
        Engine.BeginFrame(Dt);
        Mod.OnUpdate();
        Mod.OnGUI();
        Beside?.Invoke("frame");
    }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += Dt) Frame();
    }

    public static void Press(KeyCode k, bool alt = false)
    {
        Engine.Hold(KeyCode.LeftAlt, alt);
        Engine.Press(k);
        Frame();
        Engine.Hold(KeyCode.LeftAlt, false);
    }

    public static void Type(string text) { Engine.Type(text); Frame(); }

    public static void WalkTo(Vector3 p) { Me.transform.position = p; Run(1f); }

    public static void Clock(int day, int hhmm) { S1API.GameTime.TimeManager.SetClock(day, hhmm); Run(2f); }

    /// <summary>The player's gunfire: knocks out the nearest of those in a fight.</summary>
    public static bool Shoot()
    {
        NPC best = null;
        float bd = 90f;
        foreach (NPC n in NPCManager.NPCRegistry)
        {
            if (n == null || n is PoliceOfficer || n.Health.IsKnockedOut || !n.Behaviour.CombatBehaviour.Active) continue;
            float d = Vector3.Distance(n.transform.position, Me.transform.position);
            if (d < bd) { bd = d; best = n; }
        }
        best?.Health.TakeDamage(1000f);
        return best != null;
    }

    /// <summary>Shoots it out until the war banner is gone, or two game minutes have passed.</summary>
    public static bool Fight()
    {
        Run(1f);
        for (int i = 0; i < 240 && Banner() != null; i++)
        {
            Run(0.5f);
            Shoot();
        }
        return Banner() == null;
    }

    /// <summary>Walks up to a rival's corner and takes it when the hint offers it.</summary>
    public static bool Take(int block)
    {
        WalkTo(Spots[block]);
        if (!(Hint() ?? "").Contains("Take")) return false;
        Press(KeyCode.E);
        return Fight();
    }

    /// <summary>The line the mod put into the HUD's top-left feed, if shown.</summary>
    public static string Banner()
    {
        var feed = HUD.Instance?.TopLeftFeed;
        return feed?.gameObject.GetComponentsInChildren<Text>(false).Select(t => t.text).FirstOrDefault(t => t.Length > 0);
    }

    /// <summary>What the mod drew on screen this frame, in order.</summary>
    public static List<string> Screen() => GUI.Drawn.Where(d => !string.IsNullOrEmpty(d.Text)).Select(d => d.Text).ToList();

    public static string Hint() => Screen().FirstOrDefault(t => t.Contains("[E]") || t.Contains("run this corner"));

    /// <summary>The phone notifications sent since the last call.</summary>
    public static List<string> News()
    {
        var sent = NotificationsManager.Instance.Sent;
        var list = sent.Skip(_newsSeen).Select(n => n.Title + ": " + n.Subtitle).ToList();
        _newsSeen = sent.Count;
        return list;
    }

    public static S1API.PhoneApp.PhoneApp App => S1API.PhoneApp.PhoneApp.Apps.FirstOrDefault(a => a.Title == "Turf");

    /// <summary>The Turf app's visible texts.</summary>
    public static List<string> AppTexts() =>
        App.Container.GetComponentsInChildren<Text>(false).Select(t => t.text).Where(t => t.Length > 0).ToList();

    /// <summary>Taps a button on the Turf app's screen.</summary>
    public static void Tap(string button)
    {
        var b = App.Container.GetComponentsInChildren<Button>(true).First(x => x.gameObject.name == button);
        b.onClick.Invoke();
        Frame();
    }

    /// <summary>A customer takes product from the player; the game's handover runs.</summary>
    public static void HandOver(int bags)
    {
        var items = new Il2CppSystem.Collections.Generic.List<ItemInstance>();
        items.Add(new ProductItemInstance { ID = "ogkush", Quantity = bags, Amount = 1 });
        Buyer.ProcessHandover(items, true);
    }

    public static string Colour(Renderer r) => r != null ? "#" + ColorUtility.ToHtmlStringRGB(r.sharedMaterial.color) : "none";

    /// <summary>The band the player wears, and the cloth on a block's flag.</summary>
    public static Renderer Band() => Me.gameObject.GetComponentsInChildren<Renderer>(true).FirstOrDefault(r => r.gameObject.name == "TurfBand");

    public static Renderer Cloth(int block) =>
        Resources.FindObjectsOfTypeAll<Renderer>().FirstOrDefault(r => r.gameObject.name == "Cloth" && r.transform.parent.gameObject.name == "TurfFlag_" + Names[block]);

    public static float Bank => S1API.Money.Money.GetOnlineBalance();

    public static string SaveFile(string folder) => Path.Combine(folder, "Mods", "FortifyTurfWars.json");

    public static int BlockNamed(string text) => Array.FindIndex(Names, n => text.Contains(" " + n + " "));
}
