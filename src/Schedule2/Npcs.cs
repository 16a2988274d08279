/*
 * Keeps a list of NPC wrappers rebuilt from the game's NPC registry at most about once per second
 * of unscaled time. Wrappers are keyed by native pointer, so each NPC keeps the same Info across
 * refreshes, along with its lazily fetched movement and ID. Stale keys are pruned only once the
 * dictionary holds more than 32 entries beyond the live count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppScheduleOne.NPCs;

namespace Schedule2;

internal static class Npcs
{
    private static readonly List<Info> _list = new();
    private static readonly Dictionary<System.IntPtr, Info> _byKey = new();
    private static readonly HashSet<System.IntPtr> _seen = new();
    private static float _at = -10f;
    private static int _count = -1;

    public static List<Info> All
    {
        get
        {
            float now = Time.unscaledTime;
            // The now >= _at check forces a rebuild if unscaled time moves backward. For example,
            // with _at at 5.0 and now at 5.4, the cached list is returned.
            if (now - _at < 1f && now >= _at) return _list;
            _at = now;
            try
            {
                var src = NPCManager.NPCRegistry;
                int n = src != null ? src.Count : 0;
                _list.Clear();
                _seen.Clear();
                for (int i = 0; i < n; i++)
                {
                    var npc = src[i];
                    if (npc == null) continue;
                    System.IntPtr k = npc.Pointer;
                    // A wrapper whose Npc compares as null, such as a destroyed object, is
                    // replaced with a fresh one for that pointer.
                    if (!_byKey.TryGetValue(k, out var inf) || inf.Npc == null)
                    { inf = new Info { Key = k, Npc = npc }; _byKey[k] = inf; }
                    _list.Add(inf);
                    _seen.Add(k);
                }
                if (_byKey.Count > _list.Count + 32)
                {
                    var stale = new List<System.IntPtr>();
                    foreach (var kv in _byKey) if (!_seen.Contains(kv.Key)) stale.Add(kv.Key);
                    foreach (var k in stale) _byKey.Remove(k);
                }
                _count = n;
            }
            catch { }
            return _list;
        }
    }

    /// <summary>
    /// Setting _at to -10 makes the next All call rebuild at once.
    /// </summary>
    public static void Reset() { _list.Clear(); _byKey.Clear(); _at = -10f; }

    internal sealed class Info
    {
        public System.IntPtr Key;
        public NPC Npc;
        private NPCMovement _move;
        private NavMeshAgent _agent;
        private Transform _agentTr;
        private bool _haveMove;
        /// <summary>
        /// Movement data is fetched only once. A failure is swallowed and never retried, so the
        /// fields stay null.
        /// </summary>
        public NPCMovement Move { get { if (!_haveMove) { _haveMove = true; try { _move = Npc.Movement; _agent = _move != null ? _move._agent : null; _agentTr = _agent != null ? _agent.transform : null; } catch { } } return _move; } }
        public NavMeshAgent Agent { get { _ = Move; return _agent; } }
        public Transform AgentTr { get { _ = Move; return _agentTr; } }
        private string _id;
        private bool _haveId;
        public string Id { get { if (!_haveId) { _haveId = true; try { _id = Npc.ID ?? ""; } catch { _id = ""; } } return _id; } }
    }
}
