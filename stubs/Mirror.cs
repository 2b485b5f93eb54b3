/*
 * Stand-in for Mirror networking (Mirror), host mode in one process with no transport: the host is
 * server and client at once, connection 0 is its own, commands and RPCs called directly run at
 * once, and after each frame's Updates a changed SyncVar calls its hook. A client started toward
 * a remote address is only marked active: nothing carries it there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class NetworkConnectionToClient
    {
        public readonly int connectionId;

        public NetworkConnectionToClient(int networkConnectionId)
        {
            connectionId = networkConnectionId;
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        internal readonly Dictionary<FieldInfo, object> syncVarValues = new Dictionary<FieldInfo, object>();

        public NetworkConnectionToClient connectionToClient => GetComponent<NetworkIdentity>().connectionToClient;

        public bool isOwned => connectionToClient != null && connectionToClient == NetworkServer.localConnection;

        internal IEnumerable<FieldInfo> SyncVars()
        {
            return GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(field => field.GetCustomAttribute<SyncVarAttribute>() != null);
        }
    }

    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;

        public void SetTrigger(string triggerName)
        {
            animator.SetTrigger(triggerName);
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
        public static NetworkIdentity localPlayer { get; internal set; }
        /// <summary>In host mode the client sees the server's own spawned objects.</summary>
        public static Dictionary<uint, NetworkIdentity> spawned => NetworkServer.spawned;
    }

    public static class NetworkServer
    {
        static uint _nextNetId = 1;

        public static bool active { get; internal set; }
        public static NetworkConnectionToClient localConnection { get; internal set; }
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>
        /// Always returns true in this stub; Mirror returns false when the object has no
        /// NetworkIdentity or the connection already has a player.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            identity.netId = _nextNetId++;
            identity.connectionToClient = conn;
            spawned[identity.netId] = identity;
            foreach (NetworkBehaviour behaviour in player.components.OfType<NetworkBehaviour>())
            {
                foreach (FieldInfo field in behaviour.SyncVars())
                {
                    behaviour.syncVarValues[field] = field.GetValue(behaviour);
                }
            }
            if (conn == localConnection)
            {
                NetworkClient.localPlayer = identity;
            }
            return true;
        }

        /// <summary>
        /// Mirror's host sees a SyncVar change at once and calls its hook with the old and new
        /// values; here that happens after the frame's Updates.
        /// </summary>
        internal static void CallSyncVarHooks()
        {
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (identity == null) { continue; }

                foreach (NetworkBehaviour behaviour in identity.gameObject.components.OfType<NetworkBehaviour>().ToList())
                {
                    foreach (FieldInfo field in behaviour.SyncVars())
                    {
                        object oldValue = behaviour.syncVarValues[field];
                        object newValue = field.GetValue(behaviour);
                        if (Equals(oldValue, newValue)) { continue; }

                        behaviour.syncVarValues[field] = newValue;
                        string hook = field.GetCustomAttribute<SyncVarAttribute>().hook;
                        if (hook != null)
                        {
                            behaviour.Call(hook, oldValue, newValue);
                        }
                    }
                }
            }
        }

        internal static void Reset()
        {
            active = false;
            NetworkClient.active = false;
            NetworkClient.localPlayer = null;
            localConnection = null;
            spawned.Clear();
            _nextNetId = 1;
            NetworkManager.startPositions.Clear();
            NetworkManager.startPositionIndex = 0;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        internal static readonly List<Transform> startPositions = new List<Transform>();
        internal static int startPositionIndex;

        public int maxConnections = 100;
        public string networkAddress = "localhost";
        public GameObject playerPrefab;

        public static void RegisterStartPosition(Transform start)
        {
            startPositions.Add(start);
        }

        /// <summary>
        /// Round robin over the registered start positions; null when there are none.
        /// </summary>
        public Transform GetStartPosition()
        {
            if (startPositions.Count == 0) { return null; }

            Transform start = startPositions[startPositionIndex % startPositions.Count];
            startPositionIndex++;
            return start;
        }

        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            // Mirror's default places the copy at GetStartPosition and names it after the prefab
            // and connection id; this stub instantiates at the prefab's own place and name.
            GameObject player = Instantiate(playerPrefab);
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            NetworkClient.active = true;
            NetworkServer.localConnection = new NetworkConnectionToClient(0);
            OnServerAddPlayer(NetworkServer.localConnection);
        }

        public void StartClient()
        {
            NetworkClient.active = true;
            Debug.Log("NetworkClient: connecting to " + networkAddress);
        }
    }
}
