using MelonLoader;
using UnityEngine;
using System.Linq;
using S2_TW.FybCommon;
using Il2CppInterop.Runtime.Attributes;
using Il2CppInterop.Runtime.Injection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppFishNet.Connection;
using Il2CppFishNet.Object;
using Il2CppFishNet.Managing;
using Il2CppFishNet;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Economy;
using Il2CppScheduleOne.Money;
using Il2CppScheduleOne.Product;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Vehicles;
using Il2CppScheduleOne.Vehicles.Modification;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.Messages;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.Persistence.Datas;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Relation;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.Police.Behaviours;
using Il2CppScheduleOne.Quests;
using Il2CppScheduleOne.EntityFramework;
using Il2CppScheduleOne.Quests.Flows;
using EldeLio.Compat;

namespace FortifyTurfWars;

// The people who stand on each rival crew's ground, one pool per crew, indexed by slot.
internal static class Crews
{
    /// <summary>
    /// Six slots per rival crew. Empty slots stay null.
    /// </summary>
    public static readonly RivalNpc[] Rojos = new RivalNpc[6];
    public static readonly RivalNpc[] Tide  = new RivalNpc[6];

    public static void Register(RivalNpc n)
    {
        // Any crew other than Los Rojos goes into the Tide pool.
        RivalNpc[] pool = n.Crew == CrewId.LosRojos ? Rojos : Tide;
        // Out-of-range slots are ignored. A later runner in the same slot replaces the earlier
        // one.
        if (n.Slot >= 0 && n.Slot < pool.Length) pool[n.Slot] = n;
    }

    /// <summary>
    /// Null for crews without a pool, so callers must check.
    /// </summary>
    public static RivalNpc[] Of(CrewId c) => c switch
    {
        CrewId.LosRojos => Rojos,
        CrewId.BlueTide => Tide,
        _ => null,
    };

    public static bool Alive(RivalNpc n)
    {
        // A destroyed object, or one that throws, counts as not alive.
        try { return n != null && n.gameObject != null; } catch { return false; }
    }

    // Sends a runner to its holding spot, out of combat, invisible, without its capsule and with
    // its navigation agent off.
    public static void Hide(RivalNpc n)
    {
        if (!Alive(n)) return;
        // Each step has its own try so that one failure does not skip the rest.
        try { n.Movement.Warp(n.Holding); } catch { }
        try
        {
            var combat = n.gameObject.GetComponent<NPC>()?.Behaviour?.CombatBehaviour;
            if (combat != null && (combat.Active || combat.Enabled)) combat.Disable();
        }
        catch { }
        try { n.gameObject.GetComponent<NPC>()?.SetVisible(false, S2_TW.FybCommon.FortifyApi.IsHost); } catch { }
        try { Solid(n.gameObject.GetComponent<NPC>(), false); } catch { }
        Walker(n, false);
    }

    // Turns a runner's walking on or off: pins it and switches its navigation agent. When turning
    // it off, a pending destination is stopped only if the agent is on the NavMesh; otherwise the
    // destination flag is cleared directly.
    public static void Walker(RivalNpc n, bool on)
    {
        try
        {
            NPC npc = n?.gameObject?.GetComponent<NPC>();
            if (npc == null) return;
            if (!on)
            {
                try
                {
                    var m = npc.Movement;
                    if (m != null && m._hasDestination)
                    {
                        if (m._agent != null && m._agent.enabled && m._agent.isOnNavMesh) m.Stop();
                        else m._hasDestination = false;
                    }
                }
                catch { }
            }
            // A runner that is not walking is pinned.
            S2_TW.FybCommon.Pins.Set(npc, !on);
            var agent = npc.Movement?._agent;
            // The agent is only switched when its state differs.
            if (agent != null && agent.enabled != on) agent.enabled = on;
        }
        catch { }
    }

    // Puts a runner back at its holding spot if it has strayed more than 3 m from it, hidden,
    // without its capsule and not walking.
    public static void Park(RivalNpc n)
    {
        if (!Alive(n)) return;
        NPC npc = null;
        try { npc = n.gameObject.GetComponent<NPC>(); } catch { }
        // Within 3 m the runner is left where it is rather than warped on every call.
        try { if (UnityEngine.Vector3.Distance(n.gameObject.transform.position, n.Holding) > 3f) n.Movement.Warp(n.Holding); } catch { }
        try { if (npc != null && npc.isVisible) npc.SetVisible(false, S2_TW.FybCommon.FortifyApi.IsHost); } catch { }
        Solid(npc, false);
        Walker(n, false);
    }

    // Turns the NPC's movement capsule on or off. The capsule is not public, so it is read through
    // the compat helper.
    public static void Solid(NPC n, bool on)
    {
        try
        {
            var cap = WS_Compat.Cap(n?.Movement);
            if (cap != null && cap.enabled != on) cap.enabled = on;
        }
        catch { }
    }

    // Hides every runner in both pools.
    public static void HideAll()
    {
        // Empty slots are skipped by the Alive check in Hide.
        foreach (RivalNpc n in Rojos) Hide(n);
        foreach (RivalNpc n in Tide)  Hide(n);
    }

}
