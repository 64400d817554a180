// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// the host that drives frames as the Unity player does (a stand-in-only class for tests and the example),
// and the scene's bookkeeping (activation, Awake/OnEnable/Start, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal MethodInfo method;
            internal double due;
            internal float repeat;
        }

        private static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        private static readonly List<(Object obj, double due)> _pendingDestroy = new List<(Object, double)>();

        /// <summary>Game seconds per frame, default 0.02 (= Time.fixedDeltaTime, one FixedUpdate step per frame).</summary>
        public static float FrameTime { get; set; } = 0.02f;

        /// <summary>Raised each frame after Update and coroutines, before LateUpdate, with Time.deltaTime.</summary>
        internal static event Action<float> Tick;

        /// <summary>Raised by Reset.</summary>
        internal static event Action Cleared;

        /// <summary>Clears the scene and prefabs, time, input, pending Destroy/Invoke/coroutines and log subscribers.</summary>
        public static void Reset()
        {
            // Reset marks each object destroyed without sending OnDisable or OnDestroy, unlike
            // unloading a scene in Unity, which sends both to the scripts that had been awoken.
            foreach (GameObject go in _objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            _objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            bodies.Clear();
            coroutines.Clear();
            invokes.Clear();
            _pendingDestroy.Clear();
            FrameTime = 0.02f;
            Time.timeAsDouble = 0;
            Time.frameCount = 0;
            Input.Release();
            PhysicsWorld.Reset();
            Cleared?.Invoke();
            Application.ClearLogSubscribers();
        }

        /// <summary>Runs one frame in Unity's order: FixedUpdate, physics, input and mouse messages, Start, Update,
        /// coroutines, Invoke, tweens, LateUpdate, end-of-frame coroutines, Destroy.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            // Game time advances by exactly FrameTime each frame, unlike the Unity player, where
            // it follows the real time that has passed.
            Time.timeAsDouble += FrameTime;
            // There is exactly one FixedUpdate step per frame, whatever FrameTime is, unlike
            // Unity, which runs as many fixed steps as the elapsed time covers, possibly none.
            // Bodies are still moved by Time.fixedDeltaTime. With FrameTime 0.04, Unity would run
            // two 0.02 steps in a frame, while this host runs one.
            CallOnStarted("FixedUpdate");
            PhysicsWorld.MoveBodies(Time.fixedDeltaTime);
            PhysicsWorld.DetectTriggers();
            RunCoroutines(Coroutine.Wait.FixedUpdate);
            Input.NewFrame();
            PhysicsWorld.SendMouseEvents();
            RunStarts();
            CallOnStarted("Update");
            RunCoroutines(Coroutine.Wait.Frame);
            RunInvokes();
            try
            {
                Tick?.Invoke(Time.deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            CallOnStarted("LateUpdate");
            RunCoroutines(Coroutine.Wait.EndOfFrame);
            RunDestroys();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        /// <summary>Frames until that much game time has passed (counted in frames of FrameTime).</summary>
        public static void RunSeconds(float seconds) => Frames((int)Math.Ceiling(seconds / FrameTime - 1e-4));

        /// <summary>Frames until done() or until maxSeconds have passed; the caller asserts.</summary>
        public static void RunUntil(Func<bool> done, float maxSeconds)
        {
            int max = (int)Math.Ceiling(maxSeconds / FrameTime - 1e-4);
            for (int i = 0; i < max && !done(); i++)
            {
                Frame();
            }
        }

        /// <summary>A GameObject held outside the scene: no lifecycle, input or physics for it or its children.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.outsideScene = true;
            return go;
        }

        public static void SetPointer(Vector2 worldPos) => Input.pointer = worldPos;

        public static void PointerDown(int button = 0) => Input.pendingButtons[button] = true;

        public static void PointerUp(int button = 0) => Input.pendingButtons[button] = false;

        /// <summary>Pointer to the centre of go's collider, press, one frame, release, one frame.</summary>
        public static void Click(GameObject go) => Click(ColliderCentre(go));

        public static void Click(Vector2 worldPos)
        {
            SetPointer(worldPos);
            PointerDown();
            Frame();
            PointerUp();
            Frame();
        }

        /// <summary>Pointer to the centre of go's collider, one frame.</summary>
        public static void Hover(GameObject go)
        {
            SetPointer(ColliderCentre(go));
            Frame();
        }

        private static Vector2 ColliderCentre(GameObject go)
        {
            Collider2D c = go.GetComponent<Collider2D>() ?? go.GetComponentInChildren<Collider2D>(true);
            if (c == null)
            {
                throw new InvalidOperationException("'" + go.name + "' has no Collider2D to point at");
            }
            return c.bounds.center;
        }

        public static void KeyDown(KeyCode key) => Input.pendingKeys.Add(key);

        public static void KeyUp(KeyCode key) => Input.pendingKeys.Remove(key);

        public static void PressKey(KeyCode key)
        {
            KeyDown(key);
            Frame();
            KeyUp(key);
            Frame();
        }

        /// <summary>Sets a field (private or public, also inherited) by name, as a scene file does.
        /// A GameObject given for a component field gives its component, arrays and lists convert.</summary>
        public static void SetField(object target, string field, object value)
        {
            FieldInfo f = FindField(target.GetType(), field);
            f.SetValue(target, Convert(value, f.FieldType));
        }

        public static T GetField<T>(object target, string field) =>
            (T)Convert(FindField(target.GetType(), field).GetValue(target), typeof(T));

        private static FieldInfo FindField(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags) ?? t.GetField("<" + name + ">k__BackingField", flags);
                if (f != null)
                {
                    return f;
                }
            }
            throw new MissingFieldException(type.Name, name);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            }
            if (typeof(Component).IsAssignableFrom(type) && (value is GameObject || value is Component))
            {
                GameObject go = value as GameObject ?? ((Component)value).gameObject;
                return go.GetComponent(type);
            }
            if (type == typeof(GameObject) && value is Component c)
            {
                return c.gameObject;
            }
            if (value is IEnumerable items && !(value is string))
            {
                Type element = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : null;
                if (element != null)
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach (object item in items)
                    {
                        list.Add(Convert(item, element));
                    }
                    if (!type.IsArray)
                    {
                        return list;
                    }
                    Array array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
            }
            if (type.IsEnum)
            {
                return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            }
            return System.Convert.ChangeType(value, type);
        }

        // ---- scene bookkeeping ----

        internal static void Register(Object o)
        {
            switch (o)
            {
                case GameObject go:
                    _objects.Add(go);
                    break;
                case MonoBehaviour mb:
                    behaviours.Add(mb);
                    break;
                case Collider2D col:
                    colliders.Add(col);
                    break;
                case Rigidbody2D body:
                    bodies.Add(body);
                    break;
            }
        }

        /// <summary>Active scene objects in creation order.</summary>
        internal static IEnumerable<GameObject> SceneObjects() => _objects.Where(go => !go.destroyed && go.Live).ToList();

        internal static int RootIndex(Transform t) =>
            _objects.Where(go => !go.destroyed && go.transform.parentValue == null && go.InScene).ToList().IndexOf(t.gameObject);

        private static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject>();
            void Walk(Transform t)
            {
                list.Add(t.gameObject);
                t.children.ForEach(Walk);
            }
            Walk(root.transform);
            return list;
        }

        /// <summary>Applies a change (activation, parenting) and sends Awake/OnEnable or OnDisable to what it turned on or off.</summary>
        internal static void ChangeLiveness(GameObject root, Action change)
        {
            List<GameObject> tree = Subtree(root);
            bool[] before = tree.Select(g => g.Live).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                if (before[i] && !tree[i].Live)
                {
                    Deactivate(tree[i]);
                }
            }
            for (int i = 0; i < tree.Count; i++)
            {
                if (!before[i] && tree[i].Live)
                {
                    foreach (Component c in tree[i].components.ToArray())
                    {
                        if (c is MonoBehaviour mb && tree[i].Live)
                        {
                            Activate(mb);
                        }
                    }
                }
            }
        }

        /// <summary>Awake the first time its object is live, then OnEnable if enabled.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken && Object.Alive(mb))
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableSent && Object.Alive(mb) && mb.gameObject.Live)
            {
                mb.onEnableSent = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    coroutines.FindAll(co => co.owner == mb).ForEach(co => co.Stop());
                    SendOnDisable(mb);
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.enabled && mb.awoken && !mb.onEnableSent && mb.gameObject != null && mb.gameObject.Live)
            {
                mb.onEnableSent = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!mb.enabled)
            {
                SendOnDisable(mb);
            }
        }

        private static void SendOnDisable(MonoBehaviour mb)
        {
            if (mb.onEnableSent)
            {
                mb.onEnableSent = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => _pendingDestroy.Add((obj, Time.timeAsDouble + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> tree = Subtree(go);
                foreach (GameObject g in tree)
                {
                    g.components.ForEach(Retire);
                }
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                }
                go.transform.parentValue?.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                Retire(c);
                c.destroyed = true;
                c.gameObject?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        /// <summary>OnDisable and OnDestroy of a script going away; its coroutines and invokes are dropped.</summary>
        private static void Retire(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed)
            {
                return;
            }
            coroutines.FindAll(co => co.owner == mb).ForEach(co => co.Stop());
            invokes.RemoveAll(i => i.owner == mb);
            SendOnDisable(mb);
            if (mb.awoken)
            {
                Messages.Send(mb, "OnDestroy");
            }
        }

        // ---- frame phases ----

        private static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.Live;

        private static void RunStarts()
        {
            bool any = true;
            for (int pass = 0; pass < 10 && any; pass++)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (!mb.started && mb.awoken && Runs(mb))
                    {
                        mb.started = true;
                        any = true;
                        Messages.Send(mb, "Start");
                    }
                }
            }
        }

        private static void CallOnStarted(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && Runs(mb) && Messages.Find(mb.GetType(), message, 0) != null)
                {
                    Messages.Send(mb, message);
                }
            }
        }

        private static void RunCoroutines(Coroutine.Wait phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.Done && co.Due(phase) && !co.owner.destroyed && co.owner.gameObject.Live)
                {
                    co.Resume();
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.owner.destroyed)
                {
                    invokes.Remove(inv);
                    continue;
                }
                if (inv.due > Time.timeAsDouble + 1e-6 || !invokes.Contains(inv))
                {
                    continue;
                }
                if (inv.repeat > 0)
                {
                    inv.due += inv.repeat;
                }
                else
                {
                    invokes.Remove(inv);
                }
                try
                {
                    inv.method.Invoke(inv.owner, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static void RunDestroys()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = _pendingDestroy.Where(p => p.due <= Time.timeAsDouble + 1e-6).ToList();
                if (due.Count == 0)
                {
                    break;
                }
                _pendingDestroy.RemoveAll(p => due.Contains(p));
                due.ForEach(p => DestroyNow(p.obj));
            }
            _objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(mb => mb.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
        }
    }
}
