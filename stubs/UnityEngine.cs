/*
 * Stand-in for Unity's engine (UnityEngine, UnityEngine.Events, UnityEngine.UI), so the game's
 * scripts run in a console program: objects and components with Unity's lifecycle called by name,
 * a frame loop with a fixed 1/60 s step, coroutines, vector math, a ground plane at y = 0 for
 * physics, and a blank animator controller. Only the members the game and its host call are here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj && this == obj;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Destruction here is immediate: each component gets OnDisable and OnDestroy, and the
        /// object leaves the scene at once. Unity delays the actual destroy until after the current
        /// Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) { return; }

            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.components.ToList())
                {
                    Destroy(component);
                }
                PlayerLoop.scene.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                {
                    if (behaviour.enabled && component.gameObject.activeSelf)
                    {
                        behaviour.Call("OnDisable");
                    }
                    behaviour.Call("OnDestroy");
                }
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// A prefab is a GameObject made with a build function; the copy is built inactive, so its
        /// fields are set before Awake and OnEnable run, as when Unity loads a prefab.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a prefab GameObject made with a build function can be copied here. Any other
            // GameObject or a component ends in a NullReferenceException, whereas Unity clones any
            // object, and for a component it clones its GameObject and returns the copied
            // component.
            GameObject prefab = original as GameObject;
            var copy = new GameObject(prefab.name + "(Clone)");
            copy.SetActive(false);
            prefab.build(copy);
            copy.SetActive(true);
            return copy as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            (copy as GameObject).transform.position = position;
            (copy as GameObject).transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Action<GameObject> build;
        bool _active = true;

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            PlayerLoop.scene.Add(this);
        }

        /// <summary>
        /// A prefab: kept out of the scene; Instantiate runs build on each copy.
        /// </summary>
        public GameObject(string name, Action<GameObject> build) : this(name)
        {
            this.build = build;
            PlayerLoop.scene.Remove(this);
        }

        public bool activeSelf => _active;

        public void SetActive(bool value)
        {
            if (_active == value) { return; }

            _active = value;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                if (value)
                {
                    behaviour.Activate();
                }
                else if (behaviour.enabled)
                {
                    behaviour.Call("OnDisable");
                }
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (_active && component is MonoBehaviour behaviour)
            {
                behaviour.Activate();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SendMessage(string methodName, object value)
        {
            // A method that no component has is skipped silently here, while Unity's default
            // RequireReceiver option logs an error.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) { return; }

                _enabled = value;
                if (this is MonoBehaviour behaviour && behaviour.awoken && gameObject.activeSelf)
                {
                    behaviour.Call(value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (enabled && !destroyed)
            {
                Call("OnEnable");
            }
        }

        /// <summary>
        /// Calls a method of this script by name, private ones included, as Unity calls Awake,
        /// Update or a SendMessage receiver; a script without it is skipped.
        /// </summary>
        internal object Call(string methodName, params object[] arguments)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(candidate => candidate.Name == methodName && candidate.GetParameters().Length == arguments.Length);
                if (method != null)
                {
                    try
                    {
                        return method.Invoke(this, arguments);
                    }
                    catch (TargetInvocationException exception)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                    }
                }
            }
            return null;
        }

        public void StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)Call(methodName);
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        /// <summary>
        /// A routine waiting on null goes on the next frame; one waiting on WaitUntil goes on once
        /// its predicate holds.
        /// </summary>
        internal void StepCoroutines()
        {
            foreach (IEnumerator routine in coroutines.ToList())
            {
                if (routine.Current is WaitUntil wait && !wait.predicate())
                {
                    continue;
                }
                if (!routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    /// <summary>
    /// The player loop the host drives: one frame runs pending Starts, then Updates, then
    /// coroutines, then SyncVar hooks; Reset destroys the scene and clears every stand-in's state.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();

        static IEnumerable<MonoBehaviour> Running()
        {
            return scene.ToList().Where(gameObject => gameObject.activeSelf)
                .SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>().ToList())
                .Where(behaviour => !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeSelf);
        }

        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in Running().ToList())
            {
                if (!behaviour.started && !behaviour.destroyed)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in Running().ToList())
            {
                if (behaviour.started && !behaviour.destroyed)
                {
                    behaviour.Call("Update");
                }
            }
            // Coroutines of a disabled script or an inactive object are only paused here and go on
            // when it comes back. In Unity, disabling a script leaves its coroutines running, and
            // deactivating the object stops them for good.
            foreach (MonoBehaviour behaviour in Running().ToList())
            {
                behaviour.StepCoroutines();
            }
            Mirror.NetworkServer.CallSyncVarHooks();
            Time.time += Time.deltaTime;
        }

        public static void Reset()
        {
            foreach (GameObject gameObject in scene.ToList())
            {
                Object.Destroy(gameObject);
            }
            Time.time = 0;
            GUIUtility.systemCopyBuffer = string.Empty;
            Mirror.NetworkServer.Reset();
            Steamworks.SteamAPI.Reset();
        }
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60f;
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);

        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// The rotation whose forward is the given direction and whose up leans toward world up,
        /// built from the basis (right, up, forward) as a rotation matrix.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            if (f.magnitude == 0) { return identity; }
            Vector3 r = Vector3.Cross(Vector3.up, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                float s = Mathf.Sqrt(trace + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = Mathf.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = Mathf.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = Mathf.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
        }

        static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            float sign = Dot(a, b) < 0 ? -1 : 1;
            var q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float length = Mathf.Sqrt(Dot(q, q));
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Mathf.Min(Mathf.Abs(Dot(a, b)), 1);
            return dot > 0.999999f ? 0 : (float)(Math.Acos(dot) * 2 * 180 / Math.PI);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(axis, v);
            return v + q.w * t + Vector3.Cross(axis, t);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
    }

    /// <summary>
    /// The world is a ground plane at y = 0.
    /// </summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 d = direction.normalized;
            return origin.y >= 0 && d.y < 0 && origin.y / -d.y <= maxDistance;
        }
    }

    public class CharacterController : Component
    {
        public bool isGrounded { get; private set; }

        /// <summary>
        /// Moves the transform and stops it on the ground plane.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Vector3 position = transform.position + motion;
            isGrounded = position.y <= 0;
            position.y = Mathf.Max(position.y, 0);
            transform.position = position;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;

        public bool IsName(string name)
        {
            return stateName == name;
        }
    }

    /// <summary>
    /// Runs a blank controller: a trigger plays the state named like it, first letter upper-cased,
    /// for half a second, then the default state Idle.
    /// </summary>
    public class Animator : Behaviour
    {
        const float TRIGGERED_STATE_LENGTH = 0.5f;
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        string _triggeredState;
        float _triggeredAt;

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;

        public void SetTrigger(string name)
        {
            _triggeredState = char.ToUpperInvariant(name[0]) + name.Substring(1);
            _triggeredAt = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            bool playing = _triggeredState != null && Time.time - _triggeredAt < TRIGGERED_STATE_LENGTH;
            return new AnimatorStateInfo { stateName = playing ? _triggeredState : "Idle" };
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    public class TextEditor
    {
        public string text = string.Empty;
        int _selectStart;
        int _selectEnd;

        public void SelectAll()
        {
            _selectStart = 0;
            _selectEnd = text.Length;
        }

        public void Copy()
        {
            GUIUtility.systemCopyBuffer = text.Substring(_selectStart, _selectEnd - _selectStart);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToList())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
