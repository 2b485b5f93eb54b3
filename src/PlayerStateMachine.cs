/// <summary>
/// Static holder for the local player's mode and movement state, read and written by
/// PlayerController and AnimationController. Changing mode through SetMode or ToggleMode also
/// switches CameraController to the camera named by PlayerModeToString, unless switchCamera is
/// false; assigning playerMode directly skips the camera switch. States change through plain
/// setters with no transition checks, so any state can follow any other.
/// </summary>
public static class PlayerStateMachine
{
    public enum PlayerMode
    {
        explore,
        battle,
        aiming
    }

    public enum PlayerState 
    {
        moveCycle,
        jumping,
        falling,
        landing
    }

    /// <summary>
    /// Until set, these hold the first enum members, explore and moveCycle.
    /// </summary>
    public static PlayerMode playerMode;
    public static PlayerState playerState;
    
    public static void SetMode(PlayerMode mode, bool switchCamera = true)
    {
        playerMode = mode;
        if (switchCamera)
        {
            CameraController.Instance.SwitchToCamera(PlayerModeToString());
        }
    }

    /// <summary>
    /// Any mode other than mode1 becomes mode1: from battle, ToggleMode(explore, aiming) gives
    /// explore.
    /// </summary>
    public static void ToggleMode(PlayerMode mode1, PlayerMode mode2, bool switchCamera = true)
    {
        if (playerMode == mode1)
        {
            playerMode = mode2;
        }
        else
        {
            playerMode = mode1;
        }
        if (switchCamera)
        {
            CameraController.Instance.SwitchToCamera(PlayerModeToString());
        }
    }

    public static bool IsMode(PlayerMode mode)
    {
        return playerMode == mode;
    }

    public static void SetState(PlayerState state)
    {
        playerState = state;
    }

    /// <summary>
    /// Same rule as ToggleMode: any state other than state1 becomes state1.
    /// </summary>
    public static void ToggleState(PlayerState state1, PlayerState state2)
    {
        if (playerState == state1)
        {
            playerState = state2;
        }
        else 
        {
            playerState = state1;
        }
    }

    public static bool IsState(PlayerState state)
    {
        return playerState == state;
    }

    public static bool IsState(PlayerState state1, PlayerState state2)
    {
        return playerState == state1 || playerState == state2;
    }

    public static bool IsState(PlayerState state1, PlayerState state2, PlayerState state3)
    {
        return playerState == state1 || playerState == state2 || playerState == state3;
    }

    /// <summary>
    /// These strings are the names passed to CameraController.SwitchToCamera.
    /// </summary>
    public static string PlayerModeToString()
    {
        switch (playerMode)
        {
            case PlayerMode.explore:
                return "Explore";
            case PlayerMode.battle:
                return "Battle";
            case PlayerMode.aiming:
                return "Aiming";
            default:
                return "Unknown";
        }
    }

    /// <summary>
    /// Returns readable labels for the current state.
    /// </summary>
    public static string PlayerStateToString()
    {
        switch (playerState)
        {
            case PlayerState.moveCycle:
                return "Move Cycle";
            case PlayerState.jumping:
                return "Jumping";
            case PlayerState.falling:
                return "Falling";
            case PlayerState.landing:
                return "Landing";
            default:
                return "Unknown";
        }
    }
}
