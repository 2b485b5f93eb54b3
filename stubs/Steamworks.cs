/*
 * Stand-in for Steamworks.NET (Steamworks) and the SteamManager scene script that starts Steam.
 * Steam is a service and is not rebuilt: callbacks are queued and run by SteamManager's Update, the
 * user is an individual account whose id is the process id, and lobbies are files in a folder
 * under the temp folder, so a second copy of the program on this machine finds the first one's
 * lobby. Steam IDs follow Valve's documented layout: bits 0-31 account id, 32-51 instance,
 * 52-55 account type, 56-63 universe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get; internal set; }

    private void Awake()
    {
        Initialized = true;
    }

    private void Update()
    {
        Steamworks.SteamAPI.RunCallbacks();
    }
}

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1
    }

    public enum ELobbyType
    {
        k_ELobbyTypePublic = 2
    }

    public struct CSteamID
    {
        const uint UNIVERSE_PUBLIC = 1;
        internal const uint TYPE_INDIVIDUAL = 1;
        internal const uint TYPE_CHAT = 8;
        internal const uint INSTANCE_USER = 1;
        const uint CHAT_INSTANCE_FLAG_LOBBY = 0x40000;
        const uint CHAT_INSTANCE_FLAG_MMS_LOBBY = 0x20000;
        internal const uint INSTANCE_LOBBY = CHAT_INSTANCE_FLAG_LOBBY | CHAT_INSTANCE_FLAG_MMS_LOBBY;

        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        internal CSteamID(uint accountId, uint instance, uint accountType)
        {
            m_SteamID = (ulong)UNIVERSE_PUBLIC << 56 | (ulong)accountType << 52 | (ulong)instance << 32 | accountId;
        }

        uint AccountType => (uint)(m_SteamID >> 52) & 0xF;
        uint Instance => (uint)(m_SteamID >> 32) & 0xFFFFF;

        public bool IsLobby()
        {
            return AccountType == TYPE_CHAT && (Instance & CHAT_INSTANCE_FLAG_LOBBY) != 0;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        public static Callback<T> Create(DispatchDelegate func)
        {
            SteamAPI.handlers.Add((typeof(T), param => func((T)param)));
            return new Callback<T>();
        }
    }

    public static class SteamAPI
    {
        internal static readonly List<(Type type, Action<object> handler)> handlers = new List<(Type, Action<object>)>();
        static readonly List<object> _pending = new List<object>();

        /// <summary>
        /// Queues a callback as Steam does; the host posts GameLobbyJoinRequested_t this way when
        /// an invite is accepted in the overlay.
        /// </summary>
        public static void Post<T>(T param)
        {
            _pending.Add(param);
        }

        public static void RunCallbacks()
        {
            List<object> batch = _pending.ToList();
            _pending.Clear();
            foreach (object param in batch)
            {
                foreach (var (type, handler) in handlers.ToList().Where(entry => entry.type == param.GetType()))
                {
                    handler(param);
                }
            }
        }

        internal static void Reset()
        {
            handlers.Clear();
            _pending.Clear();
            SteamManager.Initialized = false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID((uint)Environment.ProcessId, CSteamID.INSTANCE_USER, CSteamID.TYPE_INDIVIDUAL);
        }
    }

    public static class SteamMatchmaking
    {
        static readonly string LobbyFolder = Path.Combine(Path.GetTempPath(), "steam-stand-in-lobbies");

        static string LobbyFile(CSteamID steamIDLobby) => Path.Combine(LobbyFolder, steamIDLobby.ToString());

        static Dictionary<string, string> ReadLobby(CSteamID steamIDLobby)
        {
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(LobbyFile(steamIDLobby)));
        }

        /// <summary>
        /// This user's lobby takes the user's account id; Steam answers with LobbyCreated_t and
        /// then enters the creator, so LobbyEnter_t follows.
        /// </summary>
        public static void CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            var lobby = new CSteamID((uint)Environment.ProcessId, CSteamID.INSTANCE_LOBBY, CSteamID.TYPE_CHAT);
            Directory.CreateDirectory(LobbyFolder);
            File.WriteAllText(LobbyFile(lobby), "{}");
            SteamAPI.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = lobby.m_SteamID });
            SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = lobby.m_SteamID });
        }

        /// <summary>
        /// Enters a lobby that exists; one that does not is not entered and nothing is posted.
        /// </summary>
        public static void JoinLobby(CSteamID steamIDLobby)
        {
            if (File.Exists(LobbyFile(steamIDLobby)))
            {
                SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID });
            }
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            Dictionary<string, string> data = ReadLobby(steamIDLobby);
            data[pchKey] = pchValue;
            File.WriteAllText(LobbyFile(steamIDLobby), JsonSerializer.Serialize(data));
            return true;
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            if (!File.Exists(LobbyFile(steamIDLobby))) { return string.Empty; }

            return ReadLobby(steamIDLobby).TryGetValue(pchKey, out string value) ? value : string.Empty;
        }
    }
}
