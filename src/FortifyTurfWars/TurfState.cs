using System;
using UnityEngine;
using S1API.GameTime;
using S1API.Money;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;

namespace FortifyTurfWars;

/// <summary>What gets saved with the game.</summary>
sealed class TurfSave
{
    public int[] Owner { get; set; }
    public int Taken { get; set; }
    public int Defended { get; set; }
    public int Lost { get; set; }
    public float Earned { get; set; }
    public string CrewName { get; set; }
    public int CrewColour { get; set; }

    /// <summary>Who last took each block.</summary>
    public string[] Taker { get; set; }

    /// <summary>Blocks taken from the rival crews, by the name of the player who took them.</summary>
    public System.Collections.Generic.Dictionary<string, int> TakenBy { get; set; }

    /// <summary>Product units handed over to customers, by the name of the player who sold them.</summary>
    public System.Collections.Generic.Dictionary<string, int> Moved { get; set; }

    /// <summary>
    /// Starts at -1, which differs from every real day, including day 0. Day() also returns 0 when
    /// the clock can't be read.
    /// </summary>
    public int LastPayDay { get; set; } = -1;
    public int NextAttackDay { get; set; } = -1;
    public int LastGangWarDay { get; set; } = -1;
}

/// <summary>The few game-state reads the turf code makes - kept off the UI classes.</summary>
static class World
{
    public static float Cash { get { try { return Money.GetCashBalance(); } catch { return 0f; } } }
    public static float Bank { get { try { return Money.GetOnlineBalance(); } catch { return 0f; } } }

    public static Player NearestPlayer(Vector3 p)
    {
        Player best = null;
        float bd = float.MaxValue;
        try
        {
            var all = Player.PlayerList;
            for (int i = 0; all != null && i < all.Count; i++)
            {
                var pl = all[i];
                if (pl == null) continue;
                try { if (pl.Health != null && !pl.Health.IsAlive) continue; } catch { }
                float d = (pl.transform.position - p).sqrMagnitude;
                if (d < bd) { bd = d; best = pl; }
            }
        }
        catch { }
        // Compares squared distances. Dead players are skipped, but one whose health check throws
        // still counts. With no match this returns Player.Local, which may itself be null or dead.
        return best ?? Player.Local;
    }

    /// <summary>True when any player is within <paramref name="r"/> of the point.</summary>
    public static bool AnyPlayerWithin(Vector3 p, float r)
    {
        try
        {
            var all = Player.PlayerList;
            for (int i = 0; all != null && i < all.Count; i++)
                if (all[i] != null && (all[i].transform.position - p).sqrMagnitude < r * r) return true;
        }
        catch { }
        return false;
    }

    /// <summary>The nearest navmesh point to <paramref name="near"/>, within <paramref name="range"/>.</summary>
    public static bool NavPoint(Vector3 near, float range, out Vector3 at)
    {
        if (UnityEngine.AI.NavMesh.SamplePosition(near, out var hit, range, UnityEngine.AI.NavMesh.AllAreas))
        {
            at = hit.position;
            return true;
        }
        at = near;
        return false;
    }

    /// <summary>
    /// A point a way off - on the navmesh, close to <paramref name="centre"/>'s height, with a path to
    /// it, and not on top of anyone. It tries a handful of rings, then falls back to the nearest point
    /// on the centre's own navmesh.
    /// </summary>
    public static bool RingPoint(Vector3 centre, float min, float max, out Vector3 at)
    {
        bool found = false;
        Vector3 fallback = centre;
        // Tries 30 random points. Each must snap to the navmesh within 6, be within 3 of the
        // centre's height, have a complete path to the centre, and clear every player by min(14,
        // 0.6 * min), which is 6 for min = 10.
        for (int t = 0; t < 30; t++)
        {
            float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            var want = centre + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * UnityEngine.Random.Range(min, max);
            if (NavPoint(want, 6f, out var p) && !AnyPlayerWithin(p, Mathf.Min(14f, min * 0.6f))
                && Mathf.Abs(p.y - centre.y) <= 3f && Reaches(p, centre))
            {
                // An uncovered point wins at once. The first covered one no lower than 0.5 below
                // the centre is kept as a fallback.
                if (!Covered(p)) { at = p; return true; }
                if (!found && p.y >= centre.y - 0.5f) { found = true; fallback = p; }
            }
        }
        if (found) { at = fallback; return true; }
        NavPoint(centre, 3f, out at);
        // Always returns true. When nothing fits, at becomes the navmesh point within 3 of the
        // centre, or the centre itself.
        return true;
    }

    /// <summary>True if something solid - anything except a person - is over this point.</summary>
    public static bool Covered(Vector3 p)
    {
        try
        {
            // Starts 0.4 above the point so the floor it stands on is not hit, and looks 4.5 up.
            // ~4 leaves out layer 2, Unity's Ignore Raycast layer. Any non-person hit is enough,
            // so hit order does not matter.
            foreach (var h in UnityEngine.Physics.RaycastAll(p + Vector3.up * 0.4f, Vector3.up, 4.5f,
                         ~4, QueryTriggerInteraction.Ignore))
            {
                var col = h.collider;
                if (col == null || col.GetComponentInParent<Il2CppScheduleOne.NPCs.NPC>() != null
                    || col.GetComponentInParent<Il2CppScheduleOne.PlayerScripts.Player>() != null) continue;
                return true;
            }
        }
        catch { }
        return false;
    }

    /// <summary>True if there's a path from <paramref name="from"/> to <paramref name="to"/> on
    /// the navmesh.</summary>
    public static bool Reaches(Vector3 from, Vector3 to)
    {
        try
        {
            // Returns true when the target has no navmesh within 4 or the query throws, so this
            // only rejects on a failed or partial path.
            if (!NavPoint(to, 4f, out var q)) return true;
            var path = new UnityEngine.AI.NavMeshPath();
            return UnityEngine.AI.NavMesh.CalculatePath(from, q, UnityEngine.AI.NavMesh.AllAreas, path)
                   && path.status == UnityEngine.AI.NavMeshPathStatus.PathComplete;
        }
        catch { return true; }
    }

    /// <summary>
    /// The walkable point nearest a corner offset towards a centre. Falls back to the corner.
    /// </summary>
    public static Vector3 CornerPoint(Vector3 corner, Vector3 offset)
    {
        // First try: within 3 of the offset corner, within 1.5 of its height, and not covered.
        if (NavPoint(corner + offset, 3f, out var p) && Mathf.Abs(p.y - corner.y) < 1.5f && !Covered(p)) return p;
        // Second try, only for a non-zero offset (longer than 0.1): a tighter search of 1.5 and 1
        // in height, with cover ignored.
        if (offset.sqrMagnitude > 0.01f && NavPoint(corner + offset, 1.5f, out var rim)
            && Mathf.Abs(rim.y - corner.y) < 1f) return rim;
        NavPoint(corner, 3f, out p);
        return p;
    }

    public static int Minute()
    {
        try { return TimeManager.GetMinutesFrom24HourTime(TimeManager.CurrentTime); }
        catch { return 12 * 60; }
    }

    public static int Day()
    {
        try { return TimeManager.ElapsedDays; }
        catch { return 0; }
    }

    public static bool Night()
    {
        try { return TimeManager.IsNight; }
        catch { return false; }
    }

    /// <summary>
    /// Every player is down - dead or arrested. With no player list it asks the same of the local
    /// player (<see cref="PlayerDown"/>).
    /// </summary>
    public static bool AllPlayersDown()
    {
        try
        {
            var all = Player.PlayerList;
            if (all == null || all.Count == 0) return PlayerDown();
            for (int i = 0; i < all.Count; i++)
            {
                var p = all[i];
                // Null entries and players without Health never keep this false. An empty list
                // defers to the local player.
                if (p != null && p.Health != null && p.Health.IsAlive && !p.IsArrested) return false;
            }
            return true;
        }
        catch { return PlayerDown(); }
    }

    public static bool PlayerDown()
    {
        try
        {
            var p = Player.Local;
            // A missing local player counts as down, but a throw counts as not down.
            return p == null || p.Health == null || !p.Health.IsAlive || p.IsArrested;
        }
        catch { return false; }
    }

    /// <summary>Pays into the online balance, falling back to cash.</summary>
    public static void Pay(string label, float amount, string note)
    {
        try { Money.CreateOnlineTransaction(label, amount, 1f, note); }
        catch
        {
            // Cash is only touched when the online transaction throws, so the amount is paid once
            // at most.
            try { Money.ChangeCashBalance(amount, true, true); }
            catch { }
        }
    }
}
