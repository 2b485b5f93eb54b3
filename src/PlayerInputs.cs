/*
 * Static input data: the three action map names, the main camera transform, and the latest
 * movement and zoom values.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public static class PlayerInputs
{
    public const string ACTION_MAP_PLAYER = "PlayerControls";
    public const string ACTION_MAP_CHAT = "ChatControls";
    public const string ACTION_MAP_PAUSE_MENU = "PauseMenuControls";

    public static Transform mainCameraTransform;
    public static Vector2 movementInput = Vector2.zero;
    public static float zoomInput = 0;
}
