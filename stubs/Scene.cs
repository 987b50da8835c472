// Stand-in for the Unity engine's scene and for ModTool's interface, which can't run here: objects, components and
// the player loop, with only the members that the level's scripts, the example and the tests call. Engine is the
// host's side: a level is laid out in code with new GameObject(name) and AddComponent, and Engine.Frame() runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        // an array of the type asked for, as Unity gives it
        public static Object[] FindObjectsOfType(Type type)
        {
            Component[] found = Engine.Live<Component>().Where(type.IsInstanceOfType).ToArray();
            Object[] array = (Object[])Array.CreateInstance(type, found.Length);
            found.CopyTo(array, 0);
            return array;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public static GameObject Find(string name) => Engine.Scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        /// <summary>
        /// This only flips the flag; Unity would also send OnDisable or OnEnable to the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SendMessage(string methodName, object value)
        {
            // Every component is tried and one without the method is skipped silently; Unity sends
            // only to scripts and by default logs an error when none receives the message.
            foreach (Component component in components)
            {
                Engine.Call(component, methodName, new[] { value });
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field; in Unity it is a property whose change sends OnEnable or
        /// OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    // no scale: a child's world pose is its parent's pose turned and moved by its local one
    public class Transform : Component
    {
        public Vector3 localPosition;
        Quaternion localRotation = Quaternion.identity;
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform root => parent == null ? this : parent.root;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : parent.rotation.Inverse * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = (parent == null ? value : parent.rotation.Inverse * value).Normalized;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 up => rotation * new Vector3(0, 1, 0);

        /// <summary>
        /// Only direct children are searched, by exact name; Unity's Find also follows
        /// slash-separated paths.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);

        public Vector3 InverseTransformPoint(Vector3 point) => rotation.Inverse * (point - position);

        // turns forward toward the target, keeping up on the world's up side
        public void LookAt(Vector3 target)
        {
            Vector3 d = target - position;
            float level = (float)Math.Sqrt(d.x * d.x + d.z * d.z);
            rotation = Quaternion.Euler(-Mathf.Atan2(d.y, level) * Mathf.Rad2Deg, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0);
        }
    }

    // unit mass and inertia; the physics step applies drag and moves the body by its velocity
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float drag;

        public void AddForce(Vector3 force, ForceMode mode) => velocity += Change(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += Change(torque, mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode) => AddTorque(transform.rotation * new Vector3(x, y, z), mode);

        static Vector3 Change(Vector3 amount, ForceMode mode) => mode == ForceMode.Force ? amount * Time.deltaTime : amount;
    }

    public class Collider : Component
    {
    }

    public class WheelCollider : Collider
    {
        /// <summary>
        /// These are only stored: no torque or steering acts on the body here, whereas Unity's
        /// wheel colliders push their Rigidbody.
        /// </summary>
        public float steerAngle, motorTorque, brakeTorque;

        /// <summary>
        /// The pose is the collider's own, turned by the steer angle; Unity's pose also includes
        /// suspension travel and the wheel's spin.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.Euler(0, steerAngle, 0);
        }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        Material[] instances;

        // this renderer's own copies, made on first use
        public Material[] materials => instances ??= sharedMaterials.Select(material => material.Instance()).ToArray();
    }

    public class MeshRenderer : Renderer
    {
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(string name)
        {
            this.name = name;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public Color GetColor(string property) => colors.TryGetValue(property, out Color value) ? value : default;
        public void SetColor(string property, Color value) => colors[property] = value;

        internal Material Instance() => new Material(name + " (Instance)") { colors = new Dictionary<string, Color>(colors) };
    }

    public static class Engine
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>(), started = new HashSet<Behaviour>();

        public static void Clear()
        {
            Scene.Clear();
            awoken.Clear();
            started.Clear();
        }

        // one frame of Unity's player loop
        public static void Frame()
        {
            // Awake waits for the next frame and skips disabled scripts; Unity calls it at once on
            // AddComponent to an active object, disabled or not.
            Send("Awake", awoken);
            Send("Start", started);
            // There is one physics step per frame at deltaTime and no FixedUpdate, whereas Unity
            // steps at its fixed timestep and sends FixedUpdate.
            foreach (Rigidbody body in Live<Rigidbody>())
            {
                body.velocity = body.velocity * (1 / (1 + body.drag * Time.deltaTime));
                body.transform.position += body.velocity * Time.deltaTime;
            }
            Send("Update");
            foreach (NavMeshAgent agent in Live<NavMeshAgent>().Where(agent => agent.enabled))
            {
                agent.Move();
            }
            Send("LateUpdate");
        }

        internal static List<T> Live<T>() => Scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToList();

        static void Send(string message, HashSet<Behaviour> once = null)
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                if (behaviour.enabled && (once == null || once.Add(behaviour)))
                {
                    Call(behaviour, message, null);
                }
            }
        }

        internal static void Call(Component component, string message, object[] arguments)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, arguments);
        }
    }
}

namespace UnityEngine.AI
{
    // no navmesh: the agent goes straight toward its destination at its speed, facing that way
    public class NavMeshAgent : Behaviour
    {
        public Vector3 destination, velocity;
        public float speed;

        public void Warp(Vector3 newPosition) => transform.position = newPosition;

        internal void Move()
        {
            Vector3 way = destination - transform.position;
            float distance = way.magnitude;
            if (distance > 0)
            {
                transform.LookAt(destination);
                transform.position += way * (Math.Min(speed * Time.deltaTime, distance) / distance);
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace ModTool.Interface
{
    // stand-in for ModTool's interface: the base class of a mod's scripts
    public class ModBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
