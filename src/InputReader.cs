/*
 * Turns Input System callbacks into player state changes and EventManager events, and swaps
 * PlayerInput's action map when chat or the pause menu opens or closes. PlayerInput calls the
 * On-prefixed methods by action name, so only actions in the current map reach them, and the map
 * names here must match the input asset. Gameplay presses are gated on the move cycle, and chat
 * actions also check the current map so they cannot fire from another context.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputReader : MonoBehaviour
{
    PlayerInput _playerInput;

    private void Start()
    {
        // Set in Start, so the map switchers rely on Start having run before the first chat or
        // pause event.
        _playerInput = GetComponent<PlayerInput>();
    }

    private void OnEnable()
    {
        EventManager.StartListening(Events.OPEN_CHAT, AssignActionMapChat);
        EventManager.StartListening(Events.CLOSE_CHAT, AssignActionMapPlayer);
        EventManager.StartListening(Events.OPEN_PAUSE_MENU, AssignActionMapPauseMenu);
        EventManager.StartListening(Events.CLOSE_PAUSE_MENU, AssignActionMapPlayer);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Events.OPEN_CHAT, AssignActionMapChat);
        EventManager.StopListening(Events.CLOSE_CHAT, AssignActionMapPlayer);
        EventManager.StopListening(Events.OPEN_PAUSE_MENU, AssignActionMapPauseMenu);
        EventManager.StopListening(Events.CLOSE_PAUSE_MENU, AssignActionMapPlayer);
    }

    void AssignActionMapPlayer()
    {
        _playerInput.SwitchCurrentActionMap(PlayerInputs.ACTION_MAP_PLAYER);
    }

    void AssignActionMapChat()
    {
        _playerInput.SwitchCurrentActionMap(PlayerInputs.ACTION_MAP_CHAT);
    }

    void AssignActionMapPauseMenu()
    {
        _playerInput.SwitchCurrentActionMap(PlayerInputs.ACTION_MAP_PAUSE_MENU);
    }

    //Player Controls

    void OnJump(InputValue value)
    {
        // Only a press during the move cycle starts a jump; the state is set before JUMP fires so
        // listeners already see jumping.
        if(Triggered(value) && PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.moveCycle))
        {
            PlayerStateMachine.SetState(PlayerStateMachine.PlayerState.jumping);
            EventManager.TriggerEvent(Events.JUMP);
        }
    }

    void OnMove(InputValue value)
    {
        PlayerInputs.movementInput = value.Get<Vector2>();
    }

    void OnZoom(InputValue value)
    {
        // Scales raw scroll down, e.g. 120 becomes 120 × 0.1 / 12 = 1; CameraZoom multiplies it by
        // its sensitivity afterwards.
        PlayerInputs.zoomInput = value.Get<float>() * 0.1f / 12;
    }

    void OnAimingTrigger(InputValue value)
    {
        if(Triggered(value) && PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.moveCycle))
        {
            PlayerStateMachine.ToggleMode(PlayerStateMachine.PlayerMode.explore, PlayerStateMachine.PlayerMode.aiming);
            EventManager.TriggerEvent(Events.TOGGLE_AIMING_MODE);
        }
    }

    void OnOpenChat(InputValue value)
    {
        // Skips the event when chat is already the current map, so a second press does not reopen
        // it.
        if (Triggered(value) && PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.moveCycle) && !IsCurrentActionMap(PlayerInputs.ACTION_MAP_CHAT))
        {
            EventManager.TriggerEvent(Events.OPEN_CHAT);
        }
    }

    void OnPauseGame(InputValue value)
    {
        // No state check: pausing is allowed from any state that reaches this callback.
        if(Triggered(value))
        {
            EventManager.TriggerEvent(Events.OPEN_PAUSE_MENU);
        }
    }

    //ChatControls

    void OnCloseChat(InputValue value)
    {
        if(Triggered(value) && IsCurrentActionMap(PlayerInputs.ACTION_MAP_CHAT))
        {
            EventManager.TriggerEvent(Events.CLOSE_CHAT);
        }
    }

    void OnSendMessage(InputValue value)
    {
        if (Triggered(value) && IsCurrentActionMap(PlayerInputs.ACTION_MAP_CHAT))
        {
            EventManager.TriggerEvent(Events.SEND_CHAT_MESSAGE);
        }
    }

    //PauseMenuControls

    void OnEscapePauseMenu(InputValue value)
    {
        if(Triggered(value))
        {
            EventManager.TriggerEvent(Events.CLOSE_PAUSE_MENU);
        }
    }

    /// <summary>
    /// A press reads 1 and a release 0, so the 0.5 threshold fires on the press only.
    /// </summary>
    bool Triggered(InputValue value)
    {
        return value.Get<float>() > 0.5f;
    }

    bool IsCurrentActionMap(string actionMapName)
    {
        return _playerInput.currentActionMap.name == actionMapName;
    }
}
