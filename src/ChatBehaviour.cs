/*
 * Carries chat from one client to all: the sending client calls a command that runs on the server,
 * which broadcasts the sender's netId and the text prefixed with its connection id to every
 * client.
 */
using System;
using UnityEngine;
using Mirror;

public class ChatBehaviour : NetworkBehaviour
{

    public static event Action<string, string> OnMessageReceived;

    [Client]
    public void SendChatMessage(string message)
    {
        CmdSendMessage(message);
    }

    [Command]
    void CmdSendMessage(string message)
    {
        uint netID = GetComponent<NetworkIdentity>().netId;
        // For netId 5, connection 2 and "hi" this broadcasts ("5", "[2]: hi").
        RpcHandleMessage(string.Format("{0}", netID), string.Format("[{0}]: {1}", connectionToClient.connectionId, message));
    }

    [ClientRpc]
    void RpcHandleMessage(string netID, string message)
    {
        // The static event fires once per message on each client, whichever player's object
        // received it.
        OnMessageReceived?.Invoke(netID ?? "", "\n" + message);
    }
}
