/*
 * Keeps menuState true while chat or the pause menu is open, driven by their open and close events
 * through EventManager. The flag follows the latest event rather than counting them, so any close
 * event sets it false.
 */
using UnityEngine;

public class GameState : MonoBehaviour
{
    public bool menuState;
    [HideInInspector] public static GameState Instance { get; private set; }

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A duplicate removes only its own component, leaving Instance on the first.
            Destroy(this);
        }
    }

    private void OnEnable()
    {
        EventManager.StartListening(Events.OPEN_CHAT, MenuStateTrue);
        EventManager.StartListening(Events.CLOSE_CHAT, MenuStateFalse);
        
        EventManager.StartListening(Events.OPEN_PAUSE_MENU, MenuStateTrue);
        EventManager.StartListening(Events.CLOSE_PAUSE_MENU, MenuStateFalse);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Events.OPEN_CHAT, MenuStateTrue);
        EventManager.StopListening(Events.CLOSE_CHAT, MenuStateFalse);
        
        EventManager.StopListening(Events.OPEN_PAUSE_MENU, MenuStateTrue);
        EventManager.StopListening(Events.CLOSE_PAUSE_MENU, MenuStateFalse);
    }

    void MenuStateTrue()
    {
        menuState = true;
    }

    void MenuStateFalse()
    {
        menuState = false;
    }
}
