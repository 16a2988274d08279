using FortifyTurfWars;
using Schedule2.Game;
using S2_TW.FybCommon;
using MelonLoader;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOneMap = Il2CppScheduleOne.Map.Map; // beat S1API.Map.Map
using S1DeadDrop = Il2CppScheduleOne.Economy.DeadDrop; // beat S1API.Map.DeadDrop
using S1Dev = Il2CppScheduleOne.DevUtilities;
using Player = Il2CppScheduleOne.PlayerScripts.Player;
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;
using CBehaviour = Il2CppScheduleOne.Combat.CombatBehaviour;

namespace FortifyTurfWars;

/// <summary>
/// Turf wars: the city's blocks belong to crews. Take the ones they hold by fighting for the corner,
/// and hold yours when a crew comes back for it. Owned blocks pay each morning, and holding all six
/// pays a quarter more.
/// </summary>
internal static class Turf
{
    /// <summary>
    /// None means no crew is staged. Staged means a crew stands on a rival corner and no one has
    /// attacked yet. War is taking a rival block, and Defend is holding one of yours against a
    /// counter-attack.
    /// </summary>
    private enum Phase { None, Staged, War, Defend }

    // ---------- The city ----------

    // Daily income per block if you run it.
    private static readonly int[] Incomes = { 250, 350, 500, 450, 600, 800 };

    // Who runs each block at the start of a new save.
    private static readonly CrewId[] Start = { CrewId.Benzies, CrewId.LosRojos, CrewId.BlueTide, CrewId.LosRojos, CrewId.BlueTide, CrewId.Benzies };
    // Whose home turf each block is (a crew fighting on its home block brings its boss as backup).
    private static readonly CrewId[] HomeOf = { CrewId.Benzies, CrewId.LosRojos, CrewId.BlueTide, CrewId.Nobody, CrewId.Nobody, CrewId.Nobody };

    /// <summary>
    /// Sorted by region after Build, so a block's index here matches its region only when every
    /// region 0 to 5 was built.
    /// </summary>
    public static readonly List<Block> Blocks = new();
    /// <summary>
    /// Owner holds one crew id per region (0 to 5). Load and Update refill it from Start whenever
    /// it is missing or not six long.
    /// </summary>
    public static TurfSave State = new();

    private static Phase _phase = Phase.None;
    private static Block _block;       // where the current fight is
    private static CrewId _enemy;      // owner we're fighting
    private static readonly List<Fighter> Active = new();
    private static bool _wave2;
    private static float _warStart;
    private static string _hint;
    /// <summary>
    /// Read by Rivals.Took inside Win and then cleared, so it must be set before Win runs.
    /// </summary>
    private static string _taker;       // who took the block (set before Win)

    /// <summary>The text shown while a turf war is on, or null.</summary>
    public static string Banner;

    /// <summary>The prompt for the corner you're near, unless a vanilla prompt has the key.</summary>
    public static string Hint => VanillaBusy() ? null : _hint;

    // A pole where the block's flag stands, with a cloth in its holder's colour.
    private static void MakeFlag(Block b)
    {
        b.Flag = new GameObject("TurfFlag_" + b.Name);
        b.Flag.transform.position = b.Centre;
        Schedule2.Prim.Part(b.Flag.transform, PrimitiveType.Cylinder, new Vector3(0f, 2.5f, 0f), new Vector3(0.08f, 2.5f, 0.08f), Mat(CrewId.Nobody), name: "Pole");
        b.Cloth = Schedule2.Prim.Part(b.Flag.transform, PrimitiveType.Cube, new Vector3(0.6f, 4.4f, 0f), new Vector3(1.1f, 0.7f, 0.03f), Mat(b.Owner), name: "Cloth").GetComponent<Renderer>();
    }

    private static Material Mat(CrewId c)
    {
        // Your crew's key also carries the colour index, so picking a new colour makes a new
        // material and leaves the old one cached under its own key.
        string key = "turf_flag_" + (int)c + (c == CrewId.You ? "_" + YourCrew.ColourIndex : "");
        return FortifyApi.Emissive(key, CrewInfo.Colour(c), CrewInfo.Colour(c) * 0.35f, 0.3f);
    }

    /// <summary>Repaint your corner markers (call after changing the crew's colour).</summary>
    public static void RefreshYourFlags()
    {
        foreach (Block b in Blocks) if (b.Owner == CrewId.You && b.Cloth != null) b.Cloth.sharedMaterial = Mat(CrewId.You);
    }

    // ---------- Save / reset ----------
    const string SaveKey = "TurfWars";

    /// <summary>Ready once the block layout has been built.</summary>
    public static bool Ready => _built;
    private static bool _built;
    /// <summary>
    /// Shared timer: it spaces out build retries every 2s before the layout exists, and spaces out
    /// Daily and UpdateThreat every 1s after.
    /// </summary>
    private static float _next;

    public static void Load()
    {
        // Reset runs first, so blocks are rebuilt from the freshly loaded State rather than left
        // with the previous save's owners.
        Reset();
        try
        {
            string json = FortifyApi.GetData(SaveKey);
            // A null deserialize result or a broken save both leave a fresh TurfSave rather than a
            // null State.
            if (!string.IsNullOrEmpty(json)) State = JsonSerializer.Deserialize<TurfSave>(json) ?? new TurfSave();
        }
        catch (Exception ex) { TurfCore.Log.Warning("Couldn't read the saved turf (" + ex.Message + "); starting fresh."); State = new TurfSave(); }

        // Build and Save index Owner by region 0 to 5, so any other length is replaced with the
        // starting owners.
        if (State.Owner == null || State.Owner.Length != 6)
        {
            State.Owner = new int[6];
            for (int i = 0; i < 6; i++) State.Owner[i] = (int)Start[i];
        }
    }

    public static void Save()
    {
        try
        {
            // Copies live ownership back by region. Build only keeps regions 0 to 5, so the index
            // is in range.
            for (int i = 0; i < Blocks.Count; i++) State.Owner[Blocks[i].Region] = (int)Blocks[i].Owner;
            FortifyApi.SetData(SaveKey, JsonSerializer.Serialize(State));
        }
        catch (Exception ex) { TurfCore.Log.Warning("Couldn't save the turf: " + ex.Message); }
    }

    public static void Reset()
    {
        // EndFight runs while Blocks is still populated and before State is replaced.
        EndFight(false);
        foreach (Block b in Blocks) if (b.Flag != null) UnityEngine.Object.Destroy(b.Flag);
        Blocks.Clear();
        _built = false;
        _threat = null;
        _threatAt = -1;
        _threatDeadline = -1;
        _threatAnnounced = false;
        _sharedThreatRegion = -1;
        _sharedThreatNow = false;
        YourCrew.Reset();
        Rivals.Reset();
        State = new TurfSave();
    }

    // False until the Cartel's data has actually arrived. Until then its status reads as unknown.
    private static bool CartelKnown()
    {
        try
        {
            var cartel = S1Dev.NetworkSingleton<Il2CppScheduleOne.Cartel.Cartel>.Instance;
            // An Unknown status counts as not known, and Update then holds back all turf logic.
            return cartel != null && cartel.Status != Il2CppScheduleOne.Cartel.ECartelStatus.Unknown;
        }
        catch { return true; }
    }

    // One key press, however the player's keys are bound.
    private static bool UseDown()
    {
        return !VanillaBusy() && FortifyApi.KeyDown(FortifyApi.UseKey);
    }

    // Something vanilla is holding onto the prompt, so ours steps aside.
    private static bool VanillaBusy()
    {
        try
        {
            var mgr = S1Dev.Singleton<Il2CppScheduleOne.Interaction.InteractionManager>.Instance;
            return mgr != null && (mgr.HoveredValidInteractableObject != null || mgr.HoveredInteractableObject != null);
        }
        catch { return false; }
    }

    // A corner that sits right on top of a dead drop fights the drop for the key, so corners keep
    // away from them. The drop positions are found once and cached.
    private static Vector3[] _drops;
    private static bool NearDeadDrop(Vector3 p, float r)
    {
        try
        {
            if (_drops == null)
            {
                List<Vector3> found = new();
                foreach (S1DeadDrop drop in UnityEngine.Object.FindObjectsByType<S1DeadDrop>(FindObjectsSortMode.None))
                    if (drop != null) found.Add(drop.transform.position);
                // With no drops found, nothing is cached and the scan runs again on the next call.
                if (found.Count == 0) return false;
                _drops = found.ToArray();
            }
            foreach (Vector3 d in _drops)
            {
                Vector3 off = d - p;
                // Height is ignored, so only the ground-plane distance counts.
                off.y = 0f;
                if (off.magnitude < r) return true;
            }
        }
        catch { }
        return false;
    }

    // ---------- Build ----------

    private static void Build()
    {
        Il2CppScheduleOneMap map = S1Dev.Singleton<Il2CppScheduleOneMap>.Instance;
        if (map == null || map.Regions == null) return;
        Blocks.Clear();
        for (int i = 0; i < map.Regions.Length; i++)
        {
            Il2CppScheduleOne.Map.MapRegionData reg = map.Regions[i];
            if (reg == null) continue;
            int ri = (int)reg.Region;
            // Incomes, Start, HomeOf and State.Owner have six entries, so other regions are
            // skipped.
            if (ri < 0 || ri > 5) continue;
            Il2CppReferenceArray<Il2CppScheduleOne.Economy.DeliveryLocation> locs = reg.RegionDeliveryLocations;
            if (locs == null || locs.Length == 0) continue;

            // Starting from the middle of the region's delivery locations, take the first that isn't
            // within 30m of a property or 18m of a dead drop; if none is clear, keep the middle one.
            Il2CppScheduleOne.Economy.DeliveryLocation pick = locs[locs.Length / 2];
            // Wraps around from the middle. With 7 locations the order is 3,4,5,6,0,1,2.
            for (int v = 0; v < locs.Length; v++)
            {
                Il2CppScheduleOne.Economy.DeliveryLocation d = locs[(locs.Length / 2 + v) % locs.Length];
                // Nulls are skipped, but if none pass, the middle location stands even if it sits
                // near a property or drop.
                if (d != null && !NearProperty(d.transform.position, 30f) && !NearDeadDrop(d.transform.position, 18f)) { pick = d; break; }
            }

            // A delivery location's anchor is its customer stand point if it has one.
            Vector3 raw = pick.CustomerStandPoint != null ? pick.CustomerStandPoint.position : pick.transform.position;
            // Snap the spot to walkable ground about 5.5m off, so there's room for a fight there;
            // if nothing works, fall back to the plain point.
            Vector3 corner = raw;
            for (int sa = 0; sa < 6; sa++)
            {
                // Six tries 60° apart cover the full circle. The start angle shifts 47° per region
                // index, so region 2 tries 94°, 154°, 214° and so on.
                float ang = (i * 47f + sa * 60f) * Mathf.Deg2Rad;
                // A spot found by NavPoint more than 1.5m above or below the anchor is rejected,
                // so the corner is not snapped onto a roof or a lower level.
                if (World.NavPoint(raw + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * 5.5f, 2f, out Vector3 spot)
                    && Mathf.Abs(spot.y - raw.y) < 1.5f) { corner = spot; break; }
            }
            Vector3 cen = Vector3.zero; int con = 0; foreach (var d in locs) if (d != null) { cen += d.transform.position; con++; }
            Block b = new()
            {
                Region = ri, Name = reg.Name, Spot = pick.LocationName, Corner = corner,
                Income = Incomes[ri], Owner = (CrewId)State.Owner[ri],
                Centre = con > 0 ? cen / con : corner,
            };
            MakeFlag(b);
            Blocks.Add(b);
        }
        Blocks.Sort((a, b) => a.Region.CompareTo(b.Region));
        // Only a layout with at least one block counts as built; otherwise it is tried again.
        _built = Blocks.Count > 0;
        // If no block was built, _built stays false and Update retries the build 2s later.
        if (_built) TurfCore.Log.Msg("Turf: " + string.Join(", ", Blocks.ConvertAll(b => $"{b.Name} ({CrewInfo.Title(b.Owner)}, corner {b.Spot})")));
    }

    // ---------- Reading the air between hosts ----------

    // A guest only watches; the host is the one that runs the fights. We trust what the host says
    // about who owns what, because there has to be one answer and it has to be the same for everyone.
    private const string ShareKey = "turf";
    private const string TakeKey = "turf_take";

    /// <summary>
    /// Whether a threat is on right now, and the corner it's on. On a guest this reads what the host
    /// last shared.
    /// </summary>
    public static Block Threatened(out bool now)
    {
        // The host answers from its own threat fields. A guest answers from the last shared line
        // and matches the region against its own Blocks.
        if (!FortifyApi.IsGuest) { now = _threatAnnounced; return _threat; }
        now = _sharedThreatNow;
        return Blocks.Find(b => b.Region == _sharedThreatRegion);
    }

    private static string _lastShared;
    private static float _nextShare;

    private static void SetOwner(Block b, CrewId c)
    {
        b.Owner = c;
        State.Owner[b.Region] = (int)c;
        // Updates the block, the save array and the marker together, so ownership never differs
        // between them.
        if (b.Cloth != null) b.Cloth.sharedMaterial = Mat(c);
    }

    /// <summary>How many of the six your crew holds, for the communicator display.</summary>
    public static int Held()
    {
        int n = 0;
        foreach (Block b in Blocks) if (b.Owner == CrewId.You) n++;
        return n;
    }

    /// <summary>What your corners will pay each morning if nothing changes.</summary>
    public static int DailyIncome()
    {
        int n = 0;
        foreach (Block b in Blocks) if (b.Owner == CrewId.You) n += b.Income;
        // Run all six and every corner pays a quarter more.
        return Held() == 6 ? (int)(n * 1.25f) : n;
    }

    // ---------- Every frame ----------

    public static void Update()
    {
        bool guest = FortifyApi.IsGuest;
        // A guest does not wait for DataReady. Its ownership comes from the host's shared line.
        if (!guest && !FortifyApi.DataReady) return;

        if (!_built)
        {
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 2f;
            // A guest fills in the starting owners so Build can index State.Owner. The host's next
            // shared line overwrites them.
            if (guest && (State.Owner == null || State.Owner.Length != 6))
            {
                State.Owner = new int[6];
                for (int i = 0; i < 6; i++) State.Owner[i] = (int)Start[i];
            }
            Build();
            return;
        }

        // Rival updates run even while the Cartel status is unknown, and any exception from them
        // is swallowed.
        try { Rivals.Update(); } catch { }

        if (guest) { GuestUpdate(); return; }

        if (!CartelKnown())
        {
            _hint = null;
            Banner = null;
            try { if (Player.Local != null) ParkIdle(); } catch { }
            // A fight in progress is ended as a loss without changing ownership when the Cartel
            // status turns unknown.
            if (_phase != Phase.None) EndFight(false);
            return;
        }

        _hint = null;
        if (FortifyApi.DevKeys && FortifyApi.KeyDown(KeyCode.Semicolon)) DevThreat();

        Player me = Player.Local;
        if (me == null) return;
        Banner = null;

        // StageNearest runs first, so a crew staged this frame is handled by UpdateStaged in the
        // same frame.
        if (_phase == Phase.Staged || _phase == Phase.None) StageNearest(me);
        if (_phase == Phase.Staged) UpdateStaged(me);
        else if (_phase == Phase.War || _phase == Phase.Defend) UpdateFight(me);

        HostShare();
        ParkIdle();

        if (Time.unscaledTime >= _next)
        {
            _next = Time.unscaledTime + 1f;
            Daily();
            UpdateThreat(me);
        }
    }

    // Nothing solid between the player's eyes and the corner.
    private static bool InSight(Player me, Vector3 corner)
    {
        try
        {
            Vector3 eye = me.transform.position + Vector3.up * 1.6f;
            Vector3 to = corner + Vector3.up * 1.4f - eye;
            // The ray stops 1m short of the corner and tests layer 1 only, ignoring triggers.
            // Whatever stands on the corner itself does not block the view.
            return !Physics.Raycast(eye, to.normalized, to.magnitude - 1f, 1, QueryTriggerInteraction.Ignore);
        }
        catch { return true; }
    }

    // The player is level with the corner, not loading, and not inside a property.
    private static bool CanAct(Player me, Vector3 corner)
    {
        try
        {
            // More than 2.5m above or below the corner counts as out of reach, such as on a roof
            // or a level below.
            if (me == null || Mathf.Abs(me.transform.position.y - corner.y) > 2.5f) return false;
            var load = S1Dev.Singleton<Il2CppScheduleOne.Persistence.LoadManager>.Instance;
            if (load != null && load.IsLoading) return false;
            if (me.CurrentProperty != null) return false;
        }
        catch { }
        // If a check throws, the player is allowed to act.
        return true;
    }

    // A property, or its spawn point, within range.
    private static bool NearProperty(Vector3 p, float range)
    {
        try
        {
            var props = Il2CppScheduleOne.Property.Property.Properties;
            if (props == null) return false;
            float r2 = range * range;
            for (int i = 0; i < props.Count; i++)
            {
                var prop = props[i];
                if (prop == null) continue;
                if ((prop.transform.position - p).sqrMagnitude < r2) return true;
                if (prop.SpawnPoint != null && (prop.SpawnPoint.position - p).sqrMagnitude < r2) return true;
            }
        }
        catch { }
        return false;
    }

    // Distance from the nearest player to a point.
    private static float Near(Vector3 p)
    {
        Player near = World.NearestPlayer(p);
        // With no player, the distance is float.MaxValue, so every "closer than" test fails.
        return near != null ? Vector3.Distance(near.transform.position, p) : float.MaxValue;
    }

    // A rival block that matters tonight. _threat is host-only: on a guest it stays null.
    private static Block _threat;
    private static CrewId _threatCrew;
    private static bool _threatAnnounced;
    /// <summary>
    /// Minutes since day 0. For example, day 3 at 20:30 gives 3×1440+1230 = 5550.
    /// </summary>
    private static int _threatAt = -1;      // day*1440+minute the attack is announced
    private static int _threatDeadline = -1;// once announced, when we lose it if nobody shows

    private static string _sharedThreat = "";
    private static int _sharedBlock = -1;
    private static int _sharedThreatRegion = -1;
    private static bool _sharedThreatNow;

    /// <summary>The threat line for the communicator and the news.</summary>
    public static string ThreatLine() => FortifyApi.IsGuest
        ? (string.IsNullOrEmpty(_sharedThreat) ? "Quiet for now." : _sharedThreat)
        : _threat == null ? (Held() > 0 ? "Quiet for now." : "Take a corner to start your empire.")
        : _threatAnnounced ? CrewInfo.Title(_threatCrew) + " are hitting " + _threat.Name + "! Get there."
        : $"Word is {CrewInfo.Name(_threatCrew)} want {_threat.Name} back.";

    private static readonly List<Fighter> _cleanup = new();

    private static readonly Dictionary<Fighter, float> _millAt = new();

    // A fighter that has been under the map, out of the players' reach, since this time.
    private static readonly Dictionary<Fighter, float> _lowSince = new();

    private static float _stagedAt;
    private static int _restages;
    private static float _nextRescue;

    // ---------- Staging a fight ----------

    // A staged fighter that isn't fighting wanders a little around the corner now and then.
    private static void Mill(Fighter f)
    {
        if (_block == null || !f.Up) return;
        if (_millAt.TryGetValue(f, out float at) && Time.unscaledTime < at) return;
        // Each fighter picks a new spot within 3.2m of the corner every 4 to 9 seconds.
        _millAt[f] = Time.unscaledTime + UnityEngine.Random.Range(4f, 9f);
        Vector2 off = UnityEngine.Random.insideUnitCircle * 3.2f;
        f.MoveTo(World.CornerPoint(_block.Corner, new Vector3(off.x, 0f, off.y)));
    }

    private static void StageNearest(Player me)
    {
        // Need a player reasonably near a block to kick off a fight.
        Block best = null; float bestD = 110f;
        foreach (Block b in Blocks)
        {
            // Only rival-held blocks can be staged; yours and unowned ones are skipped.
            if (b.Owner == CrewId.You || b.Owner == CrewId.Nobody) continue;
            float d = Near(b.Corner);
            if (d < bestD) { bestD = d; best = b; }
        }
        // Staging starts within 110m but is dropped only when nobody is within 140m. The gap keeps
        // a crew from flickering in and out at the edge.
        if (_phase == Phase.Staged && (best == null || best != _block))
        {
            if (_block != null && Near(_block.Corner) < 140f) return; // someone's still there
            EndFight(false);
        }
        if (_phase == Phase.None && best != null)
        {
            _restages = 0; // back on the corner, the restage counter starts over
            Stage(best);
        }
    }

    private static void Stage(Block b)
    {
        _block = b;
        _enemy = b.Owner;
        _wave2 = false;
        Active.Clear();
        _lowSince.Clear();
        _millAt.Clear();

        // Three stand on the corner first; slots 3 and up are the backup wave.
        for (int slot = 0; slot < 3; slot++)
        {
            Fighter f = Recruit(_enemy, slot);
            if (f == null) continue;
            // Slots 0, 1 and 2 stand 120° apart, 1.6m out from the corner.
            Vector3 pt = World.CornerPoint(b.Corner, Quaternion.Euler(0f, slot * 120f, 0f) * Vector3.forward * 1.6f);
            f.WarpTo(pt);
            f.Show(true);
            f.Face(b.Corner);
            // Baseline for the provocation check in UpdateStaged, which fires when a fighter loses
            // more than 1 health.
            f.StartHp = f.Health;
            Active.Add(f);
        }
        _phase = Phase.Staged;
        _stagedAt = Time.unscaledTime;
    }

    /// <summary>
    /// A fighter for the crew: a pooled cartel goon for the Benzies, otherwise the crew's own member
    /// in that slot. Armed and given some loot.
    /// </summary>
    private static Fighter Recruit(CrewId c, int slot)
    {
        Fighter f = null;
        if (c == CrewId.Benzies)
        {
            try
            {
                var mgr = S1API.Cartel.Cartel.Instance?.GoonPool;
                // An empty goon pool yields no fighter, so a Benzies stage can come up short or
                // empty.
                if (mgr == null || mgr.AvailableGoonCount <= 0) return null;
                S1API.Cartel.CartelGoon g = mgr.SpawnGoon(GoonHolding());
                if (g == null) return null;
                f = new Fighter(g);
            }
            catch { return null; }
        }
        else
        {
            RivalNpc[] pool = Crews.Of(c);
            // Crew members are tied to slot indexes, so a dead or missing member leaves that slot
            // empty.
            if (pool == null || slot < 0 || slot >= pool.Length || !Crews.Alive(pool[slot])) return null;
            Crews.Walker(pool[slot], true);
            f = new Fighter(pool[slot]);
        }
        f.Revive();
        f.StandDown();
        // Slots 3 and up ask for the backup-wave gun.
        f.Weapon = Fighter.RandomGun(slot >= 3);
        // One of the crew visibly heavier than the rest: a shotgun and more health.
        if (c != CrewId.Benzies && slot == 5)
        {
            // Slot 5 is only recruited in home-turf backup, so this heavier fighter is the boss
            // who arrives there.
            f.Weapon = Fighter.Shotgun;
            try
            {
                var hp = f.Native?.Health;
                if (hp != null) { hp.MaxHealth = 260f; hp.RestoreHealth(); }
            }
            catch { }
        }
        Loot(f);
        return f;
    }

    // Where a cartel goon is spawned before it's warped to the corner.
    private static Vector3 GoonHolding() => new Vector3(56f, 0.8f, 26f);

    private static void Loot(Fighter f)
    {
        // Empty the fighter's pockets, then ~80% for a wad of cash and ~35% for a spare gun matching
        // what they carry, so each fight pays out differently.
        try
        {
            var inv = f.Native?.Inventory;
            if (inv == null) return;
            var slots = inv.ItemSlots;
            // Each slot is cleared on its own, so one failing slot does not stop the rest.
            if (slots != null) for (int i = 0; i < slots.Count; i++) { try { slots[i]?.ClearStoredInstance(false); } catch { } }
            if (UnityEngine.Random.value < 0.80f) inv.AddRandomCashInstance();
            if (UnityEngine.Random.value < 0.35f)
            {
                var w = Il2CppScheduleOne.Registry.GetItem(ArsenalLink.ItemOf(f.Weapon) ?? (f.Weapon == Fighter.Shotgun ? "pumpshotgun" : f.Weapon == Fighter.Revolver ? "revolver" : "m1911"))
                            ?.GetDefaultInstance(1);
                if (w != null && inv.CanItemFit(w)) inv.InsertItem(w, true);
            }
        }
        catch { }
    }

    private static void UpdateStaged(Player me)
    {
        if (_block == null) { _phase = Phase.None; return; }
        float dPlayer = Near(_block.Corner);
        float dLocal = Vector3.Distance(me.transform.position, _block.Corner);
        if (!CanAct(me, _block.Corner)) dLocal = float.MaxValue;

        bool provoked = false;
        bool hostTook = false;
        string hostTaker = null;
        foreach (string payload in FortifyApi.TakeRequests(TakeKey))
        {
            string[] f = (payload ?? "").Split(';'); // "region;takerName"
            // Only requests for the block staged here count. A request without a name credits
            // "Friend".
            if (int.TryParse(f[0], out int region) && region == _block.Region) { hostTook = true; hostTaker = f.Length > 1 && f[1].Length > 0 ? f[1] : "Friend"; }
        }

        // For 2.5s after staging, hits and downs do not count as provocation.
        bool gotSpooked = Time.unscaledTime - _stagedAt > 2.5f; // give the reactions a moment to die down
        // Despawned fighters drop out, so an emptied corner shows Active.Count == 0.
        Active.RemoveAll(f => !f.Spawned);

        // Nobody left on the corner: stage a fresh crew there once a few seconds have passed. While the
        // crew still has members alive, that only happens a few times.
        bool enemyAlive = _enemy == CrewId.Benzies;
        RivalNpc[] pool = Crews.Of(_enemy);
        if (pool != null) for (int i = 0; i < 3 && i < pool.Length; i++) if (Crews.Alive(pool[i])) { enemyAlive = true; break; }
        // A restage waits 5s after the last one, and only while the block still belongs to the
        // crew. With members alive it happens at most 6 times in a row; once none are alive it
        // repeats without limit.
        if (Active.Count == 0 && (_restages < 6 || !enemyAlive) && Time.unscaledTime - _stagedAt > 5f && _block.Owner == _enemy)
        {
            if (enemyAlive) _restages++;
            Stage(_block);
            if (Active.Count > 0) TurfCore.Log.Msg($"Turf: {_block.Name} crew back on the corner ({Active.Count}).");
            return;
        }

        foreach (Fighter f in Active)
        {
            // Within 45m, one fighter down or hurt starts the war even without the key press.
            if (gotSpooked && dPlayer < 45f)
            {
                if (!f.Up || f.Health < f.StartHp - 1f) { provoked = true; break; }
            }
            if (!f.Fighting)
            {
                if (dPlayer < 12f) f.Face(me.transform.position);
                else Mill(f);
            }
        }

        // An empty corner can be claimed outright, with no fight, by the local player within 8m or
        // by a guest's take request.
        if (Active.Count == 0 && ((dLocal < 8f) || hostTook))
        {
            // The corner lost its crew: it's yours for the taking.
            _hint = $"[{FortifyApi.UseKey}] Claim {_block.Name} ({CrewInfo.Name(_enemy)} left this corner unguarded)";
            if (hostTook || UseDown()) { _taker = hostTook ? hostTaker : Rivals.MyName; Win(); }
            return;
        }
        if (dLocal < 8f && Active.Count > 0) _hint = $"[{FortifyApi.UseKey}] Take {_block.Name} from {CrewInfo.Name(_enemy)}";
        else if (dLocal < 35f && Active.Count > 0 && (dLocal < 12f || InSight(me, _block.Corner))) _hint = $"{CrewInfo.Title(_enemy)} run this corner ({_block.Name}). Walk up to them and press {FortifyApi.UseKey} to take it.";

        // Nothing happens unless the crew was provoked, a guest asked, or the local player pressed
        // the key within 8m.
        if (!provoked && !hostTook && !(dLocal < 8f && UseDown())) return;

        // Who takes the block: the guest who asked, you if you pressed the key, otherwise whoever is
        // nearest the corner.
        if (hostTook) _taker = hostTaker;
        else if (dLocal < 8f && !provoked) _taker = Rivals.MyName;
        else
        {
            try
            {
                Player near = World.NearestPlayer(_block.Corner);
                _taker = near != null && !string.IsNullOrWhiteSpace(near.PlayerName) ? near.PlayerName : Rivals.MyName;
            }
            catch { _taker = Rivals.MyName; }
        }

        StartWar(me, false);
    }

    /// <summary>Start the fight where the corner is.</summary>
    private static void StartWar(Player me, bool defend)
    {
        _phase = defend ? Phase.Defend : Phase.War;
        _warStart = Time.unscaledTime;
        _wave2 = false;
        foreach (Fighter f in Active) f.TuneGun(0.42f);
        FortifyApi.Notify("Turf war", defend ? CrewInfo.Title(_enemy) + " are hitting your " + _block.Name + " corner. Hold it!" : $"You're taking {_block.Name} from {CrewInfo.Name(_enemy)}. Expect backup.");
        TurfCore.Log.Msg($"Turf: war at {_block.Name} against {CrewInfo.Name(_enemy)} ({Active.Count} on the corner).");
    }

    // ---------- The fight itself ----------

    private static void UpdateFight(Player me)
    {
        // Keep every standing fighter visible.
        if (Time.unscaledTime >= _nextVisGuard)
        {
            _nextVisGuard = Time.unscaledTime + 1f;
            foreach (Fighter f in Active)
            {
                try { if (f.Up && f.Native != null && !f.Native.isVisible) f.Show(true); } catch { }
            }
        }

        if (_block == null) { EndFight(false); return; }
        float dPlayer = Near(_block.Corner);
        int up = 0;
        // Stuck-fighter checks run every 2s, not every frame.
        bool rescue = Time.unscaledTime >= _nextRescue;
        if (rescue) _nextRescue = Time.unscaledTime + 2f;
        foreach (Fighter f in Active)
        {
            if (!f.Up) continue;
            up++;
            if (rescue) Rescue(f);
            f.TuneGun(0.42f);
            // An idle fighter is re-aimed at the nearest player on every 30th frame, starting 1.5s
            // into the war.
            if (!f.Fighting && Time.unscaledTime - _warStart > 1.5f && Time.frameCount % 30 == 0) f.Attack(World.NearestPlayer(f.Position));
        }

        try { Cops.Tick(Active); } catch { }

        Banner = $"TURF WAR  {_block.Name}:  {(YourCrew.Named ? YourCrew.Title.ToUpperInvariant() + " " : "")}vs {CrewInfo.Title(_enemy)}   {up} left{(_wave2 ? "" : " + backup coming")}";

        // Loss checks run before backup and win, so a wipe or retreat in the same frame counts as
        // a loss.
        if (World.AllPlayersDown()) { Lose(_phase == Phase.Defend ? "You went down defending the corner." : "You went down. They keep the corner."); return; }
        if (dPlayer > 140f) { Lose(_phase == Phase.Defend ? "You left your corner." : "You ran. They keep the corner."); return; }
        // 420s, which is seven minutes of fighting, before the crew holds out.
        if (Time.unscaledTime - _warStart > 420f) { Lose("They held you off."); return; }

        // Backup arrives once when at most one first-wave fighter is standing. Defence sets _wave2
        // beforehand, so it never gets backup.
        if (!_wave2 && up <= 1)
        {
            // Backup: two more, or three with the boss on the crew's home turf.
            _wave2 = true;
            // Home-turf backup adds slot 5, the boss, and only when attacking.
            bool home = _phase == Phase.War && HomeOf[_block.Region] == _enemy;
            int came = 0;
            // Slots 3 and 4, or 3 to 5 on home turf. Any recruit that fails is skipped.
            for (int slot = 3; slot < (home ? 6 : 5); slot++)
            {
                Fighter f = Recruit(_enemy, slot);
                if (f == null) continue;
                World.RingPoint(_block.Corner, 28f, 40f, out Vector3 pt);
                f.WarpTo(pt);
                f.Show(true);
                f.TuneGun(0.42f);
                f.Attack(World.NearestPlayer(pt));
                Active.Add(f);
                came++;
            }
            // On home turf the boss is one of the arrivals, hence came - 1 in the notice.
            if (came > 0)
                FortifyApi.Notify("Backup", home ? $"{CrewInfo.Boss(_enemy)} rolled up with {came - 1} more. Their home turf." : $"{came} more of {CrewInfo.Name(_enemy)} are coming.");
        }
        else if (_wave2 && up == 0)
        {
            // A win needs backup to have arrived and every fighter down.
            if (_phase == Phase.Defend) Defended();
            else Win();
        }
    }

    /// <summary>
    /// A fighter stuck under the map, out of every player's reach for six seconds, is brought back up
    /// near the corner.
    /// </summary>
    private static void Rescue(Fighter f)
    {
        try
        {
            Vector3 pos = f.Position;
            // A fighter only counts as stuck when it is more than 1.2m below the corner and
            // covered. An unset position of zero is ignored.
            if (_block == null || pos == Vector3.zero || pos.y > _block.Corner.y - 1.2f || !World.Covered(pos)) return;
            Player near = World.NearestPlayer(pos);
            if (near != null)
            {
                Vector3 pp = near.transform.position;
                bool playerLow = pp.y < _block.Corner.y - 1.2f || World.Covered(pp);
                // 4900 is 70m squared. A player also underground within 70m, or one the fighter
                // can reach, means the fighter is not stuck, and its timer is cleared.
                if ((playerLow && (pp - pos).sqrMagnitude < 4900f) || World.Reaches(pos, pp)) { _lowSince.Remove(f); return; }
            }
            // The first low sighting only records the time, and the warp comes 6s later.
            if (!_lowSince.TryGetValue(f, out float since)) { _lowSince[f] = Time.unscaledTime; return; }
            if (Time.unscaledTime - since < 6f) return;
            _lowSince.Remove(f);
            World.RingPoint(_block.Corner, 12f, 24f, out Vector3 pt);
            f.WarpTo(pt);
            f.Show(true);
            f.Attack(World.NearestPlayer(pt));
            TurfCore.Log.Msg($"Turf: brought a fighter back up from under the map at {pos:F0}.");
        }
        catch { }
    }

    private static void Win()
    {
        Block b = _block;
        CrewId from = _enemy;
        SetOwner(b, CrewId.You);
        State.Taken++;
        try { Rivals.Took(b, _taker); } catch { }
        _taker = null;
        // Random.Range with ints excludes the upper end, so the stash is 600 to 1500 in steps of
        // 100.
        int stash = UnityEngine.Random.Range(6, 16) * 100;
        World.Pay("Turf: " + b.Name + " stash", stash, "Turf Wars");
        FortifyApi.Notify(b.Name + " is yours", $"{(YourCrew.Named ? YourCrew.Title : "You")} took it from {CrewInfo.Name(from)} and their ${stash:N0} stash. It pays ${b.Income:N0} every morning.");
        FortifyApi.LogEvent("Turf war", b.Name, Active.Count, "taken from " + CrewInfo.Name(from));
        TurfCore.Log.Msg($"Turf: you took {b.Name} from {CrewInfo.Name(from)}.");
        if (Held() == 6) FortifyApi.Notify("Kingpin", (YourCrew.Named ? YourCrew.Title + " run" : "You run") + " the whole town. Every block pays a quarter more.");
        // Counter-attacks are scheduled only after the first block is taken, two days out at the
        // earliest.
        if (State.NextAttackDay < 0) State.NextAttackDay = World.Day() + 2;
        EndFight(true);
    }

    private static void Defended()
    {
        State.Defended++;
        FortifyApi.Notify("Corner held", $"You fought {CrewInfo.Name(_enemy)} off your {_block.Name} corner.");
        FortifyApi.LogEvent("Turf defence", _block.Name, Active.Count, "held against " + CrewInfo.Name(_enemy));
        _threat = null; _threatAt = -1; _threatDeadline = -1;
        EndFight(true);
    }

    private static void Lose(string why)
    {
        FortifyApi.Notify("Turf war lost", why);
        // Only a lost defence changes ownership. A lost attack leaves the block with its crew.
        if (_phase == Phase.Defend && _block != null)
        {
            LoseBlock(_block, _enemy);
            _threat = null; _threatAt = -1; _threatDeadline = -1;
        }
        EndFight(false);
    }

    private static void LoseBlock(Block b, CrewId to)
    {
        SetOwner(b, to);
        State.Lost++;
        FortifyApi.Notify(b.Name + " lost", $"{CrewInfo.Title(to)} took {b.Name} from {(YourCrew.Named ? YourCrew.Title : "you")}.");
        FortifyApi.LogEvent("Turf lost", b.Name, 0, "taken by " + CrewInfo.Name(to));
    }

    private static void EndFight(bool won)
    {
        try { Cops.ReleaseAll(); } catch { }
        foreach (Fighter f in Active)
        {
            f.StandDown();
            // Crew members are hidden unless the fight was won and they are down. Those bodies go
            // to cleanup. Goons are despawned unless won and down, for the same reason.
            if (f.Own != null) { if (!won || f.Up) Crews.Hide(f.Own as RivalNpc); }
            else if (f.Up || !won) f.Despawn();
        }
        // After a win the bodies stay where they fell until the player walks away.
        if (won) _cleanup.AddRange(Active.FindAll(f => !f.Up));
        Active.Clear();
        _lowSince.Clear();
        _phase = Phase.None;
        _block = null;
        Banner = null;
    }

    // Bodies left from a won fight go once the player is 90m away.
    private static void Cleanup(Player me)
    {
        for (int i = _cleanup.Count - 1; i >= 0; i--)
        {
            Fighter f = _cleanup[i];
            if (Vector3.Distance(me.transform.position, f.Position) >= 90f) { if (f.Own != null) Crews.Hide(f.Own as RivalNpc); else f.Despawn(); _cleanup.RemoveAt(i); }
        }
    }

    // ---------- The world around the host ----------

    /// <summary>
    /// While the Benzies aren't around, their blocks go to the other crews. Once they are, they move in
    /// on Downtown and New Hampshire (once per save), unless they already hold a block.
    /// </summary>
    private static void BenziesGate()
    {
        if (Blocks.Count == 0) return;
        S2State flags = S2State.Current;
        if (!Gate.BenziesAround)
        {
            // Benzies blocks are handed over every tick while the Benzies are away: region 0 to
            // BlueTide, everything else to LosRojos.
            foreach (Block b in Blocks) if (b.Owner == CrewId.Benzies) SetOwner(b, b.Region == 0 ? CrewId.BlueTide : CrewId.LosRojos);
            return;
        }

        if (flags.Flag("benzies_turf")) return;
        // The flag is set before the ownership check, so if the Benzies already hold a block the
        // move-in never happens in this save.
        flags.SetFlag("benzies_turf");

        if (Blocks.Exists(b => b.Owner == CrewId.Benzies)) return;
        List<string> taken = new();
        foreach (int r in new[] { 0, 5 }) // Downtown, New Hampshire
        {
            Block b = Blocks.Find(x => x.Region == r);
            // Your blocks are never taken by the move-in.
            if (b != null && b.Owner != CrewId.You) { SetOwner(b, CrewId.Benzies); taken.Add(b.Name); }
        }
        if (taken.Count > 0) FortifyApi.Notify("Gang war", "The Benzies have moved in and taken " + string.Join(" and ", taken) + ".");
    }

    /// <summary>
    /// Rivals take each other's blocks every now and then, but never the block being fought over.
    /// </summary>
    private static void GangWar()
    {
        var live = Blocks.FindAll(b => b.Owner != CrewId.You && b.Owner != CrewId.Nobody);
        if (live.Count < 2) return;
        Block b = live[UnityEngine.Random.Range(0, live.Count)];
        // The draw is not redone, and the day is already marked, so that day passes without a gang
        // war.
        if (b == _block) return; // already ours to deal with
        List<CrewId> from = new() { CrewId.Benzies, CrewId.LosRojos, CrewId.BlueTide };
        // The attacker is never the current owner. With the Benzies away and LosRojos as owner,
        // only BlueTide is left.
        from.Remove(b.Owner);
        if (!Gate.BenziesAround) from.Remove(CrewId.Benzies);
        CrewId by = from[UnityEngine.Random.Range(0, from.Count)];
        CrewId lost = b.Owner;
        SetOwner(b, by);
        FortifyApi.Notify("Gang war", $"{CrewInfo.Title(by)} pushed {CrewInfo.Name(lost)} out of {b.Name}.");
        FortifyApi.LogEvent("Gang war", b.Name, 0, CrewInfo.Name(by) + " took it from " + CrewInfo.Name(lost));
    }

    /// <summary>
    /// The morning's takings, the midday gang war, and now and then a crew planning to hit one of
    /// your corners tonight.
    /// </summary>
    private static void Daily()
    {
        BenziesGate();
        Player me = Player.Local;
        if (me != null) Cleanup(me);
        int day = World.Day(), min = World.Minute();

        // Tribute at 07:00 or later, once per day. A day with no income still marks the day as
        // paid.
        if (min >= 420 && State.LastPayDay < day)
        {
            State.LastPayDay = day;
            int pay = DailyIncome();
            if (pay > 0)
            {
                World.Pay("Turf tribute", pay, $"{Held()} block(s)");
                State.Earned += pay;
                FortifyApi.Notify("Turf tribute", $"Your {Held()} block(s) paid ${pay:N0} into the bank.");
            }
        }

        // The day is marked before the 40% roll, so a failed roll means no gang war that day.
        if (min >= 720 && State.LastGangWarDay < day)
        {
            State.LastGangWarDay = day;
            if (UnityEngine.Random.value < 0.4f) GangWar();
        }

        // A crew decides, now and then, that one of your corners is theirs again.
        if (!Schedule2.Game.Peace.Quiet && _threat == null && Held() > 0 && State.NextAttackDay >= 0 && day >= State.NextAttackDay && min < 1140)
        {
            // Held() > 0 above guarantees at least one owned block for the random pick.
            var owned = Blocks.FindAll(b => b.Owner == CrewId.You);
            _threat = owned[UnityEngine.Random.Range(0, owned.Count)];
            List<CrewId> from = new() { CrewId.Benzies, CrewId.LosRojos, CrewId.BlueTide };
            if (!Gate.BenziesAround) from.Remove(CrewId.Benzies);
            _threatCrew = from[UnityEngine.Random.Range(0, from.Count)];
            // Announced from 19:00 to 22:59, since the upper end is excluded. A threat is picked
            // only before 19:00, so the announcement is still ahead.
            _threatAt = day * 1440 + UnityEngine.Random.Range(1140, 1380); // between 19:00 and 23:00
            _threatDeadline = -1;
            _threatAnnounced = false;
            // The next threat comes two or three days later.
            State.NextAttackDay = day + UnityEngine.Random.Range(2, 4);
            TurfCore.Log.Msg($"Turf: {CrewInfo.Name(_threatCrew)} plan to hit {_threat.Name} tonight.");
        }
    }

    private static void UpdateThreat(Player me)
    {
        if (_threat == null || _threatAt < 0) return;
        // If the block changed hands some other way, the threat is dropped.
        if (_threat.Owner != CrewId.You) { _threat = null; _threatAt = -1; return; } // already lost it

        int now = World.Day() * 1440 + World.Minute();
        if (!_threatAnnounced && now >= _threatAt)
        {
            _threatAnnounced = true;
            // One in-game hour to reach the corner after the announcement.
            _threatDeadline = now + 60;
            FortifyApi.Notify("They're coming", $"{CrewInfo.Title(_threatCrew)} are moving on your {_threat.Name} corner ({_threat.Spot}). Get there within the hour!");
        }

        if (!_threatAnnounced) return;

        // Stage the defence when a player arrives.
        if ((_phase == Phase.None || _phase == Phase.Staged) && Near(_threat.Corner) < 90f)
        {
            // A staged attack elsewhere is dropped, because defending takes over _block and
            // _enemy.
            if (_phase == Phase.Staged) EndFight(false);
            _block = _threat; _enemy = _threatCrew;
            Active.Clear(); _lowSince.Clear();
            // Slots 0 to 3. For non-Benzies crews, a dead member leaves its slot empty.
            for (int slot = 0; slot < 4; slot++) // four are enough to take a corner back off you
            {
                Fighter f = Recruit(_enemy, slot);
                if (f == null) continue;
                World.RingPoint(_block.Corner, 26f, 38f, out Vector3 pt);
                f.WarpTo(pt); f.Show(true); Active.Add(f);
            }
            _wave2 = true; // defending, so they're all there from the start
            // With no attackers available, the defence counts as held without a fight.
            if (Active.Count == 0) { Defended(); return; } // nobody could come: the corner held itself
            StartWar(me, true);
            return;
        }

        // Ownership is lost only while no fight is running. Arriving within 90m first stages the
        // defence instead.
        if (_phase == Phase.None && _threatDeadline > 0 && now > _threatDeadline)
        {
            // Didn't show. You lose it.
            LoseBlock(_threat, _threatCrew);
            _threat = null; _threatAt = -1; _threatDeadline = -1;
        }
    }

    // ---------- Sharing with guests ----------

    private static void HostShare()
    {
        // Shared with guests every half second, not every frame.
        if (Time.unscaledTime < _nextShare) return;
        _nextShare = Time.unscaledTime + 0.5f;

        // Regions missing from Blocks are sent as '0'. One character per region means every CrewId
        // value must stay between 0 and 9.
        char[] owners = new char[6];
        for (int i = 0; i < 6; i++) owners[i] = '0';
        foreach (Block b in Blocks) if (b.Region >= 0 && b.Region < 6) owners[b.Region] = (char)('0' + (int)b.Owner);

        // Field order must match the parsing in GuestUpdate: owners, phase, block, banner, threat
        // line, four totals, threat region, announced flag, crew name, colour. Free text has '|'
        // replaced so the split stays aligned.
        string line = string.Join("|",
            new string(owners),
            (int)_phase,
            _block != null ? _block.Region : -1,
            (Banner ?? "").Replace("|", "/"),
            ThreatLine().Replace("|", "/"),
            State.Taken, State.Defended, State.Lost, Mathf.RoundToInt(State.Earned),
            _threat != null ? _threat.Region : -1,
            _threatAnnounced ? 1 : 0,
            (State.CrewName ?? "").Replace("|", "/"),
            State.CrewColour);
        // Sent only when something changed.
        if (line == _lastShared) return;
        _lastShared = line;
        FortifyApi.ShareState(ShareKey, line);
    }

    // ---------- What a guest does with it ----------

    private static float _nextRead;
    private static float _nextHideCheck;
    private static float _nextVisGuard;
    private static int _sharedPhase;

    private static void GuestUpdate()
    {
        _hint = null;
        Player me = Player.Local;
        if (me == null) return;

        if (Time.unscaledTime >= _nextRead)
        {
            _nextRead = Time.unscaledTime + 0.5f;
            string line = FortifyApi.SharedState(ShareKey);
            if (!string.IsNullOrEmpty(line))
            {
                string[] p = line.Split('|');
                // Nine fields are the minimum. Fields 9 to 12 are read only when all thirteen are
                // present.
                if (p.Length >= 9 && p[0].Length == 6)
                {
                    foreach (Block b in Blocks)
                    {
                        // Each owner is one digit indexed by region, so this relies on Region
                        // being 0 to 5.
                        CrewId owner = (CrewId)(p[0][b.Region] - '0');
                        if (b.Owner != owner) SetOwner(b, owner);
                    }
                    int.TryParse(p[1], out _sharedPhase);
                    int.TryParse(p[2], out _sharedBlock);
                    Banner = string.IsNullOrEmpty(p[3]) ? null : p[3];
                    _sharedThreat = p[4];
                    int.TryParse(p[5], out int n); State.Taken = n;
                    int.TryParse(p[6], out n); State.Defended = n;
                    int.TryParse(p[7], out n); State.Lost = n;
                    int.TryParse(p[8], out n); State.Earned = n;
                    if (p.Length >= 13)
                    {
                        int.TryParse(p[9], out _sharedThreatRegion);
                        _sharedThreatNow = p[10] == "1";
                        int.TryParse(p[12], out n);
                        YourCrew.FromHost(p[11], n);
                    }
                }
            }
        }

        Block fight = Blocks.Find(b => b.Region == _sharedBlock);
        // The banner is hidden when the guest is more than 170m from the fight.
        if (fight != null && Banner != null && Vector3.Distance(me.transform.position, fight.Corner) > 170f) Banner = null;

        // A guest asks the host to take the corner; the host runs the fight.
        if (fight != null && _sharedPhase == (int)Phase.Staged)
        {
            float d = Vector3.Distance(me.transform.position, fight.Corner);
            if (!CanAct(me, fight.Corner)) d = float.MaxValue;
            // The guest only sends a take request. The host takes the block only if it has the
            // same region staged.
            if (d < 8f)
            {
                _hint = $"[{FortifyApi.UseKey}] Take {fight.Name} from {CrewInfo.Name(fight.Owner)}";
                if (UseDown()) FortifyApi.SendRequest(TakeKey, fight.Region + ";" + Rivals.MyName);
            }
            else if (d < 35f && (d < 12f || InSight(me, fight.Corner)))
                _hint = $"{CrewInfo.Title(fight.Owner)} run this corner ({fight.Name}). Walk up to them and press {FortifyApi.UseKey} to take it.";
        }

        // Crew members resting at their post are hidden; anyone fighting or away from it is shown.
        if (Time.unscaledTime < _nextHideCheck) return;
        _nextHideCheck = Time.unscaledTime + 1.5f;
        foreach (RivalNpc[] crew in new[] { Crews.Rojos, Crews.Tide })
        {
            for (int v = 0; v < crew.Length; v++)
            {
                RivalNpc r = crew[v];
                if (!Crews.Alive(r) || Active.Exists(f => f.Own == (object)r)) continue;
                try
                {
                    var npc = r.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>();
                    if (npc == null) continue;
                    bool fighting = false;
                    try
                    {
                        CBehaviour cb = npc.Behaviour?.CombatBehaviour;
                        fighting = cb != null && (cb.Active || cb.Enabled);
                    }
                    catch { }
                    if (fighting)
                    {
                        if (!npc.isVisible) npc.SetVisible(true, false);
                        continue;
                    }
                    // Within 8m of its post counts as resting there and hidden, farther away it is
                    // shown.
                    bool atPost = Vector3.Distance(r.gameObject.transform.position, r.Holding) < 8f;
                    if (atPost && npc.isVisible) npc.SetVisible(false, false);
                    else if (!atPost && !npc.isVisible) npc.SetVisible(true, false);
                }
                catch { }
            }
        }
    }

    // ---------- Idle crews ----------

    private static float _nextPark;

    /// <summary>
    /// Crew members not in a turf fight, not left over from one, and not in combat are parked at
    /// their post.
    /// </summary>
    private static void ParkIdle()
    {
        if (Time.unscaledTime < _nextPark) return;
        _nextPark = Time.unscaledTime + 1f;
        foreach (RivalNpc[] crew in new[] { Crews.Rojos, Crews.Tide })
        {
            if (crew == null) continue;
            foreach (RivalNpc r in crew)
            {
                if (!Crews.Alive(r)) continue;
                // Fighters in the current fight and bodies awaiting cleanup are left where they
                // are.
                if (Active.Exists(f => f.Own == (object)r)) continue;
                if (_cleanup.Exists(f => f.Own == (object)r)) continue;
                bool fighting = false;
                try
                {
                    CBehaviour cb = r.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>()?.Behaviour?.CombatBehaviour;
                    fighting = cb != null && cb.Active;
                }
                catch { }
                if (!fighting) Crews.Park(r);
            }
        }
    }

    // ---------- Dev ----------

    // Counterattack on one of your corners right now; if you hold none, the nearest becomes yours.
    private static void DevThreat()
    {
        var owned = Blocks.FindAll(b => b.Owner == CrewId.You);
        if (owned.Count == 0)
        {
            Player me = Player.Local;
            Block nearest = null;
            float best = float.MaxValue;
            foreach (Block b in Blocks)
            {
                float d = Vector3.Distance(me.transform.position, b.Corner);
                if (d < best) { best = d; nearest = b; }
            }
            if (nearest == null) return;
            EndFight(false);
            SetOwner(nearest, CrewId.You);
            owned.Add(nearest);
        }
        _threat = owned[0];
        _threatCrew = CrewId.LosRojos;
        // Set to now, so the next UpdateThreat tick announces it and starts the one-hour deadline.
        _threatAt = World.Day() * 1440 + World.Minute();
        _threatAnnounced = false;
        _threatDeadline = -1;
        TurfCore.Log.Msg("Dev: counterattack on " + _threat.Name + " now.");
    }

    public static void DevTeleport(int i)
    {
        if (i < 0 || i >= Blocks.Count || Player.Local == null) return;
        try
        {
            var move = S1Dev.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance;
            // Aims 7m along world forward from the corner, snapped to walkable ground within 4m.
            World.NavPoint(Blocks[i].Corner + Vector3.forward * 7f, 4f, out Vector3 pt);
            move.Teleport(pt + Vector3.up * 0.2f, true);
        }
        catch { }
    }
}
