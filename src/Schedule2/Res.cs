/*
 * Opens an embedded resource by name and returns null if it is absent. When the resource starts
 * with the gzip magic bytes, it is decompressed into memory.
 */
using System.Reflection;
using System.IO;
using System.IO.Compression;

namespace Schedule2;

internal static class Res
{
    private static readonly Assembly Asm = typeof(Res).Assembly;

    public static Stream Open(string name)
    {
        var s = Asm.GetManifestResourceStream(name);
        if (s == null) return null;
        int a = s.ReadByte(), b = s.ReadByte();
        // Rewinding lets callers of non-gzip resources read from the start.
        s.Position = 0;
        if (a != 31 || b != 139) return s;
        var ms = new MemoryStream();
        using (var gz = new GZipStream(s, CompressionMode.Decompress)) gz.CopyTo(ms);
        ms.Position = 0;
        return ms;
    }
}
