// Stand-in for Steamworks.NET (namespace Steamworks): Callback<T> and the callback queue that SteamManager runs each frame.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);
        DispatchDelegate m_Func;

        // Registers the handler until Steam shuts down; Steam raises every registered handler of T.
        public static Callback<T> Create(DispatchDelegate func)
        {
            var cb = new Callback<T> { m_Func = func };
            SteamAPI.Register(typeof(T), cb);
            return cb;
        }

        internal static void Raise(T param)
        {
            foreach (object o in SteamAPI.Registered(typeof(T)))
                ((Callback<T>)o).m_Func(param);
        }
    }

    // The local user and the network state come from settings (environment variables); tests may change them.
    public static class SteamSettings
    {
        public static ulong UserId = ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out ulong id) ? id : 76561190000000001UL;
        public static string UserName = Environment.GetEnvironmentVariable("STEAM_USER_NAME") ?? "Player";
        // Steam's servers unreachable: lobbies can't be created, joined or listed, a host can't start.
        public static bool Offline = Environment.GetEnvironmentVariable("STEAM_OFFLINE") == "1";
    }

    internal static class SteamAPI
    {
        static readonly Dictionary<Type, List<object>> callbacks = new Dictionary<Type, List<object>>();
        static readonly Queue<Action> pending = new Queue<Action>();
        internal static uint LastTicket;
        internal static readonly HashSet<uint> CanceledTickets = new HashSet<uint>();
        internal static readonly Dictionary<ulong, uint> AuthSessions = new Dictionary<ulong, uint>();

        internal static void Register(Type t, object cb)
        {
            if (!callbacks.TryGetValue(t, out var list)) callbacks[t] = list = new List<object>();
            list.Add(cb);
        }

        internal static List<object> Registered(Type t)
        {
            return callbacks.TryGetValue(t, out var list) ? new List<object>(list) : new List<object>();
        }

        // Results arrive on the next RunCallbacks, as Steam delivers them.
        internal static void Post(Action a) { pending.Enqueue(a); }

        internal static void RunCallbacks()
        {
            for (int n = pending.Count; n > 0; n--) pending.Dequeue()();
        }

        internal static void Shutdown()
        {
            callbacks.Clear(); pending.Clear(); CanceledTickets.Clear(); AuthSessions.Clear();
            SteamHub.Reset();
            SteamPeer.Shutdown();
        }
    }
}
