/*
 * Checks the local player once it has landed from its spawn: walking and turning relative to the
 * camera, stopping, holding still while chat is open, jump and fall states with their animator
 * states, the landing chosen by fall time, aiming that swaps cameras and animator modes, switching
 * cameras by priority, and zoom that eases the orbit radii within limits. Landed hosts a game and
 * waits half a second for the move cycle. FallFrom places the player at a height and runs frames
 * until it is no longer falling.
 */
using Cinemachine;
using UnityEngine;
using Xunit;
using State = PlayerStateMachine.PlayerState;

public class PlayingTests : SceneTest
{
    Animator Animator => game.LocalPlayer.GetComponent<Animator>();
    string AnimatorState => Animator.GetCurrentAnimatorStateInfo(0).stateName;
    CinemachineFreeLook FreeLook => game.cameras[0].GetComponent<CinemachineFreeLook>();

    void Landed()
    {
        Host();
        Run("wait 0.5");
        Assert.True(PlayerStateMachine.IsState(State.moveCycle));
    }

    [Fact]
    public void MoveWalksAlongTheCameraAndTurnsThePlayer()
    {
        Landed();
        Run("Move 0 1");
        // Velocity is about 0.01 right after Move, so speed builds up over frames. After a second,
        // VelocityZ is 1 and z is near 3, about 3 units a second.
        Assert.Equal(0.01f, (float)Animator.parameters["Velocity"], 3);
        Run("wait 1");
        Assert.InRange(Player.position.z, 2.8f, 3.2f);
        Assert.Equal(1f, (float)Animator.parameters["VelocityZ"]);

        Run("Move 1 0", "wait 1");
        Assert.InRange(Player.position.x, 2.8f, 3.2f);
        // Walking along +x also turns the player's forward to +x.
        Assert.Equal(1f, Player.forward.x, 2);

        Run("Move 0 0", "wait 0.1");
        Vector3 stopped = Player.position;
        Run("wait 0.5");
        Assert.Equal(stopped, Player.position);

        // With chat open, held movement input no longer moves the player.
        Run("Move 0 1", "OpenChat");
        Vector3 inChat = Player.position;
        Run("wait 0.5");
        Assert.Equal(inChat, Player.position);
    }

    [Fact]
    public void JumpRisesAndLandsBackInTheMoveCycle()
    {
        Run("type codename Fox", "click host", "wait 0.1", "Jump");
        // A jump pressed straight after hosting does nothing, because the player is still falling
        // from y = 4; only once landed does it give the jumping state.
        Assert.True(PlayerStateMachine.IsState(State.falling));

        Run("wait 1.5", "Jump");
        Assert.True(PlayerStateMachine.IsState(State.jumping));
        Assert.Equal("Jump", AnimatorState);
        Run("wait 0.3");
        // After 0.3 s of the jump the height is expected between 0.8 and 1, and after 0.5 s more
        // the player is back at 0 in the move cycle.
        Assert.InRange(Player.position.y, 0.8f, 1f);

        Run("wait 0.5");
        Assert.Equal(0, Player.position.y);
        Assert.True(PlayerStateMachine.IsState(State.moveCycle));
    }

    [Fact]
    public void TheHostFallsFromItsStartAndLands()
    {
        Run("type codename Fox", "click host", "wait 0.1");
        Assert.True(PlayerStateMachine.IsState(State.falling));
        // With the stub animator, Falling and HardLanding are trigger names, upper-cased and
        // played for half a second.
        Assert.Equal("Falling", AnimatorState);
        float fallTime = AnimInputs.fallTime;
        Run("wait 0.1");
        Assert.True(AnimInputs.fallTime > fallTime);

        Run("wait 0.6");
        Assert.True(PlayerStateMachine.IsState(State.landing));
        Assert.Equal("HardLanding", AnimatorState);
        Run("wait 0.6");
        Assert.True(PlayerStateMachine.IsState(State.moveCycle));
    }

    /// <summary>
    /// Sets the height directly and runs zero-length waits until the state is no longer falling,
    /// then returns the state reached.
    /// </summary>
    State FallFrom(float height)
    {
        Player.position = new Vector3(0, height, 0);
        do
        {
            Run("wait 0");
        } while (PlayerStateMachine.IsState(State.falling));
        return PlayerStateMachine.playerState;
    }

    [Fact]
    public void LandingPicksItsAnimationByFallTime()
    {
        Landed();
        // At default gravity a fall from 4 lands hard. At gravity -60 a fall from 2 lands soft. At
        // -100 a fall from 1.5 takes under 0.2 s, and the player goes straight to the move cycle
        // with no landing state.
        Assert.Equal(State.landing, FallFrom(4));
        Assert.Equal("HardLanding", AnimatorState);
        Run("wait 0.6");

        game.LocalPlayer.GetComponent<PlayerController>().gravity = -60;
        Assert.Equal(State.landing, FallFrom(2));
        Assert.Equal("SoftLanding", AnimatorState);
        Run("wait 0.6");
        Assert.True(PlayerStateMachine.IsState(State.moveCycle));

        game.LocalPlayer.GetComponent<PlayerController>().gravity = -100;
        Assert.Equal(State.moveCycle, FallFrom(1.5f));
        Assert.True(AnimInputs.fallTime < 0.2f);
    }

    [Fact]
    public void AimingSwitchesCameraAnimatorAndFacing()
    {
        Landed();
        // The player last walked along +x, yet half a second into aiming its forward is +z.
        Run("Move 1 0", "wait 0.5", "Move 0 0", "AimingTrigger", "wait 0.5");

        Assert.True(game.cameras[1].activeSelf);
        Assert.False(game.cameras[0].activeSelf);
        Assert.Equal(true, Animator.parameters["PlayerModeAiming"]);
        Assert.Equal(false, Animator.parameters["PlayerModeExplore"]);
        Assert.Equal(1f, Player.forward.z, 2);

        Run("AimingTrigger");
        Assert.True(game.cameras[0].activeSelf);
        Assert.False(game.cameras[1].activeSelf);
        Assert.Equal(true, Animator.parameters["PlayerModeExplore"]);
    }

    [Fact]
    public void CamerasSwitchViaPriorityAndChatFreezesTheLiveOne()
    {
        // In priority mode, aiming raises the aiming camera to 11 while free-look stays at 10, and
        // both stay active. Chat freezes only the live camera, so free-look keeps 300 until it is
        // the live one again.
        StartAnotherCopy(switchCamerasViaPriority: true);
        Landed();
        Run("AimingTrigger");
        Assert.Equal(11, game.cameras[1].GetComponent<CinemachineVirtualCamera>().Priority);
        Assert.Equal(10, FreeLook.Priority);
        Assert.True(game.cameras[0].activeSelf && game.cameras[1].activeSelf);

        Run("OpenChat");
        Assert.Equal(300, FreeLook.m_XAxis.m_MaxSpeed);
        Run("CloseChat", "AimingTrigger", "OpenChat");
        Assert.Equal(11, FreeLook.Priority);
        Assert.Equal(0, FreeLook.m_XAxis.m_MaxSpeed);
        Assert.False(FreeLook.GetComponent<CameraZoom>().enabled);
    }

    [Fact]
    public void ZoomEasesTheOrbitsTowardAClampedRadius()
    {
        Landed();
        // Zoom 120 then 0 eases the orbits toward radius 4: after a second the bottom orbit is
        // still between 4.01 and 5.9, and after 120 s the top and bottom sit at 4. Zooming out
        // stops the middle orbit at 9, and zooming while aiming leaves it there.
        Run("Zoom 120", "Zoom 0", "wait 1");
        Assert.InRange(FreeLook.m_Orbits[2].m_Radius, 4.01f, 5.9f);
        Run("wait 120");
        Assert.Equal(4, FreeLook.m_Orbits[0].m_Radius);
        Assert.Equal(4, FreeLook.m_Orbits[2].m_Radius);

        Run("Zoom -120", "wait 0.2", "Zoom 0", "wait 120");
        Assert.Equal(9, FreeLook.m_Orbits[1].m_Radius);

        Run("AimingTrigger", "Zoom 120", "wait 1", "Zoom 0", "AimingTrigger", "wait 1");
        Assert.Equal(9, FreeLook.m_Orbits[1].m_Radius);
    }
}
