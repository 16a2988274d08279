using System;
using System.Collections.Generic;
using Il2CppFishNet.Object;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.Quests.Flows;
using UnityEngine;

namespace FortifyTurfWars;

/// Police step into gunfights: when one breaks out near an officer, that officer is given the
/// nearest shooter as a combat target, using the officer's own combat behaviour and a pistol.
///
/// An officer is only taken if he is not already in pursuit, he stays engaged only while his target
/// is still up, and when he lets go his combat behaviour is disabled.
internal static class Cops
{
    const string Pistol = "Avatar/Equippables/M1911";
    const float Reach = 38f;   // how close a shooter has to be for a cop to step in

    /// <summary>
    /// Keyed by the officer's native pointer, so an officer holds at most one job.
    /// </summary>
    static readonly Dictionary<IntPtr, Job> Busy = new Dictionary<IntPtr, Job>();
    static float _next;
    static bool _told;

    sealed class Job
    {
        public PoliceOfficer Cop;
        public Fighter Target;
        public bool ToldBack;
    }

    public static int Count => Busy.Count;

    public static void Tick(List<Fighter> active)
    {
        // Runs at most every 0.75 s of unscaled time, so time scale does not change the rate.
        if (Time.unscaledTime < _next) return;
        _next = Time.unscaledTime + 0.75f;

        // Who is actually shooting -- a finished fight does not call the cops back to one
        List<Fighter> shooting = new List<Fighter>();
        foreach (Fighter f in active)
        {
            try { if (f != null && f.Up && f.Fighting && f.Gun != null) shooting.Add(f); }
            catch { }
        }

        // Let go of the officers whose fight is over
        foreach (IntPtr key in new List<IntPtr>(Busy.Keys))
        {
            Job j = Busy[key];
            bool keep = false;
            // Any exception here counts as the fight being over.
            try { keep = CanFight(j.Cop) && j.Target != null && j.Target.Up && !Chasing(j.Cop); }
            catch { }
            if (!keep)
            {
                // An officer who has switched to pursuit is removed without his combat behaviour
                // being disabled, so the chase goes on.
                Release(j.Cop, !Chasing(j.Cop));
                Busy.Remove(key);
            }
        }

        // Releases above still happen when nobody is shooting.
        if (shooting.Count == 0) return;

        Il2CppSystem.Collections.Generic.List<PoliceOfficer> officers = null;
        try { officers = PoliceOfficer.Officers; } catch { }

        for (int i = 0; officers != null && i < officers.Count; i++)
        {
            PoliceOfficer p = null;
            try
            {
                p = officers[i];
                if (p == null) continue;
                if (Busy.ContainsKey(p.Pointer)) continue;
                if (!CanFight(p) || Chasing(p)) continue;

                Vector3 at = p.transform.position;
                Fighter target = null;
                // Starting at Reach means only shooters strictly closer than 38 m are picked, and
                // the nearest of them wins.
                float best = Reach;
                foreach (Fighter f in shooting)
                {
                    float d = Vector3.Distance(at, f.Position);
                    if (d < best) { best = d; target = f; }
                }
                if (target == null) continue;

                if (Engage(p, target))
                {
                    Busy[p.Pointer] = new Job { Cop = p, Target = target };
                    // Logged once until ReleaseAll resets it.
                    if (!_told)
                    {
                        _told = true;
                        TurfCore.Log.Msg($"Turf: police joined the fight ({best:0} m from a shooter).");
                    }
                }
            }
            catch { }
        }

        // A fighter the police went for fights back, once, when no player is within 20 m of him.
        foreach (Job j in Busy.Values)
        {
            if (j.ToldBack) continue;
            try
            {
                Player host = World.NearestPlayer(j.Target.Position);
                // With no player found the distance counts as 999 m, so the fighter does fight
                // back.
                float d = host != null ? Vector3.Distance(host.transform.position, j.Target.Position) : 999f;
                if (d > 20f)
                {
                    // This is set before attacking, so a throw from AttackGo is not retried.
                    j.ToldBack = true;
                    j.Target.AttackGo(j.Cop.gameObject);
                }
            }
            catch { }
        }
    }

    public static void ReleaseAll()
    {
        foreach (Job j in Busy.Values) Release(j.Cop, !Chasing(j.Cop));
        Busy.Clear();
        _told = false;
    }

    static bool CanFight(PoliceOfficer cop)
    {
        if (cop == null || cop.gameObject == null) return false;
        if (!cop.isVisible || cop.isInBuilding || cop.IsInVehicle) return false;
        try { if (cop.Health != null && (cop.Health.IsDead || cop.Health.IsKnockedOut)) return false; }
        catch { }
        return cop.Behaviour != null && cop.Behaviour.CombatBehaviour != null;
    }

    static bool Chasing(PoliceOfficer cop)
    {
        try { return cop != null && cop.PursuitBehaviour != null && cop.PursuitBehaviour.Active; }
        catch { return false; }
    }

    // Points the officer's combat behaviour at the target, with a pistol.
    static bool Engage(PoliceOfficer cop, Fighter target)
    {
        GameObject go = target.Go;
        var no = go != null ? go.GetComponent<NetworkObject>() : null;
        var combat = cop.Behaviour.CombatBehaviour;
        if (no == null || combat == null) return false;

        try
        {
            // A 60 m give-up range and 1000 hits keep a few landed shots from ending the officer's
            // fight early.
            combat.GiveUpRange = 60f;
            combat.GiveUpAfterSuccessfulHits = 1000;
            combat.DefaultSearchTime = 20f;
        }
        catch { }
        // If setting the weapon fails, the officer is still engaged with whatever he holds.
        try { combat.SetWeapon(Pistol); } catch { }
        // The target must carry a NetworkObject. Only a successful server call makes this a job.
        try { combat.SetTargetAndEnable_Server(no); return true; }
        catch { return false; }
    }

    static void Release(PoliceOfficer cop, bool stand)
    {
        // With stand false the officer's behaviour is left untouched.
        if (!stand || cop == null) return;
        try
        {
            var combat = cop.Behaviour?.CombatBehaviour;
            if (combat != null && (combat.Active || combat.Enabled)) combat.Disable();
        }
        catch { }
    }
}
