/*
 * Eases a FreeLook camera's three orbit radii toward a target radius that scroll input moves, only
 * while the player is in explore mode. Each frame the scaled zoom input shifts the target within 3
 * to 9, then the radii move part of the way toward it, snapping once they are within 0.01.
 */
using UnityEngine;
using Cinemachine;

public class CameraZoom : MonoBehaviour
{
    public bool invertZoomScrollDirection;
    public float zoomSensitivity = 2f;
    public float zoomSpeed = 1f;

    CinemachineFreeLook freeLook;
    float desiredRadius;

    Vector2 cameraRadiusBounds = new Vector2(3f, 9f);
    float zoomThreshold = 0.01f;

    private void Start()
    {
        freeLook = GetComponent<CinemachineFreeLook>();
        // The target starts at the top orbit's radius; from then on all three orbits are set to
        // one shared value.
        desiredRadius = freeLook.m_Orbits[0].m_Radius;
    }

    private void Update()
    {
        if (PlayerStateMachine.IsMode(PlayerStateMachine.PlayerMode.explore))
        {
            ZoomFunction();
        }
    }

    private void ZoomFunction()
    {
        if (!PlayerStateMachine.IsMode(PlayerStateMachine.PlayerMode.explore))
        {
            return;
        }
        
        float zoomInput = PlayerInputs.zoomInput;

        if (!invertZoomScrollDirection)
        {
            zoomInput = -zoomInput;
        }

        // Example: with input 1, sensitivity 2 and no inversion, the target drops by 2, say from 6
        // to 4, and is never pushed outside 3 to 9.
        desiredRadius = Mathf.Clamp(desiredRadius + zoomInput * zoomSensitivity, cameraRadiusBounds.x, cameraRadiusBounds.y);

        float currentAndDesiredRadiusDifference = Mathf.Abs(freeLook.m_Orbits[0].m_Radius - desiredRadius);

        if (currentAndDesiredRadiusDifference < zoomThreshold)
        {
            freeLook.m_Orbits[0].m_Radius = desiredRadius;
            freeLook.m_Orbits[1].m_Radius = desiredRadius;
            freeLook.m_Orbits[2].m_Radius = desiredRadius;
        }
        else
        {
            // The blend factor grows with the gap: a gap of 2, speed 1 and a 0.016 s frame give t
            // 0.032, moving 6 to 5.936, so the easing slows as the radius nears the target.
            float newRadius = Mathf.Lerp(freeLook.m_Orbits[0].m_Radius, desiredRadius, currentAndDesiredRadiusDifference * zoomSpeed * Time.deltaTime);
            freeLook.m_Orbits[0].m_Radius = newRadius;
            freeLook.m_Orbits[1].m_Radius = newRadius;
            freeLook.m_Orbits[2].m_Radius = newRadius;
        }
    }
}
