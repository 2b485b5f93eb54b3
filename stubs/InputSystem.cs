/*
 * Stand-in for Unity's Input System (UnityEngine.InputSystem): an action asset read from its
 * .inputactions JSON, and PlayerInput with the Send Messages behaviour. There are no devices: the
 * host fires an action by name with its value, and it reaches the object's scripts as
 * On<Action>(InputValue) only when the action is in the current action map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object _value;

        internal InputValue(object value)
        {
            _value = value;
        }

        public TValue Get<TValue>() where TValue : struct
        {
            return (TValue)_value;
        }
    }

    public class InputActionMap
    {
        public string name { get; internal set; }
        internal List<string> actionNames = new List<string>();
    }

    public class InputActionAsset
    {
        readonly List<InputActionMap> _actionMaps = new List<InputActionMap>();

        public static InputActionAsset FromJson(string json)
        {
            var asset = new InputActionAsset();
            using JsonDocument document = JsonDocument.Parse(json);
            foreach (JsonElement map in document.RootElement.GetProperty("maps").EnumerateArray())
            {
                asset._actionMaps.Add(new InputActionMap
                {
                    name = map.GetProperty("name").GetString(),
                    actionNames = map.GetProperty("actions").EnumerateArray().Select(action => action.GetProperty("name").GetString()).ToList()
                });
            }
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId)
        {
            return _actionMaps.FirstOrDefault(map => map.name == nameOrId);
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string defaultActionMap;

        public InputActionMap currentActionMap { get; private set; }

        private void OnEnable()
        {
            currentActionMap ??= actions.FindActionMap(defaultActionMap);
        }

        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            currentActionMap = actions.FindActionMap(mapNameOrId);
        }

        /// <summary>
        /// The device side: the action fires with this value (a button press is 1).
        /// </summary>
        public void Fire(string actionName, object value)
        {
            if (currentActionMap.actionNames.Contains(actionName))
            {
                gameObject.SendMessage("On" + actionName, new InputValue(value));
            }
        }
    }
}
