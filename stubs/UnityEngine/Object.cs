// Stand-in for the engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): a GameObject hierarchy with active flags, components and their lookups, the
// engine's null for destroyed objects, and the engine messages Awake, OnEnable, OnDisable and
// OnDestroy sent by name. Update and LateUpdate are sent by the host (example/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastId;
        private readonly int _id = ++_lastId;
        internal bool Destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() { return _id; }

        /// <summary>A destroyed object compares equal to null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.Destroyed;
            bool bNull = ReferenceEquals(b, null) || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object value) { return value != null; }

        /// <summary>
        /// Unity adds the type in brackets after the name; this stub gives the name alone.
        /// </summary>
        public override string ToString() { return name; }

        /// <summary>
        /// Destruction happens at once, with OnDisable and OnDestroy sent during the call, unlike
        /// Unity, which delays it until the end of the current frame's update loop.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target == null) return;
            if (target is GameObject gameObject) gameObject.DestroyTree();
            else if (target is Component component) component.gameObject.RemoveComponent(component);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (gameObject != null) gameObject.transform.root.gameObject.SceneHandle = SceneManager.DontDestroyHandle;
        }

        /// <summary>Only components on active GameObjects are found, in creation order.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return ActiveComponents(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return ActiveComponents(typeof(T)).Cast<T>().ToArray();
        }

        private static IEnumerable<Component> ActiveComponents(Type type)
        {
            return GameObject.Live.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.Components).Where(type.IsInstanceOfType);
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every GameObject not yet destroyed, in creation order.</summary>
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal int SceneHandle;
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            SceneHandle = SceneManager.GetActiveScene().handle;
            Live.Add(this);
            // Every GameObject gets a RectTransform here, where Unity gives a plain GameObject a
            // Transform. The transform getter reads it from Components[0].
            AddComponent(typeof(RectTransform));
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get { return (Transform)Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = transform.parent;
                return _activeSelf && !Destroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public Scene scene { get { return SceneManager.ByHandle(transform.root.gameObject.SceneHandle); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            NotifyActivation(before);
        }

        /// <summary>Sends Awake, OnEnable or OnDisable through the subtree whose activity changed.</summary>
        internal void NotifyActivation(bool wasActive)
        {
            bool now = activeInHierarchy;
            if (now != wasActive) Notify(this, now);
        }

        private static void Notify(GameObject target, bool active)
        {
            foreach (Behaviour behaviour in target.Components.OfType<Behaviour>().ToList())
            {
                if (active) behaviour.Awaken();
                if (behaviour.enabled) behaviour.Send(active ? "OnEnable" : "OnDisable");
            }
            // Inactive children were not active before and are not now.
            foreach (Transform child in target.transform.Children.ToList())
                if (child.gameObject._activeSelf) Notify(child.gameObject, active);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && Components.Count > 0) return transform;
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                behaviour.Awaken();
                if (behaviour.enabled && component.gameObject == this) behaviour.Send("OnEnable");
            }
            return component;
        }

        internal void RemoveComponent(Component component)
        {
            if (component is Behaviour behaviour && behaviour.isActiveAndEnabled) behaviour.Send("OnDisable");
            (component as Behaviour)?.Send("OnDestroy");
            Components.Remove(component);
            component.Destroyed = true;
        }

        internal void DestroyTree()
        {
            if (activeInHierarchy)
            {
                _activeSelf = false;
                NotifyActivation(true);
            }
            foreach (Transform child in transform.SelfAndDescendants().Reverse().ToList())
            {
                foreach (Component component in child.gameObject.Components.ToList())
                {
                    (component as Behaviour)?.Send("OnDestroy");
                    component.Destroyed = true;
                }
                child.gameObject.Destroyed = true;
                Live.Remove(child.gameObject);
            }
            transform.SetParent(null);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            return Components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>The object itself first, then its descendants depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.Components.OfType<T>()).ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>The object itself first, then each ancestor up to the root.</summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    result.AddRange(t.gameObject.Components.OfType<T>());
            return result.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>(bool includeInactive = false) { return gameObject.GetComponentInParent<T>(includeInactive); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return gameObject.GetComponentsInParent<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        private bool _awake;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }

        internal void Awaken()
        {
            if (_awake) return;
            _awake = true;
            Send("Awake");
        }

        /// <summary>Calls the parameterless message method of that name, as the engine does.</summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != null && type != typeof(Behaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                // Unity logs an exception thrown by a message and carries on. Here the inner
                // exception goes to whatever sent the message, such as SetActive or AddComponent,
                // and stops the rest of that pass.
                try { method.Invoke(this, null); }
                catch (TargetInvocationException e) { throw e.InnerException; }
                return;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Stand-in only: the host sends Update and LateUpdate through it each frame.</summary>
        public void SendEngineMessage(string methodName) { Send(methodName); }
    }
}
