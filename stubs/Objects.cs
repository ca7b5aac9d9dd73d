// A stand-in for the Unity engine (not Unity's own code): objects, game objects, components and the
// frame loop's messages, written from what the show's scripts call. It draws and plays nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        /// A destroyed object's engine data can no longer be read or written, as in Unity.
        internal void Alive()
        {
            if (destroyed) throw new MissingReferenceException($"{this} is destroyed");
        }

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            // A null original gives a NullReferenceException here, while Unity throws an
            // ArgumentException when the original is null.
            GameObject clone = original.Clone(parent);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.SetActive(original.activeSelf);
            return clone;
        }

        /// Takes effect at the end of the frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if (obj) Host.pendingDestroys.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            // For a Transform, the component branch below takes it out of the list, while Unity
            // refuses to destroy a Transform and logs an error.
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var found = new List<T>();
            foreach (var go in Host.scene.ToArray())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                found.AddRange(go.components.OfType<T>());
            }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unlike Unity, this needs a public parameterless constructor and calls neither Awake nor
        /// OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Host.scene.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            ActiveChanged(was);
        }

        internal void ActiveChanged(bool was)
        {
            if (was == activeInHierarchy || destroyed) return;
            if (was) Deactivated();
            else Activated();
        }

        // Awake (once) and OnEnable, through the children that this activation reaches.
        void Activated()
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) mb.Woken();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.Activated();
        }

        void Deactivated()
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); if (mb.enabled && mb.awoken) mb.Message("OnDisable"); }
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.Deactivated();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in req.types)
                    if (!needed.IsAbstract && GetComponent(needed) == null) AddComponent(needed);
            if (type == typeof(RectTransform)) return transform as RectTransform ?? UseRectTransform();
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Woken();
            return c;
        }

        RectTransform UseRectTransform()
        {
            var old = transform;
            var rect = new RectTransform { gameObject = this };
            rect.CopyFrom(old);
            components[0] = rect;
            return rect;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        public bool CompareTag(string t) => tag == t;

        /// Calls the named method, private or not, on every MonoBehaviour of this object.
        public void SendMessage(string methodName)
        {
            // A name that no component answers is skipped silently, while Unity's default logs an
            // error; only parameterless methods are found.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) mb.Message(methodName);
        }

        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name + "(Clone)") { active = false, layer = layer, tag = tag };
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            foreach (var c in components.Skip(1))
            {
                // Copy is a shallow MemberwiseClone, so reference fields still point to the
                // original's lists and objects, while Unity deep-copies serialized data and points
                // references within the copied hierarchy at the clone.
                var copy = c.Copy();
                copy.gameObject = clone;
                clone.components.Add(copy);
            }
            foreach (var child in transform.children.ToArray())
                child.gameObject.Clone(clone.transform).active = child.gameObject.active;
            return clone;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) mb.Gone(activeInHierarchy);
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.Gone(wasActive);
                c.destroyed = true;
            }
            transform.parent?.children.Remove(transform);
            Host.scene.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        GameObject owner;
        /// <summary>
        /// The name is copied once here, so renaming the game object later leaves the component's
        /// name behind, while in Unity a component's name always reads its game object's.
        /// </summary>
        public GameObject gameObject { get => owner; internal set { owner = value; name = value.name; } }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            gameObject.GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();

        /// A copy of the serialized fields, for Instantiate.
        internal virtual Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy)
                    mb.Message(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// Calls a message method (Awake, Update …) found by name, private or not; an exception is
        /// logged and the loop goes on, as in Unity.
        internal void Message(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                for (var t = GetType(); info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = info;
            }
            if (info == null) return;
            // A message method that returns a value, such as an IEnumerator Start, makes
            // CreateDelegate throw, and the exception is logged, while Unity runs an IEnumerator
            // Start as a coroutine.
            try { ((Action)Delegate.CreateDelegate(typeof(Action), this, info))(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal void Woken()
        {
            if (!awoken) { awoken = true; Message("Awake"); }
            if (enabled && !destroyed && gameObject.activeInHierarchy) Message("OnEnable");
        }

        internal void Gone(bool wasActive)
        {
            StopAllCoroutines();
            if (!awoken) return;
            if (wasActive && enabled) Message("OnDisable");
            Message("OnDestroy");
        }

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.awoken = copy.started = false;
            return copy;
        }

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Host.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Host.coroutines)
                if (co.owner == this) co.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        float resumeAt;
        Coroutine waitingFor;
        int lastFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        /// Resumes once what it yielded is over: a frame for null, the time for WaitForSeconds, the
        /// end of a yielded coroutine.
        internal void Resume()
        {
            if (done || lastFrame == Time.frameCount || Time.time < resumeAt) return;
            if (waitingFor != null && !waitingFor.done) return;
            Step();
        }

        internal void Step()
        {
            lastFrame = Time.frameCount;
            waitingFor = null;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            // Any other yielded value, an IEnumerator included, waits one frame here, while Unity
            // runs a yielded IEnumerator as a nested coroutine.
            if (routine.Current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
            else if (routine.Current is Coroutine co) waitingFor = co;
        }
    }
}
