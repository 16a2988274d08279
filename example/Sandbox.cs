// Runs another copy of the game with the mod beside this one, in its own load context, as a second
// machine or a fresh start of the game would: its own stand-ins, statics and mod, reaching ours
// only over the stand-in network.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Example;

public sealed class Sandbox : AssemblyLoadContext
{
    static readonly string[] Own = { "Example", "FortifyTurfWars", "Stubs" };
    readonly string _dir = Path.GetDirectoryName(typeof(Sandbox).Assembly.Location);

    Sandbox(string name) : base(name, true) { }

    protected override Assembly Load(AssemblyName n) =>
        Own.Contains(n.Name) ? LoadFromAssemblyPath(Path.Combine(_dir, n.Name + ".dll")) : null;

    /// <summary>Starts a copy; the function hands a command to its <see cref="Remote.Do"/>.</summary>
    public static Func<string, string> Start(string name)
    {
        var asm = new Sandbox(name).LoadFromAssemblyName(new AssemblyName("Example"));
        return asm.GetType("Example.Remote").GetMethod("Do").CreateDelegate<Func<string, string>>();
    }
}
