using System;
using HarmonyLib;

namespace FortifyTurfWars;

/// <summary>
/// S1API creates every mod's NPC classes in one pass when a game loads, so one that throws while
/// being built can stop the rest. A finalizer on the creation logs the failure and lets the pass
/// go on.
/// </summary>
internal static class CreatorFix
{
    public static void Init(Harmony harmony)
    {
        try
        {
            var spawn = AccessTools.Method(typeof(S1API.Entities.NPC), "Spawn");
            if (spawn != null) harmony.Patch(spawn, finalizer: new HarmonyMethod(typeof(CreatorFix), nameof(Swallow)));
        }
        catch (Exception e) { TurfCore.Log?.Warning("Turf Wars: NPC creation isn't guarded (" + e.Message + ")."); }
    }

    private static Exception Swallow(Exception __exception, S1API.Entities.NPC __instance)
    {
        if (__exception != null)
            TurfCore.Log?.Warning("Turf Wars: " + __instance?.GetType().Name + " couldn't be created: " + __exception.Message);
        return null;
    }
}
