/*
 * Wraps the fighters, rival crew NPCs and scoreboard for a turf-war mode. Fighter puts one API
 * over either a run-owned NPC or a cartel goon. Nearly every game call it makes is guarded, so a
 * destroyed or half-spawned object gives back null, zero or false instead of throwing. Attack
 * orders arm the fighter from its Weapon path when no gun is held, and TuneGun softens the held
 * gun once per gun instance. Rivals keeps the board: the host adds up hand-overs and taken blocks
 * in Turf.State and publishes a serialized line, while guests send running totals that the host
 * diffs per name and session. RivalNpc and its sealed subclasses set each crew member's identity,
 * look and holding spot.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Il2CppScheduleOne.AvatarFramework.Equipping;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.Product;
using Il2CppScheduleOne.Combat;
using Il2CppScheduleOne.PlayerScripts;
using S1API.Cartel;
using UnityEngine;
using Api = S2_TW.FybCommon.FortifyApi;

namespace FortifyTurfWars
{
    // One fighter in a crew: either a run-owned NPC (`Own`) or one of the
    // cartel's own goons (`Goon`).
    internal sealed class Fighter
    {
        /// <summary>
        /// Only one of Goon and Own is set, by whichever constructor ran. Every accessor checks Own
        /// first, so a run-owned NPC always wins.
        /// </summary>
        public readonly S1API.Cartel.CartelGoon Goon;
        public readonly S1API.Entities.NPC Own;

        /// <summary>
        /// Looks up the game's NPC component on whichever wrapped object exists. It is null when
        /// the GameObject is gone or the lookup throws, so callers must check it.
        /// </summary>
        public Il2CppScheduleOne.NPCs.NPC Native
        {
            get
            {
                try
                {
                    if (Own != null)
                        return Own.gameObject != null ? Own.gameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>() : null;
                    return Goon?.GameObject != null ? Goon.GameObject.GetComponent<Il2CppScheduleOne.NPCs.NPC>() : null;
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// For a run-owned NPC, spawned only means its GameObject still exists. For a goon, the
        /// answer comes from the goon's own IsSpawned.
        /// </summary>
        public bool Spawned
        {
            get
            {
                try { return Own != null ? Own.gameObject != null : Goon != null && Goon.IsSpawned; }
                catch { return false; }
            }
        }

        public bool Conscious
        {
            get
            {
                try { return Own != null ? Own.IsConscious : Goon != null && Goon.IsConscious; }
                catch { return false; }
            }
        }

        /// <summary>
        /// A fighter that is spawned but knocked out is not Up. That is the case Revive acts on.
        /// </summary>
        public bool Up => Spawned && Conscious;

        /// <summary>
        /// On any failure this returns Vector3.zero, which callers cannot tell apart from a real
        /// position at the origin.
        /// </summary>
        public Vector3 Position
        {
            get { try { return Own != null ? Own.gameObject.transform.position : Goon.Position; } catch { return Vector3.zero; } }
        }

        public GameObject Go
        {
            get { try { return Own != null ? Own.gameObject : Goon?.GameObject; } catch { return null; } }
        }

        /// <summary>
        /// A missing native NPC reads as 0 health, the same as a dead one.
        /// </summary>
        public float Health
        {
            get { try { var n = Native; return n != null && n.Health != null ? n.Health.Health : 0f; } catch { return 0f; } }
        }

        public CombatBehaviour Combat
        {
            get { try { var n = Native; return n != null && n.Behaviour != null ? n.Behaviour.CombatBehaviour : null; } catch { return null; } }
        }

        /// <summary>
        /// Null when nothing is held or when the held equippable is not a ranged weapon, since
        /// TryCast fails.
        /// </summary>
        public AvatarRangedWeapon Gun
        {
            get { try { return Native?.Avatar?.CurrentEquippable?.TryCast<AvatarRangedWeapon>(); } catch { return null; } }
        }

        public bool Fighting
        {
            get { try { var c = Combat; return c != null && c.Active; } catch { return false; } }
        }

        public Fighter(CartelGoon g) { Goon = g; }
        public Fighter(S1API.Entities.NPC n) { Own = n; }

        public void WarpTo(Vector3 p)
        {
            try
            {
                if (Own != null) Own.Movement.Warp(p);
                else Goon?.WarpTo(p);
            }
            catch { }
        }

        // Kept drawn while shown, made visible (networked from the host), and
        // kept solid by the crew handler.
        public void Show(bool on)
        {
            try { if (on) S2_TW.FybCommon.FortifyApi.KeepDrawn(Native); Native?.SetVisible(on, S2_TW.FybCommon.FortifyApi.IsHost); } catch { }
            // Solid is called outside the try, so it still runs when the drawing or visibility
            // step throws.
            Crews.Solid(Native, on);
        }
        /// <summary>
        /// Acts only on a fighter that is spawned but unconscious. Own NPCs revive through S1API;
        /// goons revive through the native health component.
        /// </summary>
        public void Revive()
        {
            try { if (Spawned && !Conscious) { if (Own != null) Own.Revive(); else Native?.Health?.Revive(); } } catch { }
        }
        public void MoveTo(Vector3 p) { try { Native?.Movement?.SetDestination(p); } catch { } }

        public void Face(Vector3 p)
        {
            try
            {
                var go = Go; if (go == null) return;
                // Height is flattened so the fighter turns only around the vertical axis. The 0.01
                // squared-length guard (0.1 m) skips LookRotation when the target is almost on top
                // of him.
                var dir = p - go.transform.position; dir.y = 0;
                if (dir.sqrMagnitude > 0.01f) go.transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
            }
            catch { }
        }

        /// <summary>
        /// Run-owned NPCs are never despawned here. Only a goon that is still spawned is removed.
        /// </summary>
        public void Despawn()
        { if (Own != null) return; try { if (Goon != null && Goon.IsSpawned) Goon.Despawn(); } catch { } }

        // Hands the fighter's assigned weapon to his combat behaviour.
        public void Arm()
        {
            var c = Combat;
            // Does nothing when no weapon path was assigned or there is no combat behaviour to
            // receive it.
            if (c == null || string.IsNullOrEmpty(Weapon)) return;
            try { c.SetWeapon(Weapon); } catch { }
        }

        public void Attack(Player target)
        {
            if (target == null) return;
            var c = Combat;
            try
            {
                if (c != null)
                {
                    // A mobile survivor's shot can come from anywhere on the block.
                    c.GiveUpRange = 60f;
                    // They keep going until they're actually down.
                    c.GiveUpAfterSuccessfulHits = 1000;
                    c.DefaultSearchTime = 30f;
                }
            }
            catch { }
            // Arms only when no ranged weapon is held, so a gun already equipped is not swapped
            // out.
            if (Gun == null) Arm();
            try
            {
                if (Own != null)
                    Own.CombatBehaviour.SetAndAttackTarget(new GoEntity(target.gameObject));
                else
                    Goon?.Attack(new GoEntity(target.gameObject));
                // Set only if the attack call returned without throwing. StandDown clears it.
                Engaged = true;
            }
            catch { }
        }

        /// <summary>
        /// Targets another fighter's GameObject. Unlike Attack, it leaves the combat give-up
        /// settings untouched.
        /// </summary>
        public void AttackNpc(Fighter other)
        {
            var go = other?.Go;
            if (go == null) return;
            if (Gun == null) Arm();
            try
            {
                if (Own != null)
                    Own.CombatBehaviour.SetAndAttackTarget(new GoEntity(go));
                else
                    Goon?.Attack(new GoEntity(go));
                Engaged = true;
            }
            catch { }
        }

        public void AttackGo(GameObject target)
        {
            if (target == null) return;
            if (Gun == null) Arm();
            try
            {
                if (Own != null)
                    Own.CombatBehaviour.SetAndAttackTarget(new GoEntity(target));
                else
                    Goon?.Attack(new GoEntity(target));
                Engaged = true;
            }
            catch { }
        }

        /// <summary>
        /// Disables combat if it is active or merely enabled. Engaged is cleared even when
        /// disabling throws.
        /// </summary>
        public void StandDown()
        {
            try { var c = Combat; if (c != null && (c.Active || c.Enabled)) c.Disable(); } catch { }
            Engaged = false;
        }

        // Tunes the currently held gun once: slower aim, lower hit chance,
        // scaled damage, and shooting on the move.
        public void TuneGun(float damageScale = 0.42f)
        {
            var g = Gun;
            // Only the most recent gun's pointer is kept. Drawing the same instance again skips
            // tuning, so its damage is not scaled twice in a row.
            if (g == null || g.Pointer == Tuned) return;
            // The pointer is stored before any edit, so a gun whose edits throw partway still
            // counts as tuned.
            Tuned = g.Pointer;
            try
            {
                // Not hitscan: a slower aim and lower hit chance give the player a chance.
                g.AimTime_Min = Mathf.Clamp(g.AimTime_Min, 0.6f, 0.8f);
                // Example: a gun with aim 0.2–0.5 s becomes 0.6 s minimum, and its maximum is
                // clamped into [0.9, 1.4], giving 0.9 s.
                g.AimTime_Max = Mathf.Clamp(g.AimTime_Max, g.AimTime_Min + 0.3f, 1.4f);
                // Min only lowers hit chances. A gun already below the cap keeps its own value.
                g.HitChance_MinRange = Mathf.Min(g.HitChance_MinRange, 0.45f);
                g.HitChance_MaxRange = Mathf.Min(g.HitChance_MaxRange, 0.18f);
                // With the default scale, a 60-damage gun hits for 25.2.
                g.Damage *= damageScale;
                // Up to three shots, then a reposition.
                g.CanShootWhileMoving = true;
                g.MaxMovingShotsBeforeReposition = 3;
                g.MaxStationaryShotsBeforeReposition = 3;
                g.RepositionAfterHit = true;
            }
            catch { }
        }

        /// <summary>
        /// Returns an equippable path for Weapon. Any failure in the arsenal branch falls back to
        /// the vanilla pick.
        /// </summary>
        public static string RandomGun(bool shotgunOk)
        {
            var picked = RandomGunVanilla(shotgunOk);
            // Some of the time a rival packs an arsenal gun of the same kind in
            // place of the vanilla pick, if the arsenal is present and has one.
            try
            {
                if (UnityEngine.Random.value < 0.4f && ArsenalLink.Present)
                {
                    // Shotgun maps to category 2, revolver to 1 and pistol to 0. A revolver pick
                    // with no category-1 gun tries category 0 instead.
                    var cat = picked == Shotgun ? 2 : (picked == Revolver ? 1 : 0);
                    var g = ArsenalLink.Random(cat, null) ?? (cat == 1 ? ArsenalLink.Random(0, null) : null);
                    var path = g != null ? ArsenalLink.Path(g.Id) : null;
                    // An arsenal gun is used only when its path has this prefix; otherwise the
                    // vanilla path stands.
                    if (!string.IsNullOrEmpty(path) && path.StartsWith("WoodArsenal/")) return path;
                }
            }
            catch { }
            return picked;
        }

        private static string RandomGunVanilla(bool shotgunOk)
        {
            // With shotguns allowed the odds are 30% shotgun, 35% pistol and 35% revolver. Without
            // them, pistol and revolver are 50/50.
            if (shotgunOk && UnityEngine.Random.value < 0.3f) return Shotgun;
            return UnityEngine.Random.value < 0.5f ? Pistol : Revolver;
        }

        public const string Pistol = "Avatar/Equippables/M1911";
        public const string Revolver = "Avatar/Equippables/Revolver";
        public const string Shotgun = "Avatar/Equippables/PumpShotgun";
        /// <summary>
        /// Equippable path that Arm hands to SetWeapon. RandomGun produces such paths.
        /// </summary>
        public string Weapon;
        /// <summary>
        /// Native pointer of the last gun TuneGun changed; zero until the first tune.
        /// </summary>
        public nint Tuned;
        public bool Engaged;
        public float StartHp;
    }

    // A bare IEntity wrapping a GameObject, used as an attack target.
    internal sealed class GoEntity : S1API.Entities.Interfaces.IEntity
    {
        private readonly GameObject _go;
        public GameObject gameObject => _go;
        public Vector3 Position { get => _go.transform.position; set => _go.transform.position = value; }
        public float Scale { get => _go.transform.localScale.x; set => _go.transform.localScale = Vector3.one * value; }
        public GoEntity(GameObject go) { _go = go; }
    }

    // ------------------------------------------------------------------ rival crews

    // Scoreboard. The host's register is the board everyone reads; a guest
    // counts for himself and reports his running total every few seconds.
    internal static class Rivals
    {
        /// <summary>
        /// BoardKey names the shared state the host publishes. MovedKey names the request channel
        /// guests report on.
        /// </summary>
        private const string BoardKey = "turf_board";
        private const string MovedKey = "turf_moved";
        /// <summary>
        /// Set once per process to a value from 100000 to 999998. A guest who restarts reports
        /// under a new session, so his total starting again from zero is not diffed against his old
        /// one.
        /// </summary>
        static readonly string Session = UnityEngine.Random.Range(100000, 999999).ToString();
        /// <summary>
        /// Last total credited for each "name|session" key.
        /// </summary>
        static readonly Dictionary<string, int> SeenTotals = new();
        /// <summary>
        /// _sent starts at -1, so a guest's first update sends even a total of 0.
        /// </summary>
        static int _myMoved, _sent = -1;
        static float _nextSend, _nextShare;
        static string _lastBoard, _leader;

        // The local player's name, or "You" when it isn't known.
        public static string MyName
        {
            get { try { var n = Player.Local?.PlayerName; if (!string.IsNullOrWhiteSpace(n)) return Clean(n); } catch { } return "You"; }
        }

        /// <summary>
        /// Swaps out the separators used by the board line (| and ~) and by guest requests (;), so
        /// a name cannot split a record.
        /// </summary>
        private static string Clean(string s) => (s ?? "").Replace("|", "/").Replace("~", "-").Replace(";", ",").Trim();

        // Counts product units handed over by the player: a guest tallies them
        // for his next report, the host credits himself directly.
        public static void HandedOver(Il2CppSystem.Collections.Generic.List<ItemInstance> items, bool byPlayer)
        {
            // Only hand-overs by the player count.
            if (!byPlayer || items == null) return;
            int units = 0;
            try
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var it = items[i]; if (it == null) continue;
                    var p = it.TryCast<ProductItemInstance>(); if (p == null) continue;
                    int per = 1; try { per = Math.Max(1, p.Amount); } catch { }
                    // Quantity and Amount are both floored at 1. Example: 3 items of a 5-unit
                    // product give 15 units.
                    units += Math.Max(1, it.Quantity) * per;
                }
            }
            catch { }
            if (units <= 0) return;
            // A guest only adds to his running total for the next report. The host credits himself
            // under his own name straight away.
            if (Api.IsGuest) _myMoved += units; else Credit(MyName, units);
        }

        /// <summary>
        /// Adds units to the name's entry in Turf.State.Moved, creating the dictionary on first
        /// use.
        /// </summary>
        private static void Credit(string name, int units)
        {
            var s = Turf.State;
            s.Moved ??= new Dictionary<string, int>();
            s.Moved[name] = (s.Moved.TryGetValue(name, out var n) ? n : 0) + units;
        }

        // A rival block taken: records who took its region and counts it for them.
        public static void Took(Block b, string who)
        {
            if (b == null) return; var s = Turf.State;
            who = string.IsNullOrWhiteSpace(who) ? MyName : Clean(who);
            // A missing or wrongly sized Taker array is replaced by six empty slots, dropping
            // earlier entries. A region outside 0–5 still counts in TakenBy but records no taker.
            if (s.Taker == null || s.Taker.Length != 6) s.Taker = new string[6];
            if (b.Region >= 0 && b.Region < 6) s.Taker[b.Region] = who;
            s.TakenBy ??= new Dictionary<string, int>();
            s.TakenBy[who] = (s.TakenBy.TryGetValue(who, out var n) ? n : 0) + 1;
        }

        public sealed class Row { public string Name; public int Blocks, Taken, Moved; }

        /// <summary>
        /// Guests return whatever the host last published. The host builds rows, merging names
        /// case-insensitively under the first spelling seen.
        /// </summary>
        public static List<Row> Board()
        {
            var rows = new Dictionary<string, Row>(StringComparer.OrdinalIgnoreCase);
            if (Api.IsGuest) return Parse(Api.SharedState(BoardKey));
            var s = Turf.State;
            // Counts blocks the player side now owns, credited to the region's taker, or to the
            // local player when no taker is recorded. With no Taker array, no blocks are counted.
            foreach (var b in Turf.Blocks)
                if (b.Owner == CrewId.You && s.Taker != null && b.Region >= 0 && b.Region < s.Taker.Length)
                    RowOf(string.IsNullOrEmpty(s.Taker[b.Region]) ? MyName : s.Taker[b.Region]).Blocks++;
            if (s.TakenBy != null)
                foreach (var (k, v) in s.TakenBy) RowOf(k).Taken = v;
            if (s.Moved != null)
                foreach (var (k, v) in s.Moved) RowOf(k).Moved = v;
            RowOf(MyName);    // in the board even with nothing yet
            var list = new List<Row>(rows.Values);
            // Sorted by blocks held, then by units moved, both descending. Taken does not affect
            // order.
            list.Sort((a, b) => a.Blocks != b.Blocks ? b.Blocks.CompareTo(a.Blocks) : b.Moved.CompareTo(a.Moved));
            Row RowOf(string n) => rows.TryGetValue(n, out var r) ? r : rows[n] = new Row { Name = n };
            return list;
        }

        private static string Serialize(List<Row> rows)
        {
            var sb = new StringBuilder();
            // Example output: "Ana~2~3~40|You~0~0~0".
            foreach (var r in rows) { if (sb.Length > 0) sb.Append('|'); sb.Append(r.Name).Append('~').Append(r.Blocks).Append('~').Append(r.Taken).Append('~').Append(r.Moved); }
            return sb.ToString();
        }

        private static List<Row> Parse(string s)
        {
            var list = new List<Row>(); if (string.IsNullOrEmpty(s)) return list;
            foreach (var e in s.Split('|'))
            {
                // Entries with fewer than four fields are skipped, and an unparsable number
                // becomes 0.
                var p = e.Split('~'); if (p.Length < 4) continue;
                int.TryParse(p[1], out var blocks); int.TryParse(p[2], out var taken); int.TryParse(p[3], out var moved);
                list.Add(new Row { Name = p[0], Blocks = blocks, Taken = taken, Moved = moved });
            }
            return list;
        }

        /// <summary>
        /// Called repeatedly. A guest only reports his own total; the host merges reports,
        /// publishes the board and announces changes of lead.
        /// </summary>
        public static void Update()
        {
            float now = Time.unscaledTime;
            if (Api.IsGuest)
            {
                // Own growth only, reported at most every three seconds as a running
                // total: the register takes the difference, so a lost send costs nothing.
                if (now >= _nextSend && _myMoved != _sent)
                {
                    // Sends only when the total changed and at least three seconds have passed
                    // since the last send.
                    _nextSend = now + 3f; _sent = _myMoved;
                    Api.SendRequest(MovedKey, $"{MyName};{Session};{_myMoved}");
                }
                return;
            }
            // Host: fold in the guests' reports, publish the board when it changes.
            foreach (var req in Api.TakeRequests(MovedKey))
            {
                var p = (req ?? "").Split(';');
                if (p.Length < 3 || !int.TryParse(p[2], out var t)) continue;
                var nm = Clean(p[0]); var key = nm + "|" + p[1];
                int prev = SeenTotals.TryGetValue(key, out var q) ? q : 0;
                // Example: reports of 10 then 25 credit 10 then 15. A late 10 arriving after 25 is
                // ignored, because only a larger total counts.
                if (t > prev) { Credit(nm, t - prev); SeenTotals[key] = t; }
            }
            // The board is rebuilt and published at most every two seconds.
            if (now < _nextShare) return; _nextShare = now + 2f;
            var board = Board(); var line = Serialize(board);
            // Shared only when the serialized line differs from the last one published, which
            // avoids repeat writes.
            if (line != _lastBoard) { _lastBoard = line; Api.ShareState(BoardKey, line); }
            if (board.Count > 1 && board[0].Blocks > 0)
            {
                var top = board[0].Name;
                // No notice on the first evaluation, since there is no earlier leader yet. A tie
                // on blocks, decided only by units moved, does not announce a new leader.
                if (_leader != null && top != _leader && board[0].Blocks > board[1].Blocks)
                    Api.Notify("Rivals", $"{top} takes the lead with {board[0].Blocks} block{(board[0].Blocks == 1 ? "" : "s")}.");
                _leader = top;
            }
        }

        /// <summary>
        /// Clears the local counters and known totals but leaves Turf.State alone. _sent returns to
        /// -1, so the next report goes out even at zero.
        /// </summary>
        public static void Reset() { _myMoved = 0; _sent = -1; _lastBoard = null; _leader = null; SeenTotals.Clear(); }
    }

    // A rival crew member: six per crew, the sixth being the boss. They wait at
    // a holding spot and are dressed in their crew's colours.
    public abstract class RivalNpc : S1API.Entities.NPC
    {
        internal abstract CrewId Crew { get; }
        protected abstract string Id { get; }
        protected abstract string First { get; }
        protected abstract Color32 Skin { get; }
        protected abstract string Top { get; }
        protected abstract string Hat { get; }
        internal abstract int Slot { get; }
        public override bool IsPhysical => true;

        /// <summary>
        /// Slot 5 is the boss, who gets a fixed size, blazer and chain.
        /// </summary>
        internal bool IsBoss => Slot == 5;

        /// <summary>
        /// Members stand 0.8 apart along x by slot, with crews in rows 1.2 apart along z by their
        /// enum value. Example: slot 2 sits at x = 57.6.
        /// </summary>
        internal Vector3 Holding => new Vector3(56f + Slot * 0.8f, 0.8f, 21.5f + (int)Crew * 1.2f);
        private Vector3 Spawn => Holding;
        /// <summary>
        /// LosRojos shirts get redder by slot (slot 5 has red 0.77). Any other crew gets blue
        /// shirts.
        /// </summary>
        private Color TopColour => Crew == CrewId.LosRojos ? new Color(0.62f + Slot * 0.03f, 0.07f, 0.06f) : new Color(0.07f, 0.18f + Slot * 0.02f, 0.62f);
        private Color HatColour => Crew == CrewId.LosRojos ? new Color(0.55f, 0.05f, 0.05f) : new Color(0.06f, 0.14f, 0.5f);

        protected override void ConfigurePrefab(S1API.Entities.NPCPrefabBuilder builder)
        {
            builder
                .WithIdentity(Id, First, Crew == CrewId.LosRojos ? "Rojo" : "Tide")
                .WithSpawnPosition(Spawn)
                .WithAppearanceDefaults(av =>
                {
                    av.Gender = 0f;
                    // A non-boss in slot 3 is 1.01 tall with weight 0.63.
                    av.Height = IsBoss ? 1.08f : 0.98f + Slot * 0.01f;
                    av.Weight = IsBoss ? 0.9f : 0.45f + Slot * 0.06f;
                    av.SkinColor = Skin;
                    // Even slots get a buzzcut and odd slots spiky hair. OnCreated repeats this
                    // choice and must match it.
                    av.HairPath = Slot % 2 == 0 ? "Avatar/Hair/Buzzcut/Buzzcut" : "Avatar/Hair/Spiky/Spiky";
                    av.HairColor = new Color(0.07f, 0.06f, 0.05f);
                    av.WithFaceLayer<S1API.Entities.Appearances.FaceLayerFields.Face>("Avatar/Layers/Face/Face_Agitated", Color.black)
                      .WithBodyLayer<S1API.Entities.Appearances.BodyLayerFields.Shirts>(Top, TopColour)
                      .WithBodyLayer<S1API.Entities.Appearances.BodyLayerFields.Pants>("Avatar/Layers/Bottom/Jeans", new Color(0.09f, 0.09f, 0.11f))
                      .WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Feet>("Avatar/Accessories/Feet/Sneakers/Sneakers", Color.white);
                    if (!string.IsNullOrEmpty(Hat))
                        av.WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Head>(Hat, HatColour);
                    if (IsBoss)
                        av.WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Chest>("Avatar/Accessories/Chest/Blazer/Blazer", TopColour * 0.6f)
                          .WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Neck>("Avatar/Accessories/Neck/GoldChain/GoldChain", new Color(0.85f, 0.65f, 0.25f));
                })
                .WithSchedule(plan =>
                {
                    // They wait at their holding spot.
                    plan.WalkTo(Spawn, 700, true, 1f, false, null, null);
                });
        }

        protected override void OnCreated()
        {
            base.OnCreated();
            // Registration comes before the appearance work, so a fighter is registered even if
            // his clothes fail to build.
            Crews.Register(this);
            // Crew clothes are put on again on every load; if building them fails,
            // the plain appearance is built instead.
            try
            {
                var look = Appearance
                    .Set<S1API.Entities.Appearances.CustomizationFields.HairStyle>(Slot % 2 == 0 ? "Avatar/Hair/Buzzcut/Buzzcut" : "Avatar/Hair/Spiky/Spiky")
                    .WithFaceLayer<S1API.Entities.Appearances.FaceLayerFields.Face>("Avatar/Layers/Face/Face_Agitated", Color.black)
                    .WithBodyLayer<S1API.Entities.Appearances.BodyLayerFields.Shirts>(Top, TopColour)
                    .WithBodyLayer<S1API.Entities.Appearances.BodyLayerFields.Pants>("Avatar/Layers/Bottom/Jeans", new Color(0.09f, 0.09f, 0.11f))
                    .WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Feet>("Avatar/Accessories/Feet/Sneakers/Sneakers", Color.white);
                if (!string.IsNullOrEmpty(Hat))
                    look = look.WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Head>(Hat, HatColour);
                if (IsBoss)
                    look = look
                        .WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Chest>("Avatar/Accessories/Chest/Blazer/Blazer", TopColour * 0.6f)
                        .WithAccessoryLayer<S1API.Entities.Appearances.AccessoryFields.Neck>("Avatar/Accessories/Neck/GoldChain/GoldChain", new Color(0.85f, 0.65f, 0.25f));
                look.Build();
            }
            catch { try { Appearance.Build(); } catch { } }
            // The schedule is switched off so it doesn't interfere with combat.
            try { Schedule.Disable(); } catch { }
        }
    }

    /// <summary>
    /// Each sealed subclass only fixes the prefab id, first name, slot, skin and clothing. The look
    /// and placement come from RivalNpc.
    /// </summary>
    public sealed class Rojo0 : RivalNpc
    {
        internal override CrewId Crew => CrewId.LosRojos;
        protected override string Id => "turf_rojo_0";
        protected override string First => "Hector";
        internal override int Slot => 0;
        protected override Color32 Skin => new Color32(160, 115, 85, 255);
        protected override string Top => "Avatar/Layers/Top/T-Shirt";
        protected override string Hat => "Avatar/Accessories/Head/Cap/Cap";
    }
    public sealed class Rojo1 : RivalNpc
    {
        internal override CrewId Crew => CrewId.LosRojos;
        protected override string Id => "turf_rojo_1";
        protected override string First => "Mateo";
        internal override int Slot => 1;
        protected override Color32 Skin => new Color32(140, 100, 72, 255);
        protected override string Top => "Avatar/Layers/Top/FlannelButtonup";
        /// <summary>
        /// A null Hat means no head accessory, since both appearance builders skip empty hat paths.
        /// </summary>
        protected override string Hat => null!;
    }
    public sealed class Rojo2 : RivalNpc
    {
        internal override CrewId Crew => CrewId.LosRojos;
        protected override string Id => "turf_rojo_2";
        protected override string First => "Diego";
        internal override int Slot => 2;
        protected override Color32 Skin => new Color32(185, 140, 105, 255);
        protected override string Top => "Avatar/Layers/Top/T-Shirt";
        protected override string Hat => "Avatar/Accessories/Head/Beanie/Beanie";
    }
    public sealed class Rojo3 : RivalNpc
    {
        internal override CrewId Crew => CrewId.LosRojos;
        protected override string Id => "turf_rojo_3";
        protected override string First => "Luis";
        internal override int Slot => 3;
        protected override Color32 Skin => new Color32(120, 84, 60, 255);
        protected override string Top => "Avatar/Layers/Top/Buttonup";
        protected override string Hat => "Avatar/Accessories/Head/Cap/Cap";
    }
    public sealed class Rojo4 : RivalNpc
    {
        internal override CrewId Crew => CrewId.LosRojos;
        protected override string Id => "turf_rojo_4";
        protected override string First => "Santi";
        internal override int Slot => 4;
        protected override Color32 Skin => new Color32(200, 158, 122, 255);
        protected override string Top => "Avatar/Layers/Top/T-Shirt";
        protected override string Hat => null!;
    }
    public sealed class RojoBoss : RivalNpc
    {
        internal override CrewId Crew => CrewId.LosRojos;
        protected override string Id => "turf_rojo_boss";
        protected override string First => "Rojo";
        internal override int Slot => 5;      // the boss
        protected override Color32 Skin => new Color32(150, 108, 78, 255);
        protected override string Top => "Avatar/Layers/Top/Buttonup";
        protected override string Hat => null!;
    }
    /// <summary>
    /// BlueTide members take the blue branch of the shirt and hat colours, with the surname "Tide".
    /// </summary>
    public sealed class Tide0 : RivalNpc
    {
        internal override CrewId Crew => CrewId.BlueTide;
        protected override string Id => "turf_tide_0";
        protected override string First => "Jace";
        internal override int Slot => 0;
        protected override Color32 Skin => new Color32(225, 190, 160, 255);
        protected override string Top => "Avatar/Layers/Top/T-Shirt";
        protected override string Hat => "Avatar/Accessories/Head/Beanie/Beanie";
    }
    public sealed class Tide1 : RivalNpc
    {
        internal override CrewId Crew => CrewId.BlueTide;
        protected override string Id => "turf_tide_1";
        protected override string First => "Darnell";
        internal override int Slot => 1;
        protected override Color32 Skin => new Color32(95, 66, 48, 255);
        protected override string Top => "Avatar/Layers/Top/FlannelButtonup";
        protected override string Hat => "Avatar/Accessories/Head/Cap/Cap";
    }
    public sealed class Tide2 : RivalNpc
    {
        internal override CrewId Crew => CrewId.BlueTide;
        protected override string Id => "turf_tide_2";
        protected override string First => "Wes";
        internal override int Slot => 2;
        protected override Color32 Skin => new Color32(205, 165, 135, 255);
        protected override string Top => "Avatar/Layers/Top/T-Shirt";
        protected override string Hat => null!;
    }
}
