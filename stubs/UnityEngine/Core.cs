// Stand-in for the Unity 5 engine (UnityEngine.dll): the object model, the scene graph and the
// lifecycle (Awake/OnEnable/Start/Update/OnDisable/OnDestroy) as Unity runs them. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum Space { World, Self }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        internal bool destroyed;
        string m_Name = string.Empty;
        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a)) return IsNull(b);
            if (IsNull(b)) return false;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && destroyed); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return go.Clone(null);
            if (original is Component c) { var g = c.gameObject.Clone(null); return g.GetComponent(c.GetType()); }
            // Any other Object comes back as the same instance in this stub, unlike Unity, which
            // returns a copy.
            return original;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        /// <summary>
        /// Position and rotation are ignored in this stub, whereas Unity places the clone at them.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate(original); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        /// <summary>
        /// The delay t is ignored: the object is destroyed at the end of the current Frame, whereas
        /// Unity waits t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.destroyQueue.Add(obj); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type form exists in this stub, whereas Unity's attribute also takes two or
        /// three types.
        /// </summary>
        public RequireComponent(Type t) { m_Type0 = t; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true;
        internal RectTransform rectTransform;
        public Transform transform { get { return rectTransform; } }
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject gets a RectTransform in this stub, whereas Unity gives a new
            // GameObject a plain Transform.
            rectTransform = (RectTransform)Engine.Create(typeof(RectTransform), this);
            components.Add(rectTransform);
            Engine.roots.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            if (value)
            {
                m_Active = true;
                if (activeInHierarchy) Engine.Activate(this);
            }
            else
            {
                bool was = activeInHierarchy;
                if (was) Engine.Deactivate(this);
                m_Active = false;
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponentNoAdd(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var c = Engine.Create(type, this);
            components.Add(c);
            if (activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        internal Component GetComponentNoAdd(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsAssignableFrom(c.GetType())) return c;
            return null;
        }

        /// <summary>Engine component types are added when missing (the scene is not written); the project's own types are not.</summary>
        public Component GetComponent(Type type)
        {
            var c = GetComponentNoAdd(type);
            // Unity returns null for a missing component instead of adding one.
            if (c == null && type.Assembly == typeof(GameObject).Assembly && !type.IsAbstract && type != typeof(MonoBehaviour))
                c = AddComponent(type);
            return c;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(string type)
        {
            foreach (var c in components) if (c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return transform.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }

        public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed) found |= Engine.Call(mb, method, value, true);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }
        public void SendMessageUpwards(string method, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored, and no error is logged when nothing on the chain
            // receives the message, unlike Unity with RequireReceiver.
            for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string method, object value = null)
        {
            foreach (var t in transform.Walk(true)) t.gameObject.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string name)
        {
            foreach (var go in Engine.roots.ToArray())
            {
                if (go.name == name && go.activeInHierarchy) return go;
                foreach (var t in go.transform.Walk(false)) if (t.name == name) return t.gameObject;
            }
            return null;
        }

        /// <summary>Deep copy of this hierarchy and its components, as Instantiate makes it.</summary>
        internal GameObject Clone(Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneTree(this, map);
            clone.name = name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component src) Engine.CopyFields(src, (Component)pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, false);
            else Engine.roots.Add(clone);
            if (clone.activeInHierarchy) Engine.Activate(clone);
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            Engine.roots.Remove(go);
            go.m_Active = src.m_Active;
            go.tag = src.tag; go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = Engine.Create(c.GetType(), go);
                go.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject pending;
        internal GameObject m_GameObject;
        public Component() { m_GameObject = pending; }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject == null ? null : m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
        public void SendMessage(string method) { m_GameObject.SendMessage(method); }
        public void SendMessage(string method, object value) { m_GameObject.SendMessage(method, value); }
        public void SendMessage(string method, object value, SendMessageOptions o) { m_GameObject.SendMessage(method, value, o); }
        public void SendMessageUpwards(string method, object value) { m_GameObject.SendMessageUpwards(method, value); }
        public void SendMessageUpwards(string method, object value, SendMessageOptions o) { m_GameObject.SendMessageUpwards(method, value, o); }
        public void BroadcastMessage(string method, object value = null) { m_GameObject.BroadcastMessage(method, value); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        internal bool awoken, started, onEnabledCalled;
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) { if (!awoken) Engine.Awaken(this); else Engine.EnableOne(this); }
                else Engine.DisableOne(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal object waitFor;
        internal bool done;
        internal MonoBehaviour owner;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = this };
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }
        public Coroutine StartCoroutine(string method) { return StartCoroutine((IEnumerator)Engine.Find(GetType(), method, 0).Invoke(this, null)); }
        public void StopCoroutine(Coroutine co) { if (co != null) co.done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var co in Engine.coroutines) if (co.routine == routine) co.done = true; }

        public void Invoke(string method, float time) { Engine.invokes.Add(new Engine.Invocation { owner = this, method = method, at = Time.time + time }); }
        public void CancelInvoke() { Engine.invokes.RemoveAll(i => i.owner == this); }
        public void CancelInvoke(string method) { Engine.invokes.RemoveAll(i => i.owner == this && i.method == method); }
    }

    /// <summary>
    /// The frame driver used by the Player and by tests: lifecycle calls, Update, Invoke, coroutines,
    /// the layout pass and end-of-frame destruction.
    /// </summary>
    public static class Engine
    {
        internal class Invocation { public MonoBehaviour owner; public string method; public float at; public float repeat = -1f; }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Action> frameHooks = new List<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Forget every object, as a new scene does (tests call it between cases).</summary>
        public static void Reset()
        {
            foreach (var go in roots.ToArray()) DestroyNow(go);
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); frameHooks.Clear();
            Input.Reset();
            Time.time = 0f; Time.frameCount = 0;
        }

        internal static Component Create(Type type, GameObject go)
        {
            var old = Component.pending;
            Component.pending = go;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_GameObject = go;
                if (c is Behaviour b) behaviours.Add(b);
                return c;
            }
            catch (TargetInvocationException e) { throw e.InnerException; }
            finally { Component.pending = old; }
        }

        internal static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            methods[key] = m;
            return m;
        }

        /// <summary>Calls a message on a behaviour; returns whether it has one.</summary>
        internal static bool Call(Behaviour b, string name, object arg = null, bool withArg = false)
        {
            var m = withArg ? (Find(b.GetType(), name, 1) ?? Find(b.GetType(), name, 0)) : Find(b.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e && b is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            return true;
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.m_Enabled && !b.destroyed && b.gameObject.activeInHierarchy) EnableOne(b);
        }
        internal static void EnableOne(Behaviour b)
        {
            if (b.onEnabledCalled) return;
            b.onEnabledCalled = true;
            Call(b, "OnEnable");
        }
        internal static void DisableOne(Behaviour b)
        {
            if (!b.onEnabledCalled) return;
            b.onEnabledCalled = false;
            Call(b, "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (!c.destroyed && go.activeInHierarchy) Awaken(c);
            foreach (var t in go.transform.children.ToArray()) if (t.gameObject.m_Active) Activate(t.gameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var t in go.transform.children.ToArray()) if (t.gameObject.m_Active) Deactivate(t.gameObject);
            foreach (var c in go.components.ToArray()) if (c is Behaviour b) DisableOne(b);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var t in go.transform.children.ToArray()) DestroyNow(t.gameObject);
                if (go.activeInHierarchy) Deactivate(go);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.SetParent(null, false);
                roots.Remove(go);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b && c.gameObject.activeInHierarchy) DisableOne(b);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (b.awoken) Call(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        /// <summary>Shallow field copy for Instantiate; references into the copied tree point at the copies, runtime listeners are not copied.</summary>
        internal static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "m_GameObject" || f.DeclaringType == typeof(Behaviour) || f.DeclaringType == typeof(Object)) continue;
                    if (f.DeclaringType == typeof(Transform) && (f.Name == "children" || f.Name == "m_Parent")) continue; // the clone's own tree (CloneTree)
                    object v = f.GetValue(src);
                    if (v is Events.UnityEventBase) v = Activator.CreateInstance(v.GetType(), true);
                    else if (v is Delegate) v = null;
                    else if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                    else if (v is ICloneableState cs) v = cs.CloneState();
                    f.SetValue(dst, v);
                }
            }
        }

        internal static void Step(Coroutine co)
        {
            if (co.done) return;
            if (co.waitFor is WaitForSeconds w) { if (Time.time < w.seconds) return; }
            else if (co.waitFor is WWW www) { if (!www.isDone) return; }
            else if (co.waitFor is Coroutine inner) { if (!inner.done) return; }
            else if (co.waitFor is AsyncOperation op) { if (!op.isDone) return; }
            co.waitFor = null;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); more = false; }
            if (!more) { co.done = true; return; }
            object y = co.routine.Current;
            if (y is WaitForSeconds ws) co.waitFor = new WaitForSeconds(Time.time + ws.seconds);
            else if (y is IEnumerator nested) co.waitFor = co.owner.StartCoroutine(nested);
            else co.waitFor = y;
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Frame(float dt = 1f / 30f)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.BeginFrame();
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.awoken && !b.started && b.isActiveAndEnabled && b is MonoBehaviour)
                { b.started = true; Call(b, "Start"); }
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (var i in invokes.ToArray())
            {
                if (i.at > Time.time) continue;
                if (i.repeat >= 0f) i.at += Math.Max(i.repeat, dt); else invokes.Remove(i);
                if (!i.owner.destroyed) Call(i.owner, i.method);
            }
            foreach (var co in coroutines.ToArray())
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else Step(co);
            coroutines.RemoveAll(c => c.done);
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            foreach (var hook in frameHooks.ToArray()) hook();
            UI.LayoutGroup.LayoutPass();
            foreach (var o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
        }

        /// <summary>Runs frames of 1/30 s for the given time.</summary>
        public static void Run(float seconds)
        {
            int n = Math.Max(1, (int)Math.Round(seconds * 30f));
            for (int i = 0; i < n; i++) Frame(1f / 30f);
        }
    }

    /// <summary>Field values that Instantiate copies instead of sharing.</summary>
    internal interface ICloneableState { object CloneState(); }
}
