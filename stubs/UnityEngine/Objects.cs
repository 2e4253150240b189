// Engine stand-in: a plain replacement for the parts of Unity's engine that the scripts and the host use.
// Objects, components, the scene and the frame loop; no renderer, no sound, no real physics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Plain replacements for Unity's objects, components, scene and frame loop. Unlike Unity, each
    /// Step calls FixedUpdate exactly once before Update. Awake runs when an object is first active
    /// in the scene.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        static GameObject Owner(Object o) => o as GameObject ?? ((Component)o).gameObject;

        static bool Dead(Object o) => o is null || (o is Component c ? c.gameObject.destroyed : o.destroyed);

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = Clone(original);
            var transform = Owner(copy).transform;
            transform.position = position;
            transform.rotation = rotation;
            return copy;
        }

        // Copies the whole GameObject and its components; a field that pointed at the original or at one of
        // its components points at the copy's.
        static Object Clone(Object original)
        {
            var source = Owner(original);
            var copy = (GameObject)source.MemberwiseClone();
            copy.components = source.components.Select(c => (Component)c.MemberwiseClone()).ToList();
            foreach (var component in copy.components)
            {
                component.awoken = component.started = false;
                for (var type = component.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (ReferenceEquals(value, source)) field.SetValue(component, copy);
                        else if (value is Component part && ReferenceEquals(part.gameObject, source)) field.SetValue(component, copy.components[source.components.IndexOf(part)]);
                    }
                }
            }
            GameObject.scene.Add(copy);
            copy.SetActive(copy.activeSelf);
            return original is GameObject ? copy : copy.components[source.components.IndexOf((Component)original)];
        }

        /// <summary>
        /// Destroy takes effect at once here and always removes the whole GameObject, even when
        /// given a component. Unity instead waits until the end of the frame and removes only that
        /// component.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is null) return;
            Owner(o).destroyed = true;
            GameObject.scene.Remove(Owner(o));
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];

        // A prefab is kept out of the running scene until it is instantiated.
        public GameObject(string name, bool prefab = false)
        {
            this.name = name;
            AddComponent<Transform>();
            if (!prefab) scene.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value && scene.Contains(this))
            {
                foreach (var component in components.ToArray()) component.Wake();
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            SetActive(activeSelf);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A tag that no object uses gives an empty array here, unlike Unity, which throws for a
        /// tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(g => g.activeSelf && g.tag == tag).ToArray();

        internal void Send(string message, object argument)
        {
            foreach (var component in components.ToArray()) component.Call(message, argument);
        }
    }

    public class Component : Object
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        public GameObject gameObject;
        internal bool awoken, started;

        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Calls one of Unity's messages by name; as in Unity, an exception is logged and the game goes on.
        internal void Call(string message, params object[] arguments)
        {
            if (!messages.TryGetValue((GetType(), message), out var method))
            {
                messages[(GetType(), message)] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try
            {
                method?.Invoke(this, arguments);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }

        internal void Wake()
        {
            if (awoken) return;
            awoken = true;
            Call("Awake");
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        Transform parentTransform;
        Vector3 offset;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Vector3 localEulerAngles;

        public Vector3 position
        {
            get => parentTransform is null ? offset : parentTransform.position + offset;
            set => offset = parentTransform is null ? value : value - parentTransform.position;
        }

        // A child keeps its offset from its parent's position; rotation is not inherited.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var keep = position;
                parentTransform = value;
                position = keep;
            }
        }

        public Quaternion localRotation
        {
            get => new Quaternion { eulerAngles = localEulerAngles };
            set => localEulerAngles = value.eulerAngles;
        }

        public Quaternion rotation
        {
            get => localRotation;
            set => localRotation = value;
        }

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
    }

    public static class Time
    {
        public static int frameCount { get; private set; }
        /// <summary>
        /// Fixed at 0.02 here, unlike Unity, where deltaTime is the measured length of each frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedTime => frameCount * deltaTime;

        // One frame of the loop: Start for components not yet started, FixedUpdate, contacts, Update.
        public static void Step()
        {
            var objects = GameObject.scene.ToArray();
            Run(objects, "Start");
            Run(objects, "FixedUpdate");
            Physics.Contacts();
            Run(objects, "Update");
            frameCount++;
        }

        static void Run(GameObject[] objects, string message)
        {
            foreach (var gameObject in objects)
            {
                foreach (var component in gameObject.components.ToArray())
                {
                    if (!gameObject.activeSelf || gameObject.destroyed || !(component is Behaviour { enabled: true })) continue;
                    if (!component.started)
                    {
                        component.started = true;
                        component.Call("Start");
                    }
                    if (message != "Start") component.Call(message);
                }
            }
        }
    }
}
