// Stand-in for Il2CppInterop (object base, arrays), Il2CppSystem's List and Il2CppFishNet
// (InstanceFinder, NetworkManager, broadcasts, NetworkObject). Broadcasts cross a process-wide
// wire kept in the AppDomain, so a host and a guest loaded side by side really exchange them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime { public static class Il2CppType { } }
namespace Il2CppInterop.Runtime.Injection { public static class ClassInjector { } }
namespace Il2CppInterop.Runtime.Attributes { public sealed class HideFromIl2CppAttribute : Attribute { } }

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        static long _next = 0x1000;
        /// <summary>
        /// Pointer is a counter that starts at 0x1000 and goes up, so it only tells stub objects
        /// apart. In Il2CppInterop, Pointer is the address of the wrapped IL2CPP object.
        /// </summary>
        readonly IntPtr _ptr = new(Interlocked.Increment(ref _next));
        /// <summary>A native handle, unique to this object.</summary>
        public IntPtr Pointer => _ptr;
        public T TryCast<T>() where T : class => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> : IEnumerable<T> where T : struct
    {
        readonly T[] _a;
        public Il2CppStructArray(T[] a) { _a = a; }
        public int Length => _a.Length;
        public T this[int i] { get => _a[i]; set => _a[i] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_a).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _a.GetEnumerator();
    }

    public class Il2CppReferenceArray<T> : IEnumerable<T> where T : class
    {
        readonly T[] _a;
        public Il2CppReferenceArray(T[] a) { _a = a; }
        public int Length => _a.Length;
        public T this[int i] { get => _a[i]; set => _a[i] = value; }
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_a).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _a.GetEnumerator();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : IEnumerable<T>
    {
        readonly System.Collections.Generic.List<T> _l = new();
        public int Count => _l.Count;
        public T this[int i] { get => _l[i]; set => _l[i] = value; }
        public void Add(T t) => _l.Add(t);
        public bool Remove(T t) => _l.Remove(t);
        public bool Contains(T t) => _l.Contains(t);
        public void Clear() => _l.Clear();
        public IEnumerator<T> GetEnumerator() => _l.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _l.GetEnumerator();
    }
}

namespace Il2CppFishNet
{
    public static class InstanceFinder
    {
        public static Managing.NetworkManager NetworkManager { get; set; }
        public static bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public static bool IsClient => NetworkManager != null && NetworkManager.IsClient;
    }
}

namespace Il2CppFishNet.Connection
{
    public sealed class NetworkConnection { public int ClientId; }
}

namespace Il2CppFishNet.Object
{
    public class NetworkObject : UnityEngine.MonoBehaviour { }
}

namespace Il2CppFishNet.Managing
{
    using Il2CppFishNet.Connection;

    /// <summary>
    /// A host (server and client at once) or a remote client. Messages are a channel name and a
    /// text, queued on the wire and handed to the registered handlers when Pump runs.
    /// </summary>
    public sealed class NetworkManager
    {
        // Queues by address: "server", or "client<id>". Only BCL types, so every load context shares them.
        static ConcurrentDictionary<string, ConcurrentQueue<string[]>> Wire =>
            (ConcurrentDictionary<string, ConcurrentQueue<string[]>>)AppDomain.CurrentDomain.GetData("StandIn.Wire")
            ?? Make();
        static ConcurrentDictionary<string, ConcurrentQueue<string[]>> Make()
        {
            lock (typeof(object))
            {
                if (AppDomain.CurrentDomain.GetData("StandIn.Wire") == null)
                    AppDomain.CurrentDomain.SetData("StandIn.Wire", new ConcurrentDictionary<string, ConcurrentQueue<string[]>>());
                return (ConcurrentDictionary<string, ConcurrentQueue<string[]>>)AppDomain.CurrentDomain.GetData("StandIn.Wire");
            }
        }

        readonly Dictionary<string, Action<string>> _toClient = new();
        readonly Dictionary<string, Action<NetworkConnection, string>> _toServer = new();
        readonly string _me;
        public bool IsServer { get; }
        public bool IsClient => true;
        public int ClientId { get; }
        public event Action<NetworkConnection> RemoteClientJoined;

        /// <summary>
        /// FishNet's NetworkManager is a MonoBehaviour in the scene that starts connections through
        /// its server and client managers. Here it is a plain object, and it exists only once
        /// StartHost or StartClient has been called.
        /// </summary>
        NetworkManager(bool server, int id) { IsServer = server; ClientId = id; _me = server ? "server" : "client" + id; Wire[_me] = new ConcurrentQueue<string[]>(); }

        public static NetworkManager StartHost() => InstanceFinder.NetworkManager = new NetworkManager(true, 0);
        public static NetworkManager StartClient(int id)
        {
            var n = InstanceFinder.NetworkManager = new NetworkManager(false, id);
            Send("server", "", "join", id);
            return n;
        }

        static void Send(string to, string channel, string text, int from)
        {
            if (Wire.TryGetValue(to, out var q)) q.Enqueue(new[] { channel, text, from.ToString() });
        }

        public void RegisterClientBroadcast(string channel, Action<string> onMessage) => _toClient[channel] = onMessage;
        public void RegisterServerBroadcast(string channel, Action<NetworkConnection, string> onMessage) => _toServer[channel] = onMessage;

        /// <summary>Server to every remote client, or to one.</summary>
        public void BroadcastToClients(string channel, string text, NetworkConnection only = null)
        {
            foreach (var k in Wire.Keys)
                if (k.StartsWith("client") && (only == null || k == "client" + only.ClientId)) Send(k, channel, text, 0);
        }

        /// <summary>Client to the server.</summary>
        public void BroadcastToServer(string channel, string text) => Send("server", channel, text, ClientId);

        /// <summary>Hands what arrived to the handlers; the game's network tick.</summary>
        public void Pump()
        {
            if (!Wire.TryGetValue(_me, out var q)) return;
            while (q.TryDequeue(out var m))
            {
                var from = new NetworkConnection { ClientId = int.Parse(m[2]) };
                if (m[0] == "" && m[1] == "join") RemoteClientJoined?.Invoke(from);
                else if (IsServer && _toServer.TryGetValue(m[0], out var s)) s(from, m[1]);
                else if (!IsServer && _toClient.TryGetValue(m[0], out var c)) c(m[1]);
            }
        }

        public void Stop() { Wire.TryRemove(_me, out _); if (InstanceFinder.NetworkManager == this) InstanceFinder.NetworkManager = null; }
    }
}
