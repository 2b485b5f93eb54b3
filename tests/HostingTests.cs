/*
 * Checks the main menu at start and hosting from it. A valid code name makes a lobby whose
 * HostAddress is the host's Steam ID, gives a join code, and spawns the named player at (0, 4, 0)
 * on localhost with the explore and aiming cameras aimed at it. An empty name or one with special
 * characters shows a warning and starts no server.
 */
using Cinemachine;
using Mirror;
using Steamworks;
using UnityEngine;
using Xunit;

public class HostingTests : SceneTest
{
    [Fact]
    public void StartOpensTheMainMenuWithNoPlayer()
    {
        Assert.True(game.mainMenu.activeSelf);
        Assert.False(game.joinMenu.activeSelf);
        Assert.Equal("", game.codeNameWarning.text);
        Assert.Equal("", game.joinCodeWarning.text);
        Assert.Empty(NetworkServer.spawned);
    }

    [Fact]
    public void HostingCreatesALobbyAndSpawnsTheNamedPlayer()
    {
        Run("type codename Fox", "click host");

        Assert.True(SteamLobby.lobbyID.IsLobby());
        Assert.Equal(SteamUser.GetSteamID().ToString(), SteamMatchmaking.GetLobbyData(SteamLobby.lobbyID, "HostAddress"));
        Assert.False(string.IsNullOrEmpty(SteamLobby.joinCode));
        Assert.Equal("Player [connId=0]", game.LocalPlayer.gameObject.name);
        Assert.Equal(new Vector3(0, 4, 0), Player.position);
        Assert.Equal("localhost", game.networkManager.networkAddress);

        // The name tag comes through a synced value, so it is read only after a wait.
        Run("wait 1");
        Assert.Equal("Fox", Game.NameTag(game.LocalPlayer));
        var explore = game.cameras[0].GetComponent<CinemachineFreeLook>();
        var aiming = game.cameras[1].GetComponent<CinemachineVirtualCamera>();
        Assert.Equal(game.LocalPlayer.GetComponent<Player>().CharacterModelToFollow, explore.Follow);
        Assert.Equal("Explore Look At", explore.LookAt.gameObject.name);
        Assert.Equal("Aiming Look At", aiming.LookAt.gameObject.name);
    }

    [Theory]
    [InlineData("", "Please enter your code name.")]
    [InlineData("Fox!", "Your code name cannot have any special characters.")]
    public void AnInvalidCodeNameMakesNoLobby(string codeName, string warning)
    {
        // The short wait gives anything started by mistake a chance to show in NetworkServer
        // before the checks.
        Run("type codename " + codeName, "click host", "wait 0.1");

        Assert.Equal(warning, game.codeNameWarning.text);
        Assert.False(NetworkServer.active);
        Assert.Empty(NetworkServer.spawned);
    }
}
