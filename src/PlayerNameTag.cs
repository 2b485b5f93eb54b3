/*
 * Shows a synced code name on a label; the server sets it through SetCodeName and the hook writes
 * each new value to the text.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class PlayerNameTag : NetworkBehaviour
{
    [SerializeField] 
    private TMP_Text playerNameText;

    [SyncVar(hook = nameof(HandleCodeNameUpdated))]
    private string codeName;

    public void SetCodeName(string newCodeName)
    {
        this.codeName = newCodeName;
    }

    private void HandleCodeNameUpdated(string oldCodeName, string newCodeName)
    {
        playerNameText.text = newCodeName;
    }
}
