// Stand-in for the store client (Steamworks.NET): nobody is logged in, so Init answers false and no stats are
// ever received. Only a test's own call to SteamAPI.SetLoggedInForTests may change that.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultNone = 0,
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultNoConnection = 3,
        k_EResultInvalidPassword = 5,
        k_EResultLoggedInElsewhere = 6,
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public static class SteamAPI
    {
        static bool loggedIn;
        internal static bool initialized;

        // Test hook: the only way to make the stand-in answer as a logged-in client. Logging out also shuts down.
        public static void SetLoggedInForTests(bool value)
        {
            loggedIn = value;
            if (!value) Shutdown();
        }

        public static bool Init()
        {
            initialized = loggedIn;
            return initialized;
        }

        // Delivers the queued results to the registered callbacks.
        public static void RunCallbacks() { CallbackDispatcher.RunQueued(); }

        public static void Shutdown()
        {
            initialized = false;
            SteamUserStats.Clear();
            CallbackDispatcher.Clear();
        }
    }

    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        internal static bool received;

        internal static void Clear()
        {
            received = false;
            intStats.Clear();
            floatStats.Clear();
        }

        // Asks for the user's stats: answered by a UserStatsReceived_t on the next RunCallbacks.
        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.initialized) return false;
            // The queued result always says OK and leaves m_nGameID at 0, where the real client
            // fills in the game's ID and can report a failure such as a lost connection.
            CallbackDispatcher.Queue(new UserStatsReceived_t { m_eResult = EResult.k_EResultOK }, () => received = true);
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (!SteamAPI.initialized || !received) return false;
            // A name that was never set reads as 0 with true here, and so does an int name read
            // through the float overload. The real client returns false for a stat the app does
            // not define or one of the other type.
            intStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            if (!SteamAPI.initialized || !received) return false;
            floatStats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (!SteamAPI.initialized || !received) return false;
            // Any name is accepted and stored, where the real client returns false for a stat the
            // app does not define.
            intStats[pchName] = nData;
            return true;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (!SteamAPI.initialized || !received) return false;
            floatStats[pchName] = fData;
            return true;
        }

        // The stand-in keeps stats in memory only.
        public static bool StoreStats() { return SteamAPI.initialized && received; }
    }

    // Registered handlers per result type, and the queue of results waiting for RunCallbacks.
    static class CallbackDispatcher
    {
        static readonly Dictionary<Type, List<Action<object>>> handlers = new Dictionary<Type, List<Action<object>>>();
        static readonly List<KeyValuePair<object, Action>> queue = new List<KeyValuePair<object, Action>>();

        internal static void Register(Type type, Action<object> handler)
        {
            List<Action<object>> list;
            if (!handlers.TryGetValue(type, out list)) handlers[type] = list = new List<Action<object>>();
            list.Add(handler);
        }

        internal static void Unregister(Type type, Action<object> handler)
        {
            List<Action<object>> list;
            if (handlers.TryGetValue(type, out list)) list.Remove(handler);
        }

        internal static void Queue(object result, Action onDelivered) { queue.Add(new KeyValuePair<object, Action>(result, onDelivered)); }

        internal static void RunQueued()
        {
            KeyValuePair<object, Action>[] pending = queue.ToArray();
            queue.Clear();
            foreach (KeyValuePair<object, Action> item in pending)
            {
                if (item.Value != null) item.Value();
                List<Action<object>> list;
                if (handlers.TryGetValue(item.Key.GetType(), out list))
                    foreach (Action<object> h in list.ToArray()) h(item.Key);
            }
        }

        internal static void Clear() { queue.Clear(); }
    }

    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        DispatchDelegate func;
        readonly Action<object> dispatch;

        Callback() { dispatch = o => { if (func != null) func((T)o); }; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> cb = new Callback<T>();
            cb.Register(func);
            return cb;
        }

        public void Register(DispatchDelegate func)
        {
            if (func == null) throw new Exception("Callback function must not be null.");
            if (this.func != null) Unregister();
            this.func = func;
            CallbackDispatcher.Register(typeof(T), dispatch);
        }

        public void Unregister()
        {
            CallbackDispatcher.Unregister(typeof(T), dispatch);
            func = null;
        }

        public void Dispose() { Unregister(); }
    }
}
