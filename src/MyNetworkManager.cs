/*
 * Spawns each connecting client's player at a start position when one is registered, names the
 * object after the prefab and connection id, and hands it to Mirror as that connection's player.
 */
using Mirror;
using UnityEngine;

public class MyNetworkManager : NetworkManager
{
    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        // add player at correct spawn position
        Transform start = GetStartPosition();
        // GetStartPosition returns null when no start positions exist, and the prefab's own
        // position and rotation are used then.
        var player = start != null
            ? Instantiate(playerPrefab, start.position, start.rotation)
            : Instantiate(playerPrefab);

        // instantiating a "Player" prefab gives it the name "Player(clone)"
        // => appending the connectionId is WAY more useful for debugging!

        player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
        NetworkServer.AddPlayerForConnection(conn, player);

        Debug.Log("New player added: " + player.name);
    }

    void OnStartLocalPlayer()
    {
        
    }
}
