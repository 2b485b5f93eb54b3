/*
 * Checks joining from the main menu. The join menu opens only for a valid code name, and Back
 * returns to the main menu with code and warning cleared. A host's join code or an accepted
 * invite, used from a copy started by StartAnotherCopy, reaches the host's lobby as a client.
 * Empty or malformed codes only warn. A remote player spawns with none of the host's input or
 * animation components.
 */
using Mirror;
using Steamworks;
using UnityEngine;
using Xunit;

public class JoiningTests : SceneTest
{
    [Fact]
    public void JoinMenuOpensForAValidCodeNameAndBackClearsIt()
    {
        Run("type codename Bob!", "click join");
        Assert.True(game.mainMenu.activeSelf);
        Assert.Equal("Your code name cannot have any special characters.", game.codeNameWarning.text);

        Run("type codename Bob", "click join");
        Assert.True(game.joinMenu.activeSelf);
        Assert.False(game.mainMenu.activeSelf);

        Run("type joincode abc", "click enter", "click back");
        Assert.True(game.mainMenu.activeSelf);
        Assert.Equal("", game.joinCodeInput.text);
        Assert.Equal("", game.joinCodeWarning.text);
    }

    [Fact]
    public void JoinCodeTakesTheClientToTheHost()
    {
        Host();
        // Saved before the second copy starts, since the static SteamLobby values are what the
        // join is compared against.
        string joinCode = SteamLobby.joinCode;
        CSteamID lobby = SteamLobby.lobbyID;

        StartAnotherCopy();
        Run("type codename Bob", "click join", "type joincode " + joinCode, "click enter");

        Assert.Equal(lobby, SteamLobby.lobbyID);
        Assert.True(NetworkClient.active);
        Assert.False(NetworkServer.active);
        // The client's address is expected to be the same Steam ID that the host stores as
        // HostAddress.
        Assert.Equal(SteamUser.GetSteamID().ToString(), game.networkManager.networkAddress);
    }

    [Theory]
    [InlineData("", "Please enter a join code from the host to join the session.")]
    [InlineData("abc", "Not a valid join code.")]
    [InlineData("#!", "Not a valid join code.")]
    public void AWrongJoinCodeJoinsNothing(string joinCode, string warning)
    {
        Run("type codename Bob", "click join", "type joincode " + joinCode, "click enter", "wait 0.1");

        Assert.Equal(warning, game.joinCodeWarning.text);
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void AcceptingAnInviteTakesTheClientToTheHost()
    {
        Host();
        CSteamID lobby = SteamLobby.lobbyID;

        StartAnotherCopy();
        Run("invite " + lobby, "wait 0.1");

        Assert.True(NetworkClient.active);
        Assert.Equal(SteamUser.GetSteamID().ToString(), game.networkManager.networkAddress);
    }

    [Fact]
    public void ARemotePlayerSpawnsWithoutTheHostsControls()
    {
        Host();
        Run("connect", "wait 0.1");

        // The remote player is looked up under key 2 of spawned and is expected at (3, 0, 0).
        NetworkIdentity remote = NetworkServer.spawned[2];
        Assert.Equal("Player [connId=1]", remote.gameObject.name);
        Assert.Equal(new Vector3(3, 0, 0), remote.transform.position);
        Assert.Null(remote.GetComponent<PlayerController>());
        Assert.Null(remote.GetComponent<UnityEngine.InputSystem.PlayerInput>());
        Assert.Null(remote.GetComponent<InputReader>());
        Assert.Null(remote.GetComponent<AnimationController>());

        // Moving the host's input walks only the local player; the remote one stays where it
        // spawned.
        Run("Move 0 1", "wait 0.5");
        Assert.True(Player.position.z > 1);
        Assert.Equal(new Vector3(3, 0, 0), remote.transform.position);
        Assert.Equal(PlayerStateMachine.PlayerState.moveCycle, PlayerStateMachine.playerState);
    }
}
