using UnityEngine;
using Mirror;
using System;
using System.Text.RegularExpressions;
using Cinemachine;
using TMPro;

public class Player : NetworkBehaviour
{
    // Script defines our NetworkedPlayer in Mirror
    // Not sure why but if this class and method were of type NetworkManager scripts tied to player prefab would not work (their fields would be empty).
    [SerializeField]
    private Component[] ComponentsForPlayerAuthority;

    [Serializable]
    public struct CameraLookAtTarget
    {
        public string cameraModeName;
        public Transform lookAtTarget;
    }

    [Header("Camera Targets")]
    public Transform CharacterModelToFollow;
    public CameraLookAtTarget[] cameraLookAtTargets;

    [Header("Player Info")]

    [SerializeField]
    private TMP_Text playerNameTagText;

    [SyncVar(hook = nameof(Hook_HandleCodeNameUpdated))]
    public string codeName;

    [Client]
    void Start() 
    {
        if (!isOwned) 
        {
            foreach (var componentForPlayerAuthority in ComponentsForPlayerAuthority)
            {
                Destroy(componentForPlayerAuthority as Behaviour);
            }
            Array.Clear(ComponentsForPlayerAuthority, 0, ComponentsForPlayerAuthority.Length);
        }
        else
        {
            // There should be one camera object per camera mode
            // Iterate through each targets (different look at targets for various modes in scene)
            foreach (var target in cameraLookAtTargets)
            {
                // Then iterate per camera object (there is a target for each one individually)
                foreach (var camera in CameraController.Instance.cameras)
                {
                    // If camera and target mode names match...
                    if (camera.cameraModeName == target.cameraModeName)
                    {
                        // Then set the camera follow objects for that camera mode
                        SetCameraTarget(camera.cameraObject, target.lookAtTarget);
                        break;
                    }
                }
            }

            CmdSetPlayerName(SteamLobby.codeName);
        }
    }

    private void SetCameraTarget(GameObject CameraObject, Transform lookAtTarget)
    {
        if (CameraObject.GetComponent<CinemachineFreeLook>() != null)
        {
            CameraObject.GetComponent<CinemachineFreeLook>().Follow = CharacterModelToFollow;
            CameraObject.GetComponent<CinemachineFreeLook>().LookAt = lookAtTarget;
        } 
        else if (CameraObject.GetComponent<CinemachineVirtualCamera>() != null)
        {
            CameraObject.GetComponent<CinemachineVirtualCamera>().Follow = CharacterModelToFollow;
            CameraObject.GetComponent<CinemachineVirtualCamera>().LookAt = lookAtTarget;
        }
    }

    // This is called by the hook of codeName SyncVar above
    void Hook_HandleCodeNameUpdated(string oldCodeName, string newCodeName)
    {
        playerNameTagText.text = newCodeName;
    }

    [Command]
    private void CmdSetPlayerName(string newCodeName)
    {
        if (newCodeName == null || !Regex.IsMatch(newCodeName, "^[a-zA-Z0-9 ]*$"))
        {
            return;
        }
        codeName = newCodeName;
    }
}
