// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// Object (null semantics, Instantiate, Destroy, Find), GameObject, Component, Behaviour, ScriptableObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Models engine objects in plain memory: a destroyed object compares equal to null, a
    /// GameObject holds its component list and answers hierarchy queries by walking parent
    /// transforms, and creation, destruction and activation changes are handed to Host.
    /// </summary>
    public class Object
    {
        private static int _nextId;
        [NonSerialized] internal readonly int id = ++_nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string _name = "";

        public virtual string name
        {
            get => _name;
            set => _name = value ?? "";
        }

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a), aliveB = Alive(b);
            if (!aliveA || !aliveB)
            {
                return aliveA == aliveB;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Instantiate(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Instantiate(original, null, true, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Instantiate(original, parent, true, (position, rotation));

        /// <summary>Takes effect at the end of the frame (OnDisable, OnDestroy then).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj))
            {
                Host.ScheduleDestroy(obj, t);
            }
        }

        /// <summary>The first component (or GameObject) of the type on an active scene object.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Host.SceneObjects())
            {
                if (go is T g)
                {
                    return g;
                }
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfValue = true;
        /// <summary>Set on a prefab root (and on a copy while Instantiate builds it): no lifecycle below it.</summary>
        [NonSerialized] internal bool outsideScene;
        [NonSerialized] private readonly Transform _transform;

        /// <summary>
        /// The default name here is "GameObject", unlike Unity, which names an object made this way
        /// "New Game Object".
        /// </summary>
        public GameObject() : this("GameObject")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Host.Register(this);
            _transform = (Transform)AddComponentInternal(typeof(Transform));
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parentValue)
                {
                    if (!t.gameObject.activeSelfValue)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>In the scene (not under a prefab) and active in the hierarchy: lifecycle, input and physics apply.</summary>
        internal bool Live
        {
            get
            {
                for (Transform t = _transform; t != null; t = t.parentValue)
                {
                    if (!t.gameObject.activeSelfValue || t.gameObject.outsideScene)
                    {
                        return false;
                    }
                }
                return !destroyed;
            }
        }

        internal bool InScene => !destroyed && !_transform.root.gameObject.outsideScene;

        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
            {
                return;
            }
            Host.ChangeLiveness(this, () => activeSelfValue = value);
        }

        /// <summary>Adds the component; on a live object its Awake and OnEnable run before this returns.</summary>
        public T AddComponent<T>() where T : Component
        {
            Component c = AddComponentInternal(typeof(T));
            if (c is MonoBehaviour mb && Live)
            {
                Host.Activate(mb);
            }
            return (T)c;
        }

        internal Component AddComponentInternal(Type type)
        {
            Component.constructingFor = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                Component.constructingFor = null;
            }
            c.gameObjectValue = this;
            components.Add(c);
            Host.Register(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => Alive(c as Object));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => Alive(c) && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.OfType<T>().Where(c => Alive(c as Object)).ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>Depth first from this object; inactive objects are skipped unless asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(_transform, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children)
            {
                CollectInChildren(child, includeInactive, found);
            }
        }

        /// <summary>An active scene object by name, or by path "a/b" from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split('/', 2);
                foreach (GameObject go in Host.SceneObjects())
                {
                    if (go.transform.parent == null && go.name == parts[0])
                    {
                        Transform t = go.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            return Host.SceneObjects().FirstOrDefault(go => go.name == name);
        }

        /// <summary>
        /// A tag matches by plain string comparison, so a tag that is not defined gives null in
        /// this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Host.SceneObjects().FirstOrDefault(go => go.tag == tag);
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject constructingFor;
        [NonSerialized] internal GameObject gameObjectValue = constructingFor;

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue?.transform;

        public override string name
        {
            get => gameObjectValue != null ? gameObjectValue.name : base.name;
            set
            {
                if (gameObjectValue != null)
                {
                    gameObjectValue.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public bool CompareTag(string t) => gameObjectValue.CompareTag(t);
        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour mb)
                {
                    Host.EnabledChanged(mb);
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Makes the asset object and sends it Awake and OnEnable, as Unity does.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
