/*
 * Shows and hides the chat input, sends typed text through the local player's ChatBehaviour and
 * appends received messages to the output text. Opening, closing and sending arrive as
 * EventManager events, and the pause menu hides the chat button while it is open. Received
 * messages come from ChatBehaviour's static OnMessageReceived event, so every player's messages
 * land here.
 */
using UnityEngine;
using TMPro;
using Mirror;
using System;

public class ChatUI : MonoBehaviour
{
    [SerializeField] GameObject ChatInputObject;
    [SerializeField] GameObject ChatButton;
    [SerializeField] TMP_Text chatOutputText;

    ChatBehaviour _chatBehaviour;
    TMP_InputField _chatInputText;
    bool _chatMode;

    private void Start()
    {
        // CloseChat touches only the GameObjects, so it can run before the input field is fetched.
        CloseChat();
        _chatInputText = ChatInputObject.GetComponent<TMP_InputField>();
        // With rich text off, any tags typed by players show as plain characters.
        chatOutputText.richText = false;
        chatOutputText.text = string.Empty;
        ChatBehaviour.OnMessageReceived += UpdateChatOutput;
    }

    private void OnDestroy()
    {
        ChatBehaviour.OnMessageReceived -= UpdateChatOutput;
    }

    private void OnEnable()
    {
        EventManager.StartListening(Events.OPEN_CHAT, OpenChat);
        EventManager.StartListening(Events.CLOSE_CHAT, CloseChat);
        EventManager.StartListening(Events.SEND_CHAT_MESSAGE, SendChatMessage);
        EventManager.StartListening(Events.OPEN_PAUSE_MENU, DisableChatUI);
        EventManager.StartListening(Events.CLOSE_PAUSE_MENU, EnableChatUI);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Events.OPEN_CHAT, OpenChat);
        EventManager.StopListening(Events.CLOSE_CHAT, CloseChat);
        EventManager.StopListening(Events.SEND_CHAT_MESSAGE, SendChatMessage);
        EventManager.StopListening(Events.OPEN_PAUSE_MENU, DisableChatUI);
        EventManager.StopListening(Events.CLOSE_PAUSE_MENU, EnableChatUI);
    }

    public void OpenChatOnClick()
    {
        // Same gate as the keyboard path: only during the move cycle and only when chat is not
        // already open.
        if(PlayerStateMachine.IsState(PlayerStateMachine.PlayerState.moveCycle) && !_chatMode)
        {
            EventManager.TriggerEvent(Events.OPEN_CHAT);
        }
    }

    void OpenChat()
    {
        _chatInputText.text = string.Empty;
        ChatInputObject.SetActive(true);
        ChatButton.SetActive(false);
        _chatInputText.ActivateInputField();
        _chatMode = true;
    }

    void CloseChat()
    {
        ChatInputObject.SetActive(false);
        ChatButton.SetActive(true);
        _chatMode = false;
    }


    public void SendChatMessage()
    {
        string input = _chatInputText.text;
        // Blank or whitespace-only input is left in the field and nothing is sent.
        if (string.IsNullOrWhiteSpace(input)) { return; }

        if (_chatBehaviour == null && NetworkClient.localPlayer != null) // this will be null in single player
        {
            // Looked up once from the local player and cached for later sends.
            _chatBehaviour = NetworkClient.localPlayer.GetComponent<ChatBehaviour>();
        }

        if (_chatBehaviour != null)
        {
            _chatBehaviour.SendChatMessage(input);
        }
        else
        {
            Debug.Log("ChatUI: ChatBehaviour not assigned");
        }

        // Clears and refocuses the field so another message can be typed without reopening chat.
        _chatInputText.text = string.Empty;
        _chatInputText.ActivateInputField();
    }

    void UpdateChatOutput(string networkID, string message)
    {
        // The id string is parsed back to a uint to find the sender among spawned objects and read
        // its codeName; for id "5", codeName Fox and text "\n[2]: hi" the appended text is
        // "\n[Fox]: \n[2]: hi".
        string senderName = NetworkClient.spawned[Convert.ToUInt32(networkID)].GetComponent<Player>().codeName;
        chatOutputText.text += "\n" + "[" + senderName + "]: " + message;
    }

    void EnableChatUI()
    {
        ChatButton.SetActive(true);
    }

    void DisableChatUI()
    {
        ChatButton.SetActive(false);
    }
}
