/*
 * Matches an assembly's simple name against two fixed names and returns false on null or on
 * failure.
 */
using System.Reflection;

namespace Schedule2;

internal static class S2Asm
{
    internal static bool Is(Assembly a)
    {
        if (a == null) return false;
        try { var n = a.GetName().Name; return n == "HoldTheFort" || n == "EldeLio.Schedule2"; }
        catch { return false; }
    }
}
