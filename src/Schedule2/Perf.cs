/*
 * No-op timing hooks: Start returns zero; Stop ignores its arguments.
 */
namespace Schedule2;

internal static class Perf
{
    internal static bool On = false;
    public static long Start() { return 0L; }
    public static void Stop(string key, long t0) { }
}
