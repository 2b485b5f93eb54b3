/*
 * The host's part, as Unity's scene, prefab and player loop would do it: builds the scene and the
 * player prefab with their serialized fields set, runs frames, carries out one typed command a
 * frame and prints the screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Cinemachine;
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class Game
{
    /// <summary>
    /// Handles kept so Run can type into the inputs and Screen can read texts and active flags
    /// after the scripts change them.
    /// </summary>
    public readonly MyNetworkManager networkManager;
    public readonly TMP_InputField codeNameInput;
    public readonly TMP_InputField joinCodeInput;
    public readonly TMP_InputField chatInput;
    public readonly TMP_Text codeNameWarning;
    public readonly TMP_Text joinCodeWarning;
    public readonly TMP_Text chatOutput;
    public readonly TMP_Text joinCodeText;
    public readonly GameObject mainMenu;
    public readonly GameObject joinMenu;
    public readonly GameObject chatButton;
    public readonly GameObject pausePanel;
    /// <summary>
    /// Only these two cameras take part in LiveCamera; the main camera is a bare transform with no
    /// virtual camera component, so it never counts.
    /// </summary>
    public readonly GameObject[] cameras;

    /// <summary>
    /// Parsed once in the constructor and shared: BuildPlayer hands this same asset to the
    /// PlayerInput of every player copy.
    /// </summary>
    readonly InputActionAsset _inputActions;
    /// <summary>
    /// Keyed by the short name a click command uses; the container is the object whose active flag
    /// also gates the click, or null for a button that stands alone.
    /// </summary>
    readonly Dictionary<string, (Button button, GameObject container)> _buttons = new Dictionary<string, (Button, GameObject)>();
    /// <summary>
    /// Every object Make creates, held inactive until the constructor's last loop, so objects wake
    /// in creation order.
    /// </summary>
    readonly List<GameObject> _sceneObjects = new List<GameObject>();
    /// <summary>
    /// Starts at 1 because StartHost gives the host's own connection id 0; each connect command
    /// takes the next id, so the first extra client is 1 and the second 2.
    /// </summary>
    int _nextConnectionId = 1;

    /// <summary>
    /// Builds the scene on a fresh loop, wakes its objects in order (EventManager before every
    /// listener) and runs the first frame.
    /// </summary>
    public Game(bool switchCamerasViaPriority)
    {
        PlayerLoop.Reset();
        // Read from the program's base directory, so Controls.inputactions must sit next to the
        // built program; a missing file throws here, before any scene object exists.
        _inputActions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));

        // Created first, so it is activated first and its Awake marks Steam initialized before any
        // later object wakes.
        Make<SteamManager>("SteamManager");
        Make<EventManager>("EventManager");
        Make<GameState>("GameState");

        var mainCamera = Make<Transform>("Main Camera").gameObject;
        mainCamera.transform.position = new Vector3(0, 3, -6);
        var freeLook = Make<CinemachineFreeLook>("Explore Camera");
        freeLook.m_XAxis.m_MaxSpeed = 300;
        freeLook.m_YAxis.m_MaxSpeed = 2;
        // The stub's free look has three orbits and each gets radius 6, which Screen prints as
        // 6.00/6.00/6.00.
        for (int i = 0; i < freeLook.m_Orbits.Length; i++)
        {
            freeLook.m_Orbits[i].m_Radius = 6;
        }
        // CameraZoom sits on the free look object, which is where Screen looks for it to report
        // zoom on or off.
        freeLook.gameObject.AddComponent<CameraZoom>();
        var aimingCamera = Make<CinemachineVirtualCamera>("Aiming Camera");
        cameras = new[] { freeLook.gameObject, aimingCamera.gameObject };

        var cameraController = Make<CameraController>("CameraController");
        // Set while the object is still inactive, so the value is already in place when
        // CameraController wakes.
        cameraController.switchCamerasViaPriority = switchCamerasViaPriority;
        cameraController.MainCamera = mainCamera;
        cameraController.cameras = new[]
        {
            new CameraController.CinemachineCamera { cameraModeName = "Explore", cameraObject = freeLook.gameObject },
            new CameraController.CinemachineCamera { cameraModeName = "Aiming", cameraObject = aimingCamera.gameObject }
        };
        cameraController.startingCamera = "Explore";

        networkManager = Make<MyNetworkManager>("NetworkManager");
        networkManager.maxConnections = 4;
        // The prefab is not built by Make, so it is never in _sceneObjects and the activation loop
        // below does not touch it.
        networkManager.playerPrefab = new GameObject("Player", BuildPlayer);
        // Registered in this order, so GetStartPosition hands out start 1, then start 2, then
        // start 1 again.
        NetworkManager.RegisterStartPosition(Make<Transform>("Start Position 1", new Vector3(0, 4, 0)));
        NetworkManager.RegisterStartPosition(Make<Transform>("Start Position 2", new Vector3(3, 0, 0)));

        mainMenu = Make<Transform>("Main Menu").gameObject;
        joinMenu = Make<Transform>("Join Menu").gameObject;
        codeNameInput = Make<TMP_InputField>("Code Name Input");
        codeNameWarning = Make<TMP_Text>("Code Name Warning");
        joinCodeInput = Make<TMP_InputField>("Join Code Input");
        joinCodeWarning = Make<TMP_Text>("Join Code Warning");
        var menuManager = Make<MenuManager>("Menus");
        // These are the names OpenMenu matches; any other name hides both menus and only logs.
        menuManager.menus = new[]
        {
            new MenuManager.Menu { menuName = "main", menuObject = mainMenu },
            new MenuManager.Menu { menuName = "join", menuObject = joinMenu }
        };
        var lobby = menuManager.gameObject.AddComponent<SteamLobby>();
        // The lobby's private references are filled by reflection, as the scene would fill them.
        Serialize(lobby, "networkManager", networkManager);
        Serialize(lobby, "codeNameInputField", codeNameInput);
        Serialize(lobby, "codeNameWarningText", codeNameWarning);
        Serialize(lobby, "joinCodeInputField", joinCodeInput);
        Serialize(lobby, "joinCodeWarningText", joinCodeWarning);
        // Host and join sit in the main menu, enter and back in the join menu, so a click works
        // only while its menu is shown.
        AddButton("host", mainMenu, lobby.HostSessionOnClick);
        AddButton("join", mainMenu, lobby.JoinSessionOnClick);
        AddButton("enter", joinMenu, lobby.EnterJoinCodeOnClick);
        AddButton("back", joinMenu, lobby.BackFromJoinMenuOnClick);

        chatInput = Make<TMP_InputField>("Chat Input");
        chatOutput = Make<TMP_Text>("Chat Output");
        var chatUI = Make<ChatUI>("ChatUI");
        // No container, so only the chat button's own active flag gates it; its GameObject is kept
        // for ChatUI and Screen.
        chatButton = AddButton("chat", null, chatUI.OpenChatOnClick).gameObject;
        // The send button's container is the chat input, so send can be clicked only while that
        // input is shown.
        AddButton("send", chatInput.gameObject, chatUI.SendChatMessage);
        Serialize(chatUI, "ChatInputObject", chatInput.gameObject);
        Serialize(chatUI, "ChatButton", chatButton);
        Serialize(chatUI, "chatOutputText", chatOutput);

        pausePanel = Make<Transform>("Pause Panel").gameObject;
        joinCodeText = Make<TMP_Text>("Join Code Text");
        var pauseMenu = Make<PauseMenu>("PauseMenu");
        Serialize(pauseMenu, "PauseMenuContainer", pausePanel);
        Serialize(pauseMenu, "joinCodeText", joinCodeText);
        AddButton("copy", pausePanel, pauseMenu.CopyJoinCodeOnClick);

        // Activated only now, after every field is set, so each script wakes with its references
        // already in place.
        foreach (GameObject sceneObject in _sceneObjects)
        {
            sceneObject.SetActive(true);
        }
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// The player prefab's contents, built anew on each copy that Instantiate makes.
    /// </summary>
    void BuildPlayer(GameObject player)
    {
        // AddPlayerForConnection reads this NetworkIdentity from each copy to give it a netId and
        // its connection.
        player.AddComponent<NetworkIdentity>();
        var playerScript = player.AddComponent<Player>();
        player.AddComponent<ChatBehaviour>();
        player.AddComponent<CharacterController>();
        var playerController = player.AddComponent<PlayerController>();
        var playerInput = player.AddComponent<PlayerInput>();
        playerInput.actions = _inputActions;
        playerInput.defaultActionMap = PlayerInputs.ACTION_MAP_PLAYER;
        var inputReader = player.AddComponent<InputReader>();
        var animator = player.AddComponent<Animator>();
        var networkAnimator = player.AddComponent<NetworkAnimator>();
        // NetworkAnimator forwards triggers to this same Animator, so both views of the animation
        // stay one component.
        networkAnimator.animator = animator;
        var animationController = player.AddComponent<AnimationController>();
        Serialize(animationController, "animator", animator);
        Serialize(animationController, "networkAnimator", networkAnimator);

        // Screen's controlled column shows whether PlayerController is still on each player.
        Serialize(playerScript, "ComponentsForPlayerAuthority", new Component[] { playerController, playerInput, inputReader, animationController });
        playerScript.CharacterModelToFollow = new GameObject("Model").transform;
        playerScript.cameraLookAtTargets = new[]
        {
            new Player.CameraLookAtTarget { cameraModeName = "Explore", lookAtTarget = new GameObject("Explore Look At").transform },
            new Player.CameraLookAtTarget { cameraModeName = "Aiming", lookAtTarget = new GameObject("Aiming Look At").transform }
        };
        // The name tag lives on an object of its own; NameTag reads it back through this same
        // non-public field.
        Serialize(playerScript, "playerNameTagText", new GameObject("Name Tag").AddComponent<TMP_Text>());
    }

    /// <summary>
    /// Transform is special-cased because every GameObject already has one: asking for it returns
    /// that transform instead of adding a second. Position defaults to the origin.
    /// </summary>
    T Make<T>(string name, Vector3 position = default) where T : Component, new()
    {
        var sceneObject = new GameObject(name);
        sceneObject.SetActive(false);
        sceneObject.transform.position = position;
        _sceneObjects.Add(sceneObject);
        return typeof(T) == typeof(Transform) ? sceneObject.transform as T : sceneObject.AddComponent<T>();
    }

    /// <summary>
    /// Each button is its own scene object named after the key plus " button"; a repeated name
    /// replaces the earlier entry in _buttons, though both objects stay in the scene.
    /// </summary>
    Button AddButton(string name, GameObject container, UnityEngine.Events.UnityAction onClick)
    {
        var button = Make<Button>(name + " button");
        button.onClick.AddListener(onClick);
        _buttons[name] = (button, container);
        return button;
    }

    /// <summary>
    /// Sets a serialized field, private ones included, as Unity loads it from the scene.
    /// </summary>
    static void Serialize(object target, string field, object value)
    {
        // Finds instance fields of the target's runtime type, public or not, but not private
        // fields declared in a base class; a wrong name makes GetField return null and SetValue
        // then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    static float Number(string text)
    {
        // Invariant culture, so "0.5" parses the same under every locale; bad text throws
        // FormatException, which Program reports before carrying on.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Null until the host's own player is added, since only the connection equal to
    /// localConnection sets it.
    /// </summary>
    public NetworkIdentity LocalPlayer => NetworkClient.localPlayer;

    /// <summary>
    /// Carries out one command and runs one frame; wait runs its frames instead.
    /// </summary>
    public void Run(string line)
    {
        // Split on single spaces with empty entries kept, so a double space shifts the arguments;
        // a missing argument throws IndexOutOfRangeException.
        string[] words = line.TrimStart().Split(' ');
        switch (words[0])
        {
            case "type":
                // Everything after the field name is the text: "type chat hello there" sets "hello
                // there", and "type chat" alone clears the field.
                string text = words.Length > 2 ? string.Join(" ", words.Skip(2)) : string.Empty;
                var field = words[1] switch { "codename" => codeNameInput, "joincode" => joinCodeInput, "chat" => chatInput, _ => throw new KeyNotFoundException(words[1]) };
                field.text = text;
                break;
            case "click":
                // An unknown button name throws KeyNotFoundException from the dictionary, which
                // Program reports.
                var (button, container) = _buttons[words[1]];
                // activeSelf ignores parents, which is why the container's own flag is checked as
                // well.
                if (button.gameObject.activeSelf && (container == null || container.activeSelf))
                {
                    button.onClick.Invoke();
                }
                else
                {
                    Console.WriteLine("(the " + words[1] + " button is not shown)");
                }
                break;
            case "wait":
                // Counting starts at 1 because the frame at the end of Run completes the wait:
                // with a deltaTime of 0.02, "wait 1" rounds to 50, the loop runs 49 frames and the
                // closing frame makes 50.
                for (int frame = 1; frame < Math.Round(Number(words[1]) / Time.deltaTime); frame++)
                {
                    PlayerLoop.RunFrame();
                }
                break;
            case "connect":
                // An extra client exists only as a connection handed to the host's
                // OnServerAddPlayer; no transport is involved.
                if (NetworkServer.active)
                {
                    networkManager.OnServerAddPlayer(new NetworkConnectionToClient(_nextConnectionId++));
                }
                else
                {
                    Console.WriteLine("(not hosting: no client can connect)");
                }
                break;
            case "invite":
                // Stands in for accepting an overlay invite: the request is only queued and
                // reaches its handlers when SteamManager's Update calls RunCallbacks.
                SteamAPI.Post(new GameLobbyJoinRequested_t { m_steamIDLobby = new CSteamID(ulong.Parse(words[1])) });
                break;
            case "Move":
                // Move takes two numbers, the stick's x and y; Zoom takes one.
                Fire(words[0], new Vector2(Number(words[1]), Number(words[2])));
                break;
            case "Zoom":
                Fire(words[0], Number(words[1]));
                break;
            default:
                // Any other word is fired as a button press of 1, which reaches a script only if
                // the current action map has an action of that name.
                Fire(words[0], 1f);
                break;
        }
        // Every command, wait included, ends with one frame, so Updates run once after it before
        // Program prints the screen.
        PlayerLoop.RunFrame();
    }

    void Fire(string action, object value)
    {
        // Only the host's own player takes actions; before hosting, or without a PlayerInput, the
        // action is reported as not taken.
        if (LocalPlayer == null || LocalPlayer.GetComponent<PlayerInput>() == null)
        {
            Console.WriteLine("(no local player to take " + action + ")");
            return;
        }
        LocalPlayer.GetComponent<PlayerInput>().Fire(action, value);
    }

    /// <summary>
    /// Unity's brain shows the active camera of highest priority.
    /// </summary>
    public GameObject LiveCamera => cameras.Where(camera => camera.activeSelf)
        .OrderByDescending(camera => camera.GetComponent<CinemachineFreeLook>()?.Priority ?? camera.GetComponent<CinemachineVirtualCamera>().Priority)
        .FirstOrDefault();

    public static string NameTag(NetworkIdentity player)
    {
        // GetComponent returning null here makes GetValue throw, so this needs a Player on the
        // identity.
        return ((TMP_Text)typeof(Player).GetField("playerNameTagText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.GetComponent<Player>())).text;
    }

    /// <summary>
    /// Newlines become a literal backslash and n, so each entry stays on one screen line.
    /// </summary>
    static string Quote(string text) => "\"" + text.Replace("\n", "\\n") + "\"";

    /// <summary>
    /// Two decimals in invariant culture, so 6 prints as 6.00 on every locale.
    /// </summary>
    static string F(float value) => value.ToString("F2", CultureInfo.InvariantCulture);

    public string Screen()
    {
        var lines = new List<string>();
        // Main wins when both menus are active; "none" when neither is.
        string menu = mainMenu.activeSelf ? "main" : joinMenu.activeSelf ? "join" : "none";
        lines.Add($"menu: {menu}; code name {Quote(codeNameInput.text)}, warning {Quote(codeNameWarning.text)}; join code {Quote(joinCodeInput.text)}, warning {Quote(joinCodeWarning.text)}");
        lines.Add($"network: server {(NetworkServer.active ? "on" : "off")}, client {(NetworkClient.active ? "on toward " + networkManager.networkAddress : "off")}");
        foreach (NetworkIdentity identity in NetworkServer.spawned.Values)
        {
            var player = identity.GetComponent<Player>();
            lines.Add($"player {identity.gameObject.name}: netId {identity.netId}, {(player.isOwned ? "own" : "remote")}, name tag {Quote(NameTag(identity))}, position {identity.transform.position}, facing {identity.transform.forward}, " +
                $"controlled {identity.GetComponent<PlayerController>() != null}");
        }
        if (NetworkServer.spawned.Count == 0)
        {
            lines.Add("players: none");
        }
        // The action map is added only when a local player with PlayerInput exists.
        lines.Add($"state: {PlayerStateMachine.PlayerStateToString()}, mode {PlayerStateMachine.PlayerModeToString()}" +
            (LocalPlayer?.GetComponent<PlayerInput>() != null ? ", action map " + LocalPlayer.GetComponent<PlayerInput>().currentActionMap.name : ""));

        GameObject live = LiveCamera;
        var freeLook = live?.GetComponent<CinemachineFreeLook>();
        var virtualCamera = live?.GetComponent<CinemachineVirtualCamera>();
        // A free look's values win; otherwise the virtual camera's, with priority 0 when no camera
        // is active.
        int priority = freeLook != null ? freeLook.Priority : virtualCamera?.Priority ?? 0;
        Transform follow = freeLook != null ? freeLook.Follow : virtualCamera?.Follow;
        Transform lookAt = freeLook != null ? freeLook.LookAt : virtualCamera?.LookAt;
        string cameraLine = "camera: " + (live == null ? "none" : $"{live.name}, priority {priority}, follow {follow?.gameObject.name ?? "none"}, look at {lookAt?.gameObject.name ?? "none"}");
        if (freeLook != null)
        {
            // Radii are read from orbits 0 to 2, the three the stub's free look starts with.
            cameraLine += $", speeds {freeLook.m_XAxis.m_MaxSpeed}/{freeLook.m_YAxis.m_MaxSpeed}, radius {F(freeLook.m_Orbits[0].m_Radius)}/{F(freeLook.m_Orbits[1].m_Radius)}/{F(freeLook.m_Orbits[2].m_Radius)}, zoom {(freeLook.GetComponent<CameraZoom>().enabled ? "on" : "off")}";
        }
        lines.Add(cameraLine);

        // Animator details come from the local player only; other players' animators are not
        // printed.
        var animator = LocalPlayer?.GetComponent<Animator>();
        if (animator != null)
        {
            // Float parameters print with two decimals; other values print as they are.
            lines.Add($"animator: {animator.GetCurrentAnimatorStateInfo(0).stateName}; " +
                string.Join(", ", animator.parameters.Select(parameter => parameter.Key + " " + (parameter.Value is float value ? F(value) : parameter.Value))));
        }
        lines.Add($"chat: button {(chatButton.activeSelf ? "shown" : "hidden")}, input {(chatInput.gameObject.activeSelf ? "shown" : "hidden")} {Quote(chatInput.text)}, output {Quote(chatOutput.text)}");
        // The clipboard is shown so a copy click can be checked against the join code text.
        lines.Add($"pause: {(pausePanel.activeSelf ? "shown" : "hidden")} {Quote(joinCodeText.text)}; clipboard {Quote(GUIUtility.systemCopyBuffer)}");
        return string.Join(Environment.NewLine, lines);
    }
}
