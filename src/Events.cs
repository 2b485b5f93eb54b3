/*
 * Event name strings used as keys with EventManager, shared by the scripts that raise events and
 * the scripts that listen for them.
 */
using UnityEngine;

public class Events
{
    public static string JUMP = "jump";
    public static string FALLING = "falling";
    public static string LANDING = "landing";
    public static string OPEN_CHAT = "openChat";
    public static string CLOSE_CHAT = "closeChat";
    public static string OPEN_PAUSE_MENU = "openPauseMenu";
    public static string CLOSE_PAUSE_MENU = "closePauseMenu";
    public static string SEND_CHAT_MESSAGE = "sendChatMessage";
    public static string TOGGLE_AIMING_MODE = "toggleAimingMode";
}
