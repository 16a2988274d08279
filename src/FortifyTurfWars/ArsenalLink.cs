using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace FortifyTurfWars;

/// Reads the guns another mod registers, through the public API it publishes, found by reflection.
/// All of it is looked up dynamically, so Turf still loads and runs when that mod is not there.
internal static class ArsenalLink
{
    /// <summary>
    /// _tried and _retryAt limit rescans. _list keeps the first parse of the gun list.
    /// </summary>
    static bool _tried;
    static MethodInfo _guns, _path, _item;
    static List<Gun> _list;
    static float _retryAt;

    static void Find()
    {
        // Once the API is found it is never looked up again.
        if (_tried && _guns != null) return;
        // While not found, the assembly scan is retried at most every 20 seconds rather than on
        // every call.
        if (_tried && Time.unscaledTime < _retryAt) return;
        _tried = true;
        _retryAt = Time.unscaledTime + 20f;
        try
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = null;
                try { t = a.GetType("ArsenalMod.ArsenalApi", false); } catch { }
                if (t == null) continue;
                _guns = t.GetMethod("NpcGuns", BindingFlags.Public | BindingFlags.Static);
                _path = t.GetMethod("NpcPath", BindingFlags.Public | BindingFlags.Static);
                _item = t.GetMethod("ItemId", BindingFlags.Public | BindingFlags.Static);
                if (_guns != null) break;
            }
        }
        catch { }
    }

    /// <summary>
    /// True only when the API exists and at least one gun line parsed.
    /// </summary>
    public static bool Present { get { Find(); return _guns != null && Guns.Count > 0; } }

    /// All the guns Arsenal has registered.
    public static List<Gun> Guns
    {
        get
        {
            // The first result is kept for the rest of the session, including an empty list.
            if (_list != null) return _list;
            Find();
            List<Gun> list = new List<Gun>();
            if (_guns == null) return list;
            try
            {
                foreach (string line in (string[])_guns.Invoke(null, null))
                {
                    // id|name|kind|price|damage|donor|...
                    string[] f = line.Split('|');
                    // Lines with fewer than six fields are skipped. Numbers that fail to parse
                    // become 0.
                    if (f.Length < 6) continue;
                    float price, dmg;
                    int donor;
                    list.Add(new Gun
                    {
                        Id = f[0],
                        Name = f[1],
                        Kind = f[2],
                        Price = float.TryParse(f[3], NumberStyles.Float, CultureInfo.InvariantCulture, out price) ? price : 0f,
                        Damage = float.TryParse(f[4], NumberStyles.Float, CultureInfo.InvariantCulture, out dmg) ? dmg : 0f,
                        Donor = int.TryParse(f[5], out donor) ? donor : 0,
                    });
                }
            }
            catch { }
            _list = list;
            return list;
        }
    }

    /// The Avatar/Equippables path for a gun id, or null.
    public static string Path(string id)
    {
        Find();
        try { return _path != null ? (string)_path.Invoke(null, new object[] { id }) : null; }
        catch { return null; }
    }

    /// The shop item a WoodArsenal weapon path stands for, or null.
    public static string ItemOf(string weaponPath)
    {
        // Only paths with this prefix are looked up. The prefix is stripped before the id is
        // passed on.
        if (weaponPath == null || !weaponPath.StartsWith("WoodArsenal/", StringComparison.Ordinal)) return null;
        string id = weaponPath.Substring("WoodArsenal/".Length);
        Find();
        try { return _item != null ? (string)_item.Invoke(null, new object[] { id }) : null; }
        catch { return null; }
    }

    /// A random gun from one donor's pool.
    public static Gun Random(int donor, System.Random rnd = null)
    {
        // Returns null when that donor has no guns.
        List<Gun> pool = Guns.FindAll(g => g.Donor == donor);
        if (pool.Count == 0) return null;
        // A supplied generator gives a repeatable pick; otherwise Unity's shared random is used.
        int i = rnd != null ? rnd.Next(pool.Count) : UnityEngine.Random.Range(0, pool.Count);
        return pool[i];
    }

    internal sealed class Gun
    {
        public string Id, Name, Kind;
        public float Price, Damage;
        public int Donor;
    }
}
