/*
 * Each test gets a fresh scene from the example's own builder and drives it with the example's
 * commands. The game keeps static state, so the tests run one at a time.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest
{
    protected Game game;

    protected SceneTest(bool switchCamerasViaPriority = false)
    {
        // What a fresh start of the program has: the game's own statics at their defaults.
        PlayerStateMachine.playerState = PlayerStateMachine.PlayerState.moveCycle;
        PlayerStateMachine.playerMode = PlayerStateMachine.PlayerMode.explore;
        PlayerInputs.movementInput = Vector2.zero;
        PlayerInputs.zoomInput = 0;
        game = new Game(switchCamerasViaPriority);
    }

    /// <summary>
    /// A second copy of the program on this machine: a fresh scene, while lobbies stay.
    /// </summary>
    protected void StartAnotherCopy(bool switchCamerasViaPriority = false)
    {
        game = new Game(switchCamerasViaPriority);
    }

    protected void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            game.Run(line);
        }
    }

    protected void Host()
    {
        Run("type codename Fox", "click host", "wait 1.5");
    }

    protected Transform Player => game.LocalPlayer.transform;
}
