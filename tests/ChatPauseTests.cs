/*
 * Checks the chat and pause overlays from the host's side. Opening either one hides the chat
 * button, switches the local player's input to its own action map and freezes the free-look
 * camera, and closing it restores player controls and camera speeds. The pause menu also shows the
 * lobby's join code and copies it to the copy buffer. A last test checks that player name tags
 * follow their synced names, both for the host's player and for a bare object added as a player.
 */
using Cinemachine;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ChatPauseTests : SceneTest
{
    CinemachineFreeLook FreeLook => game.cameras[0].GetComponent<CinemachineFreeLook>();
    string ActionMap => game.LocalPlayer.GetComponent<PlayerInput>().currentActionMap.name;

    [Fact]
    public void ChatSendsMessagesAndFreezesTheCameraWhileOpen()
    {
        Host();
        Run("OpenChat");
        Assert.True(game.chatInput.gameObject.activeSelf);
        Assert.False(game.chatButton.activeSelf);
        Assert.Equal("ChatControls", ActionMap);
        Assert.True(GameState.Instance.menuState);
        // A frozen camera shows as an X-axis max speed of 0 with zoom disabled. Closing the chat
        // is expected to bring back 300 on X and 2 on Y.
        Assert.Equal(0, FreeLook.m_XAxis.m_MaxSpeed);
        Assert.False(FreeLook.GetComponent<CameraZoom>().enabled);

        // A jump pressed while chatting must leave the player in the move cycle. Each sent message
        // adds a [Fox] line and a [0] line to the output and empties the field.
        Run("Jump", "type chat hello", "SendMessage");
        Assert.True(PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.moveCycle));
        Assert.Equal("\n[Fox]: \n[0]: hello", game.chatOutput.text);
        Assert.Equal("", game.chatInput.text);

        // A message of spaces only is not sent: the field keeps it, and the output later holds
        // only hello and bye.
        Run("type chat   ", "click send");
        Assert.Equal("  ", game.chatInput.text);
        Run("type chat bye", "click send");
        Assert.Equal("\n[Fox]: \n[0]: hello\n[Fox]: \n[0]: bye", game.chatOutput.text);

        Run("CloseChat");
        Assert.False(game.chatInput.gameObject.activeSelf);
        Assert.True(game.chatButton.activeSelf);
        Assert.Equal("PlayerControls", ActionMap);
        Assert.Equal(300, FreeLook.m_XAxis.m_MaxSpeed);
        Assert.Equal(2, FreeLook.m_YAxis.m_MaxSpeed);
        Assert.True(FreeLook.GetComponent<CameraZoom>().enabled);

        // A destroyed chat UI no longer takes messages.
        Object.Destroy(PlayerLoop.scene.Find(gameObject => gameObject.name == "ChatUI"));
        // Calling SendChatMessage directly after the UI is gone must neither throw nor change the
        // output.
        game.LocalPlayer.GetComponent<ChatBehaviour>().SendChatMessage("late");
        Assert.Equal("\n[Fox]: \n[0]: hello\n[Fox]: \n[0]: bye", game.chatOutput.text);
    }

    [Fact]
    public void PauseShowsAndCopiesTheJoinCode()
    {
        Host();
        Run("PauseGame");
        Assert.True(game.pausePanel.activeSelf);
        Assert.Equal("Join Code: " + SteamLobby.joinCode, game.joinCodeText.text);
        Assert.False(game.chatButton.activeSelf);
        Assert.Equal(0, FreeLook.m_XAxis.m_MaxSpeed);
        Assert.Equal("PauseMenuControls", ActionMap);

        Run("click copy");
        Assert.Equal(SteamLobby.joinCode, GUIUtility.systemCopyBuffer);

        Run("EscapePauseMenu");
        Assert.False(game.pausePanel.activeSelf);
        Assert.True(game.chatButton.activeSelf);
        Assert.Equal(300, FreeLook.m_XAxis.m_MaxSpeed);
        Assert.Equal("PlayerControls", ActionMap);
    }

    [Fact]
    public void NameTagsFollowTheirSyncVars()
    {
        Host();
        // The non-public command is called through reflection with a name that has a special
        // character, and the tag is expected to read Fox. The check comes after a frame, because
        // SyncVar hooks run at the end of RunFrame.
        typeof(Player).GetMethod("CmdSetPlayerName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(game.LocalPlayer.GetComponent<Player>(), new object[] { "Fox!" });
        Run("wait 0");
        Assert.Equal("Fox", Game.NameTag(game.LocalPlayer));

        // A bare object with an identity, a name tag and a text is wired through the private
        // playerNameText field and added as the player of connection 5. This shows that
        // SetCodeName reaches the text through its hook.
        var tagged = new GameObject("Tagged");
        tagged.AddComponent<NetworkIdentity>();
        var nameTag = tagged.AddComponent<PlayerNameTag>();
        var text = tagged.AddComponent<TMP_Text>();
        typeof(PlayerNameTag).GetField("playerNameText", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(nameTag, text);
        NetworkServer.AddPlayerForConnection(new NetworkConnectionToClient(5), tagged);
        nameTag.SetCodeName("Bob");
        Run("wait 0");
        Assert.Equal("Bob", text.text);
    }
}
