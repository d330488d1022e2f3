// Stand-in for Steamworks.NET and its SteamManager: a plain running client with in-memory achievements.
using System;
using System.Collections.Generic;

public class SteamManager
{
    public static bool Initialized = true;

    internal static void StandInReset()
    {
        Initialized = true;
        Steamworks.SteamUserStats.achieved.Clear();
        Steamworks.CallbackRegistry.handlers.Clear();
    }
}

namespace Steamworks
{
    public static class SteamUserStats
    {
        internal static readonly HashSet<string> achieved = new HashSet<string>();

        /// <summary>
        /// Returns true for any name here, where Steam returns false before stats are received or
        /// for a name the app does not define.
        /// </summary>
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = achieved.Contains(pchName);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            achieved.Add(pchName);
            return true;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => Environment.UserName;
    }

    public static class SteamApps
    {
        public static int GetAppBuildId() => 1000;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    static class CallbackRegistry
    {
        internal static readonly List<Delegate> handlers = new List<Delegate>();
    }

    public class Callback<T>
    {
        public static Callback<T> Create(Action<T> func)
        {
            CallbackRegistry.handlers.Add(func);
            return new Callback<T>();
        }

        public static void Post(T param)
        {
            foreach (var h in CallbackRegistry.handlers.ToArray())
                if (h is Action<T> a) a(param);
        }
    }
}
