using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Il2CppFishNet;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Managing;
using Il2CppScheduleOne.Persistence;
using MelonLoader;
using UnityEngine;
using UnityEngine.Events;

namespace S2_TW.FybCommon;

/// <summary>
/// What the Fortify mods share: their data kept with the save and the load, save and unload events
/// around it; state and requests between the host and his guests; the phone notification, the
/// hint line and other small drawing; and reading keys.
/// </summary>
internal static class FortifyApi
{
    static MelonMod _mod;
    static string _id, _title, _icon;
    static string[] _prefixes;
    static Dictionary<string, string> _data = new();
    static readonly Dictionary<string, string> Shared = new();
    static readonly Dictionary<string, List<string>> Requests = new();
    static readonly Dictionary<string, Material> Materials = new();
    static NetworkManager _net;

    public static event Action AfterLoad, BeforeSave, Unloaded;

    /// <summary>True once this save's data has been read, until the game unloads.</summary>
    public static bool DataReady { get; private set; }

    /// <summary>Dev keys are on when FORTIFY_DEV_KEYS is 1 at start.</summary>
    public static bool DevKeys { get; set; }

    /// <summary>
    /// Ties a mod to the game's load, save and unload. Its keys start with one of the prefixes.
    /// Throws when the game's load or save manager isn't there, so the mod knows it can't run.
    /// </summary>
    public static void Init(MelonMod mod, string id, string title, string[] prefixes)
    {
        var load = LoadManager.Instance ?? throw new InvalidOperationException("the game's load manager isn't there");
        var save = SaveManager.Instance ?? throw new InvalidOperationException("the game's save manager isn't there");
        _mod = mod; _id = id; _title = title; _prefixes = prefixes ?? Array.Empty<string>();
        DevKeys = Environment.GetEnvironmentVariable("FORTIFY_DEV_KEYS") == "1";
        load.onLoadComplete.AddListener(new UnityAction(Loaded));
        save.onSaveStart.AddListener(new UnityAction(Saving));
        load.onPreSceneChange.AddListener(new UnityAction(Unloading));
    }

    static string DataFile => Path.Combine(LoadManager.Instance.LoadedGameFolderPath ?? ".", "Mods", _id + ".json");

    static void Loaded()
    {
        _data = new Dictionary<string, string>();
        try
        {
            if (File.Exists(DataFile)) _data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(DataFile)) ?? new();
        }
        catch (Exception e) { _mod.LoggerInstance.Warning(_title + ": couldn't read the saved data (" + e.Message + ")."); }
        DataReady = true;
        AfterLoad?.Invoke();
    }

    static void Saving()
    {
        if (!DataReady) return;
        BeforeSave?.Invoke();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
            File.WriteAllText(DataFile, JsonSerializer.Serialize(_data));
        }
        catch (Exception e) { _mod.LoggerInstance.Warning(_title + ": couldn't save its data (" + e.Message + ")."); }
    }

    static void Unloading()
    {
        if (!DataReady && !InGame) return;
        DataReady = false;
        Shared.Clear();
        Requests.Clear();
        Unloaded?.Invoke();
    }

    public static string GetData(string key) => _data.TryGetValue(key, out var v) ? v : null;
    public static void SetData(string key, string value) => _data[key] = value;

    public static bool InGame { get { var l = LoadManager.Instance; return l != null && l.IsGameLoaded; } }

    /// <summary>Once a frame: reads the mouse, and joins the network once there is one.</summary>
    public static void Frame()
    {
        Ui.Capture();
        var net = InstanceFinder.NetworkManager;
        if (net == null || net == _net) return;
        _net = net;
        net.RegisterClientBroadcast(_id + "/state", OnState);
        net.RegisterServerBroadcast(_id + "/request", OnRequest);
        net.RemoteClientJoined += c => { foreach (var kv in Shared) net.BroadcastToClients(_id + "/state", kv.Key + "\n" + kv.Value, c); };
    }

    public static bool IsGuest => InstanceFinder.IsClient && !InstanceFinder.IsServer;
    public static bool IsHost => !IsGuest;

    /// <summary>The host's state under a key, sent to every guest; a guest reads it with SharedState.</summary>
    public static void ShareState(string key, string value)
    {
        Shared[key] = value;
        if (InstanceFinder.IsServer) InstanceFinder.NetworkManager.BroadcastToClients(_id + "/state", key + "\n" + value);
    }

    public static string SharedState(string key) => Shared.TryGetValue(key, out var v) ? v : null;

    static void OnState(string msg)
    {
        int cut = msg.IndexOf('\n');
        if (cut > 0) Shared[msg.Substring(0, cut)] = msg.Substring(cut + 1);
    }

    static void OnRequest(NetworkConnection from, string msg)
    {
        int cut = msg.IndexOf('\n');
        if (cut > 0) Queue(msg.Substring(0, cut), msg.Substring(cut + 1));
    }

    static void Queue(string key, string payload)
    {
        if (!Requests.TryGetValue(key, out var list)) Requests[key] = list = new List<string>();
        list.Add(payload);
    }

    /// <summary>A request to the host under a key; on the host it's queued for himself.</summary>
    public static void SendRequest(string key, string payload)
    {
        if (IsGuest) InstanceFinder.NetworkManager.BroadcastToServer(_id + "/request", key + "\n" + payload);
        else Queue(key, payload);
    }

    /// <summary>The requests that came in under a key since the last call, oldest first.</summary>
    public static List<string> TakeRequests(string key)
    {
        if (!Requests.TryGetValue(key, out var list)) return new List<string>();
        Requests.Remove(key);
        return list;
    }

    public static void SetNotifyIcon(string itemId) => _icon = itemId;

    /// <summary>The game's phone notification, with the mod's icon.</summary>
    public static void Notify(string title, string text)
    {
        var icon = Il2CppScheduleOne.Registry.GetItem(_icon)?.Icon;
        Il2CppScheduleOne.UI.NotificationsManager.Instance?.SendNotification(title, text, icon, 5f, true);
    }

    /// <summary>A line in the log for something that happened: what, where, how many and how it went.</summary>
    public static void LogEvent(string what, string where, int count, string detail) =>
        _mod?.LoggerInstance.Msg($"{_title} event: {what} at {where}" + (count > 0 ? $" ({count} involved)" : "") + ": " + detail + ".");

    /// <summary>The hint line, low in the middle of the screen. Nothing for no text.</summary>
    public static void Hint(string text)
    {
        if (string.IsNullOrEmpty(text)) return;
        var r = new Rect(Screen.width * 0.5f - 330f, Screen.height - 150f, 660f, 36f);
        Ui.Fill(r, new Color(0f, 0f, 0f, 0.65f));
        Ui.Text(r, text, 17, Color.white);
    }

    public static void UiFill(Rect r, Color c) => Ui.Fill(r, c);
    public static void UiText(Rect r, string text, int size, Color c, TextAnchor anchor, bool bold) => Ui.Text(r, text, size, c, anchor, bold);

    /// <summary>A glowing material in a colour, made once per key.</summary>
    public static Material Emissive(string key, Color colour, Color emission, float smooth)
    {
        if (Materials.TryGetValue(key, out var m) && m != null) return m;
        m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = key, color = colour };
        m.SetColor("_EmissionColor", emission);
        m.EnableKeyword("_EMISSION");
        m.SetFloat("_Smoothness", smooth);
        return Materials[key] = m;
    }

    /// <summary>Keeps an NPC's renderers from being culled while it's shown.</summary>
    public static void KeepDrawn(Il2CppScheduleOne.NPCs.NPC npc)
    {
        if (npc == null) return;
        foreach (var r in npc.GetComponentsInChildren<Renderer>(true)) r.allowOcclusionWhenDynamic = false;
    }

    /// <summary>The key the player interacts with.</summary>
    public static KeyCode UseKey => Il2CppScheduleOne.GameInput.InteractKey;
    public static bool KeyDown(KeyCode k) => Input.GetKeyDown(k);
    public static bool KeyHeld(KeyCode k) => Input.GetKey(k);
}

/// <summary>Pins an NPC in place, or lets it move again.</summary>
internal static class Pins
{
    public static void Set(Il2CppScheduleOne.NPCs.NPC npc, bool pinned)
    {
        var body = npc != null ? npc.GetComponent<Rigidbody>() : null;
        if (body != null) body.isKinematic = pinned;
    }
}
