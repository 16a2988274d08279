using System.Reflection;
using UnityEngine;
using Il2CppScheduleOne.NPCs;

namespace EldeLio.Compat;

/// <summary>Reads game members that are not public.</summary>
internal static class WS_Compat
{
    private static FieldInfo _cap;

    /// <summary>
    /// The movement's own capsule collider, read from its private field, or the first capsule on
    /// its object when the field can't be found. Null for a null movement.
    /// </summary>
    public static CapsuleCollider Cap(NPCMovement m)
    {
        if (m == null) return null;
        _cap ??= typeof(NPCMovement).GetField("capsuleCollider", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        return _cap?.GetValue(m) as CapsuleCollider ?? m.GetComponent<CapsuleCollider>();
    }
}
