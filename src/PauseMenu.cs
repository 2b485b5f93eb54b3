/*
 * Shows and hides the pause panel on the pause open and close events and displays the Steam lobby
 * join code, which a button can copy to the clipboard.
 */
using UnityEngine;
using TMPro;

public class PauseMenu : MonoBehaviour
{
    [SerializeField] GameObject PauseMenuContainer;
    [SerializeField] TMP_Text joinCodeText;

    bool _joinCodeDisplayed = false;

    private void Start()
    {
        PauseMenuContainer.SetActive(false);
    }

    private void OnEnable()
    {
        EventManager.StartListening(Events.OPEN_PAUSE_MENU, OpenPauseMenu);
        EventManager.StartListening(Events.CLOSE_PAUSE_MENU, ClosePauseMenu);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Events.OPEN_PAUSE_MENU, OpenPauseMenu);
        EventManager.StopListening(Events.CLOSE_PAUSE_MENU, ClosePauseMenu);
    }

    public void CopyJoinCodeOnClick()
    {
        // Unity's TextEditor copies its selected text to the system clipboard, so the whole code
        // is selected first.
        TextEditor textEditor = new TextEditor();
        textEditor.text = SteamLobby.joinCode;
        textEditor.SelectAll();
        textEditor.Copy();
        Debug.Log("Join code copied");
    }

    void OpenPauseMenu()
    {
        // The label is filled on the first open only; a later change to the join code is not
        // shown.
        if(!_joinCodeDisplayed)
        {
            joinCodeText.text = "Join Code: " + SteamLobby.joinCode;
            _joinCodeDisplayed = true;
        }
        
        PauseMenuContainer.SetActive(true);
    }

    void ClosePauseMenu()
    {
        PauseMenuContainer.SetActive(false);
    }
}
