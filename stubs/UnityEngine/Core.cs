// Stand-in for Unity's object model: objects, components, behaviours, coroutines, Invoke, and the
// host's part (EngineHost) that runs frames, as the engine does, for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object other && this == other; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Does nothing here; Unity keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Destroys the object at once here, running OnDestroy and removing it from the scene
        /// before this call returns, whereas Unity waits until the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) EngineHost.DestroyGameObject(go);
            else if (obj is Component c) EngineHost.DestroyComponent(c, true);
        }

        /// <summary>
        /// The rotation argument is ignored here, whereas Unity applies it to the clone.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject clone = EngineHost.Clone(source, null);
            clone.transform.position = position;
            return original is GameObject ? clone as T : clone.GetComponent(original.GetType()) as T;
        }

        public static Object FindObjectOfType(Type type)
        {
            // This also finds components on inactive objects, which Unity's FindObjectOfType
            // skips.
            return EngineHost.objects.SelectMany(go => go.components).FirstOrDefault(c => type.IsInstanceOfType(c));
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            EngineHost.objects.Add(this);
            AddComponent<Transform>();
        }

        /// <summary>
        /// Only sets the flag here. No OnEnable or OnDisable is sent, and children still step,
        /// whereas Unity sends both and deactivates the whole hierarchy.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// Makes the component as Unity does: field initializers run, serialized strings, plain classes
        /// and arrays get empty instances, then Awake and OnEnable run at once. A RectTransform replaces
        /// the Transform.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type, true));
            foreach (FieldInfo f in EngineHost.SerializedFields(type))
            {
                if (f.GetValue(component) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(component, "");
                else if (f.FieldType.IsArray) f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false)
                    && f.FieldType.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(component, Activator.CreateInstance(f.FieldType, true));
            }
            EngineHost.Awaken(component);
            return component;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform t)
            {
                if (transform != null)
                {
                    t.CopyFrom(transform);
                    components.Remove(transform);
                }
                transform = t;
                components.Insert(0, t);
            }
            else components.Add(component);
            return component;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field here, so changing it sends no OnEnable or OnDisable the way Unity's
        /// enabled property does.
        /// </summary>
        public bool enabled = true;
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            EngineHost.coroutines.Add(coroutine);
            EngineHost.Advance(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost.coroutines.Where(c => c.owner == (object)this)) c.done = true;
        }

        /// <summary>Calls the named method, private ones too, after the given seconds of game time.</summary>
        public void Invoke(string methodName, float time)
        {
            EngineHost.invokes.Add(new EngineHost.PendingInvoke { owner = this, method = methodName, at = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            EngineHost.invokes.RemoveAll(i => i.owner == (object)this && i.method == methodName);
        }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // Parent offsets are simply added, with no rotation or scale, whereas Unity's world
            // position also applies each parent's rotation and scale.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        /// <summary>Setting the parent keeps the world position, as Unity does.</summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 world = position;
                if (_parent != null) _parent.children.Remove(this);
                _parent = value;
                if (_parent != null) _parent.children.Add(this);
                position = world;
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            parent = other.parent;
            if (other.parent != null) other.parent.children.Remove(other);
            children.AddRange(other.children);
            foreach (var child in children) child._parent = this;
        }
    }

    public class RectTransform : Transform
    {
        public Vector3 anchoredPosition3D;
        public Vector2 sizeDelta;
        /// <summary>
        /// Built only from sizeDelta, centred on the origin, whereas Unity's rect also depends on
        /// the anchors and the pivot.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }

    /// <summary>
    /// The host's part, which the engine does in Unity: it keeps the scene, runs Awake, OnEnable,
    /// Start and Update, Invoke and coroutines, and steps frames (Step for tests, Run in real time).
    /// </summary>
    public static class EngineHost
    {
        internal class PendingInvoke { internal MonoBehaviour owner; internal string method; internal float at; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();

        /// <summary>Every live GameObject, in the order made.</summary>
        public static IList<GameObject> SceneObjects { get { return objects.AsReadOnly(); } }

        /// <summary>One frame of deltaTime seconds: Start where due, Update, due invokes, coroutines.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var running = coroutines.ToList();
            var behaviours = objects.Where(go => go.activeSelf).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started && b.enabled && b != null))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in behaviours.Where(b => b.started && b.enabled && b != null)) Send(b, "Update");
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(i);
                if (i.owner != null) Send(i.owner, i.method);
            }
            foreach (var c in running)
                if (!c.done && c.resumeAt <= Time.time) Advance(c);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Runs frames in real time for the given seconds, or until done() is true.</summary>
        public static void Run(float seconds, Func<bool> done = null)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (clock.Elapsed.TotalSeconds < seconds && (done == null || !done()))
            {
                System.Threading.Thread.Sleep(10);
                double now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
            }
        }

        /// <summary>Destroys the whole scene and sets game time back to 0, for a new scene.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) DestroyGameObject(go);
            coroutines.Clear();
            invokes.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
        }

        internal static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0 && !c.done)
            {
                IEnumerator top = c.stack.Peek();
                if (!top.MoveNext()) { c.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                // Any other yielded value, a Coroutine or WWW included, resumes on the next frame
                // here, whereas Unity waits for a yielded Coroutine or WWW to finish.
                c.resumeAt = top.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
                return;
            }
            c.done = true;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
        }

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour b) || !c.gameObject.activeSelf) return;
            Send(b, "Awake");
            if (b.enabled) Send(b, "OnEnable");
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var clone = new GameObject(parent == null ? source.name + "(Clone)" : source.name);
            clone.SetActive(source.activeSelf);
            clone.transform.parent = parent;
            foreach (var original in source.components)
            {
                var copy = original.GetType() == typeof(Transform) ? clone.transform
                    : clone.Attach((Component)Activator.CreateInstance(original.GetType(), true));
                // Field values are copied as they are, so references still point at the original's
                // objects, whereas Unity remaps references inside the copied hierarchy to the
                // clone.
                foreach (var f in SerializedFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
            }
            foreach (var child in source.transform.children.ToList()) Clone(child.gameObject, clone.transform);
            foreach (var c in clone.components.ToList()) Awaken(c);
            return clone;
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToList()) DestroyGameObject(child.gameObject);
            foreach (var c in go.components.ToList()) DestroyComponent(c, false);
            go.transform.parent = null;
            go.destroyed = true;
            objects.Remove(go);
        }

        internal static void DestroyComponent(Component c, bool detach)
        {
            if (c is MonoBehaviour b)
            {
                Send(b, "OnDestroy");
                coroutines.ForEach(co => { if (co.owner == (object)b) co.done = true; });
                invokes.RemoveAll(i => i.owner == (object)b);
            }
            c.destroyed = true;
            if (detach) c.gameObject.components.Remove(c);
        }

        static void Send(MonoBehaviour target, string method)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }
}
