/*
 * Runs the main menu for hosting or joining a Mirror session through Steam lobbies. Hosting checks
 * the code name, creates a lobby, and once Steam reports success stores the host's Steam ID in
 * lobby data, derives a short base-62 join code from the lobby ID and starts the Mirror host.
 * Joining either follows a Steam invite or decodes a typed join code back into a lobby ID;
 * entering the lobby reads the host address from lobby data and starts a client. The checked code
 * name is kept in a static property that other scripts can read.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mirror;
using Steamworks;
using System.Text.RegularExpressions;
using System.Linq;

public class SteamLobby : MonoBehaviour
{
    private const string HOST_ADDRESS_KEY = "HostAddress";

    [SerializeField]
    private NetworkManager networkManager;

    [SerializeField]
    private TMP_InputField codeNameInputField;

    [SerializeField]
    private TMP_Text codeNameWarningText;

    [SerializeField]
    private TMP_InputField joinCodeInputField;

    [SerializeField]
    private TMP_Text joinCodeWarningText;

    public static CSteamID lobbyID { get; private set; }

    public static string joinCode { get; private set; }

    /// <summary>
    /// Overwritten on every validation attempt, including ones that fail.
    /// </summary>
    public static string codeName { get; private set; }

    private ELobbyType _lobbyJoinMode = ELobbyType.k_ELobbyTypePublic;

    protected Callback<LobbyCreated_t> LobbyCreated;
    protected Callback<GameLobbyJoinRequested_t> LobbyJoinRequest;
    protected Callback<LobbyEnter_t> LobbyEnter;    

    private MenuManager menuManager;

    private void Start()
    {
        menuManager = GetComponent<MenuManager>();
        menuManager.OpenMenu("main");
        codeNameWarningText.text = string.Empty;
        joinCodeWarningText.text = string.Empty;

        // Without Steam the callbacks are never registered, so lobby results are never handled.
        if (!SteamManager.Initialized) { return; }

        LobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        LobbyJoinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnLobbyJoinRequest);
        LobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
    }

    public void HostSessionOnClick()
    {
        if (!CodeNameIsValid())
        {
            return;
        }

        // The result arrives later in OnLobbyCreated.
        SteamMatchmaking.CreateLobby(_lobbyJoinMode, networkManager.maxConnections);
    }

    public void JoinSessionOnClick() 
    {
        if (!CodeNameIsValid())
        {
            return;
        }

        menuManager.OpenMenu("join");
    }

    public void EnterJoinCodeOnClick()
    {
        // Decoding runs before the empty check; an empty field is still rejected just below.
        var joinId = DecodeJoinCode(joinCodeInputField.text);
        if (joinCodeInputField.text.Length == 0)
        {
            Debug.Log("Please enter a join code from the host to join the session.");
            joinCodeWarningText.text = "Please enter a join code from the host to join the session.";
            return;
        }

        CSteamID parsedID;
        try
        {
            // ulong.Parse throws on text that is not a number or is out of range, and the catch
            // turns that into a warning.
            parsedID = new CSteamID(ulong.Parse(joinId));
            Debug.Log("Parsing successful, raw joinID: " + parsedID);
        } 
        catch
        {
            Debug.Log("Not a valid join code.");
            joinCodeWarningText.text = "Not a valid join code.";
            return;
        }

        // IsLobby checks the account type held in the ID, so numbers that parse but are not lobby
        // IDs are rejected before any join attempt.
        if (!parsedID.IsLobby())
        {
            Debug.Log("Not a valid join code.");
            Debug.Log("ID is not lobby...");
            joinCodeWarningText.text = "Not a valid join code.";
            return;
        }

        joinCodeWarningText.text = string.Empty;

        try
        {
            // Entering the lobby is reported through OnLobbyEnter.
            SteamMatchmaking.JoinLobby(parsedID);
        } 
        catch
        {
            Debug.Log("Not a valid join code.");
            Debug.Log("ID is not lobby...");
            joinCodeWarningText.text = "Not a valid join code.";
        }
    }

    public void BackFromJoinMenuOnClick()
    {
        joinCodeInputField.text = string.Empty;
        joinCodeWarningText.text = string.Empty;
        menuManager.OpenMenu("main");
    }

    private void OnLobbyCreated(LobbyCreated_t callback)
    {
        if (callback.m_eResult != EResult.k_EResultOK)
        {
            Debug.Log("SteamLobby: Lobby creation error");
            Debug.Log("Error data: " + callback.m_eResult);
            return;
        }

        lobbyID = new CSteamID(callback.m_ulSteamIDLobby);
        Debug.Log("New lobby ID: " + lobbyID);
        // Clients read this value in OnLobbyEnter and use it as the network address of the host.
        SteamMatchmaking.SetLobbyData(lobbyID, HOST_ADDRESS_KEY, SteamUser.GetSteamID().ToString());
        // The host shows joinCode to others; EnterJoinCodeOnClick turns it back into this lobby
        // ID.
        joinCode = EncodeJoinCode(lobbyID.ToString());
        Debug.Log("Raw join code ID: " + lobbyID + ", processed join code ID: " + joinCode);
        networkManager.StartHost();
    }

    private void OnLobbyJoinRequest(GameLobbyJoinRequested_t callback)
    {
        SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);
    }

    private void OnLobbyEnter(LobbyEnter_t callback)
    {
        // NetworkServer.active is true on the host after StartHost, so entering its own lobby does
        // not also start a client.
        if (NetworkServer.active) { return; }

        lobbyID = new CSteamID(callback.m_ulSteamIDLobby);
        // The host's Steam ID string, written in OnLobbyCreated, becomes the address the client
        // connects to.
        networkManager.networkAddress = SteamMatchmaking.GetLobbyData(lobbyID, HOST_ADDRESS_KEY);
        networkManager.StartClient();
    }

    private bool CodeNameIsValid()
    {
        // Empty names are rejected first; the pattern then allows only ASCII letters, digits and
        // spaces.
        codeName = codeNameInputField.text;
        if (codeName.Length == 0) 
        {
            Debug.Log("Please enter your code name.");
            codeNameWarningText.text = "Please enter your code name.";
            return false;
        }
        else if (!Regex.IsMatch(codeName, "^[a-zA-Z0-9 ]*$")) {
            Debug.Log("Your code name cannot have any special characters.");
            codeNameWarningText.text = "Your code name cannot have any special characters.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Base 62: each symbol's index in this string is its digit value.
    /// </summary>
    private const string STRING_BASE = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz"; 

    /// <summary>
    /// Reads digits from the right, multiplying the place value by 62 each step: "1A" gives 10
    /// times 1 plus 1 times 62, which is 72.
    /// </summary>
    private static string DecodeJoinCode(string oldNumber)
    {
        long newNumber = 0;
        long placeValue = 1;
        foreach (char digit in oldNumber.ToCharArray().Reverse())
        {
            long digitValue = STRING_BASE.IndexOf(digit);
            newNumber += digitValue * placeValue;
            placeValue *= STRING_BASE.Length;
        }

        return newNumber.ToString();
    }

    /// <summary>
    /// Repeatedly takes the remainder by 62 as the next digit from the right: 72 gives remainder
    /// 10, which is "A", then quotient 1 gives "1", so the code is "1A".
    /// </summary>
    private string EncodeJoinCode(string oldNumberString)
    {
        long oldNumber = long.Parse(oldNumberString);
        string newNumber = "";
        int radix = STRING_BASE.Length;
        while (oldNumber != 0)
        {
            int digit = (int)(oldNumber % radix);
            oldNumber /= radix;

            newNumber = STRING_BASE.Substring(digit, 1) + newNumber;
        }
        return newNumber;
    }
}
