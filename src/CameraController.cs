/*
 * Picks which Cinemachine camera in the cameras list is live and remembers it in ActiveCamera. It
 * does this either by switching camera objects on and off, or by raising one camera's priority
 * above the rest. Opening the pause menu or chat, signalled through EventManager, freezes that
 * camera's FreeLook orbit speeds and disables its CameraZoom; closing them restores both. It also
 * keeps PlayerInputs.mainCameraTransform pointed at MainCamera's transform. Awake selects
 * startingCamera, and ActiveCamera must be set this way before any open or close event arrives.
 */
using UnityEngine;
using Cinemachine;

public class CameraController : MonoBehaviour
{
    [Tooltip("Determines camera switching via priority or by setting active/inactive")]
    public bool switchCamerasViaPriority = false;
    public GameObject MainCamera;
    public CinemachineCamera[] cameras;
    public string startingCamera;
    /// <summary>
    /// Single instance set in Awake; a second CameraController removes only its own component, not
    /// its GameObject.
    /// </summary>
    [HideInInspector] public static CameraController Instance;

    GameObject ActiveCamera;
    Transform _mainCameraTransform;

    /// <summary>
    /// The chosen camera gets 11 and every other gets 10, so the chosen one wins Cinemachine's
    /// highest-priority selection by one step.
    /// </summary>
    const int ACTIVE_CAMERA_PRIORITY = 11;
    const int INACTIVE_CAMERA_PRIORITY = 10;

    /// <summary>
    /// Orbit speeds stored by the disabling path of ToggleCameraComponents and written back by its
    /// enabling path; they stay 0 until the first disable.
    /// </summary>
    float _savedCameraAxisSpeedX;
    float _savedCameraAxisSpeedY;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }

        // An unknown startingCamera leaves ActiveCamera null and only logs a message.
        SwitchToCamera(startingCamera);
    }

    private void OnEnable()
    {
        EventManager.StartListening(Events.OPEN_PAUSE_MENU, DisableCameraComponents);
        EventManager.StartListening(Events.CLOSE_PAUSE_MENU, EnableCameraComponents);
        EventManager.StartListening(Events.OPEN_CHAT, DisableCameraComponents);
        EventManager.StartListening(Events.CLOSE_CHAT, EnableCameraComponents);
    }

    private void OnDisable()
    {
        EventManager.StopListening(Events.OPEN_PAUSE_MENU, DisableCameraComponents);
        EventManager.StopListening(Events.CLOSE_PAUSE_MENU, EnableCameraComponents);
        EventManager.StopListening(Events.OPEN_CHAT, DisableCameraComponents);
        EventManager.StopListening(Events.CLOSE_CHAT, EnableCameraComponents);
    }

    private void Start()
    {
        _mainCameraTransform = MainCamera.transform;
        // Shares the main camera transform with other scripts through PlayerInputs' static field.
        PlayerInputs.mainCameraTransform = _mainCameraTransform;
    }

    private void Update()
    {
        // Reassigned every frame so the shared field keeps pointing at this camera even if another
        // script writes to it.
        PlayerInputs.mainCameraTransform = _mainCameraTransform;
    }

    public void SwitchToCamera(string cameraName)
    {
        if (switchCamerasViaPriority)
        {
            SwitchToCameraViaPriority(cameraName);
        }
        else
        {
            SwitchToCameraViaActivation(cameraName);
        }
    }

    /// <summary>
    /// Every camera whose name matches is activated and every other one deactivated; with duplicate
    /// names all matches go live and ActiveCamera ends on the last match in the array.
    /// </summary>
    void SwitchToCameraViaActivation(string cameraName)
    {
        bool cameraFound = false;

        foreach (CinemachineCamera cam in cameras)
        {
            if (cam.cameraModeName == cameraName)
            {
                cam.cameraObject.SetActive(true);
                cameraFound = true;
                ActiveCamera = cam.cameraObject;
            }
            else
            {
                cam.cameraObject.SetActive(false);
            }
        }

        if (!cameraFound)
        {
            Debug.Log("CameraController: Cannot find camera \"" + cameraName + "\"");
        }
    }

    /// <summary>
    /// Unlike the activation path, only the first matching camera gets the active priority, so
    /// later duplicates stay at 10; all camera objects keep their active state.
    /// </summary>
    void SwitchToCameraViaPriority(string cameraName)
    {
        bool cameraFound = false;

        foreach (CinemachineCamera cam in cameras)
        {
            if (!cameraFound && cam.cameraModeName == cameraName)
            {
                SetCameraPriority(cam.cameraObject, ACTIVE_CAMERA_PRIORITY);
                cameraFound = true;
                ActiveCamera = cam.cameraObject;
            }
            else
            {
                SetCameraPriority(cam.cameraObject, INACTIVE_CAMERA_PRIORITY);
            }
        }

        if (!cameraFound)
        {
            Debug.Log("CameraController: Cannot find camera \"" + cameraName + "\"");
        }
    }

    /// <summary>
    /// FreeLook is checked before a plain virtual camera; an object with neither component keeps
    /// its priority unchanged.
    /// </summary>
    private void SetCameraPriority(GameObject cameraObject, int priorityValue)
    {
        if (cameraObject.GetComponent<CinemachineFreeLook>() != null)
        {
            cameraObject.GetComponent<CinemachineFreeLook>().Priority = priorityValue;
        }
        else if (cameraObject.GetComponent<CinemachineVirtualCamera>() != null)
        {
            cameraObject.GetComponent<CinemachineVirtualCamera>().Priority = priorityValue;
        }
    }

    private void EnableCameraComponents()
    {
        ToggleCameraComponents(true);
    }

    private void DisableCameraComponents()
    {
        ToggleCameraComponents(false);
    }

    /// <summary>
    /// Disabling saves the current X and Y max speeds before zeroing them, so the orbit stops
    /// responding to input; enabling writes the saved values back, so an enable must follow a
    /// disable to restore real speeds.
    /// </summary>
    private void ToggleCameraComponents(bool enable)
    {
        if (ActiveCamera.GetComponent<CinemachineFreeLook>() != null)
        {
            if (enable)
            {
                ActiveCamera.GetComponent<CinemachineFreeLook>().m_XAxis.m_MaxSpeed = _savedCameraAxisSpeedX;
                ActiveCamera.GetComponent<CinemachineFreeLook>().m_YAxis.m_MaxSpeed = _savedCameraAxisSpeedY;
            }
            else
            {
                _savedCameraAxisSpeedX = ActiveCamera.GetComponent<CinemachineFreeLook>().m_XAxis.m_MaxSpeed;
                _savedCameraAxisSpeedY = ActiveCamera.GetComponent<CinemachineFreeLook>().m_YAxis.m_MaxSpeed;
                ActiveCamera.GetComponent<CinemachineFreeLook>().m_XAxis.m_MaxSpeed = 0;
                ActiveCamera.GetComponent<CinemachineFreeLook>().m_YAxis.m_MaxSpeed = 0;
            }
        }

        // Zoom is switched for any active camera that carries CameraZoom, whether or not it is a
        // FreeLook.
        if(ActiveCamera.GetComponent<CameraZoom>() != null)
        {
            ActiveCamera.GetComponent<CameraZoom>().enabled = enable;
        }
    }

    /// <summary>
    /// Inspector entry pairing the name passed to SwitchToCamera with the camera object it selects.
    /// </summary>
    [System.Serializable]
    public struct CinemachineCamera
    {
        public string cameraModeName;
        public GameObject cameraObject;
    }
}
