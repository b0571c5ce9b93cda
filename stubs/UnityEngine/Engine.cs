// A stand-in for Unity's engine API, not Unity itself: a plain scene of objects and components, the
// messages that the game's scripts use, and the frame loop (Engine.Tick) that a host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destroy is deferred to the end of the frame as in Unity, but it casts to GameObject
        /// here, so destroying a component throws InvalidCastException, where Unity would remove
        /// just that component.
        /// </summary>
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);

        public static T FindObjectOfType<T>() where T : Object => Engine.Active<T>().FirstOrDefault();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>();
            var copy = original.Copy(null, map);
            copy.name = original.name + "(Clone)";
            // Every instance field is copied here, private ones included, unlike Unity, which
            // copies only serialized fields and leaves the others at their defaults.
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                for (var type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(Engine.Members | BindingFlags.DeclaredOnly))
                        field.SetValue(pair.Value, Engine.CopyValue(field.GetValue(pair.Key), map));
            copy.transform.position = position;
            foreach (var component in copy.Tree().SelectMany(g => g.components)) component.Placed();
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>()) Engine.Awake(behaviour);
            return copy;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public Transform transform;
        internal List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; unlike Unity, no OnEnable or OnDisable message is sent.
        /// </summary>
        public void SetActive(bool value) => active = value;

        // Null public and [SerializeField] lists and arrays start empty, as Unity's serializer makes them.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            foreach (var field in typeof(T).GetFields(Engine.Members))
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && typeof(IList).IsAssignableFrom(field.FieldType) && field.GetValue(component) == null)
                    field.SetValue(component, field.FieldType.IsArray
                        ? Array.CreateInstance(field.FieldType.GetElementType(), 0) : Activator.CreateInstance(field.FieldType));
            components.Add(component);
            component.Placed();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        internal GameObject Copy(Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(name) { tag = tag, layer = layer, active = active };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.parent = parent;
            copy.transform.local = transform.local;
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                var twin = (Component)Activator.CreateInstance(component.GetType());
                twin.gameObject = copy;
                copy.components.Add(twin);
                map[component] = twin;
            }
            foreach (var child in transform.children) child.gameObject.Copy(copy.transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
        internal virtual void Placed() { }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => ReferenceEquals(i.behaviour, this));
    }

    // No rotation: right is +x and forward is +z.
    public class Transform : Component
    {
        internal Vector3 local;
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // A child's position adds its local offset unscaled, while Unity would scale the
            // offset by the parent's localScale.
            get => parentTransform == null ? local : parentTransform.position + local;
            set => local = parentTransform == null ? value : value - parentTransform.position;
        }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                var world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 right => new Vector3(1, 0, 0);
        public Vector3 forward => new Vector3(0, 0, 1);
    }

    // The host's entry, not Unity API: plays frames and holds the scenes that SceneManager loads.
    public static class Engine
    {
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static List<GameObject> objects = new List<GameObject>(), doomed = new List<GameObject>();
        internal static List<(MonoBehaviour behaviour, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static HashSet<MonoBehaviour> awake = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static void Tick(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var b in Active<MonoBehaviour>()) Awake(b);
            foreach (var b in Active<MonoBehaviour>()) if (b && b.enabled && started.Add(b)) Call(b, "Start");
            foreach (var b in Active<MonoBehaviour>()) if (b && b.enabled && started.Contains(b) && b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
                if (invokes.Remove(i) && i.behaviour) Call(i.behaviour, i.method);
            foreach (var agent in Active<NavMeshAgent>()) if (agent.enabled) agent.Move(Time.deltaTime);
            foreach (var animator in Active<Animator>()) Send(animator.gameObject, "OnAnimatorMove");
            var boxes = Active<BoxCollider>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            // Any overlapping pair in which one box is a trigger gets OnTriggerEnter here, whereas
            // Unity also needs a Rigidbody on one of the two.
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                    if ((boxes[i].isTrigger || boxes[j].isTrigger) && boxes[i].Overlaps(boxes[j])
                        && now.Add((boxes[i], boxes[j])) && !touching.Contains((boxes[i], boxes[j])))
                    {
                        Send(boxes[i].gameObject, "OnTriggerEnter", boxes[j]);
                        Send(boxes[j].gameObject, "OnTriggerEnter", boxes[i]);
                    }
            touching = now;
            foreach (var g in doomed.ToList()) Remove(g);
            doomed.Clear();
            Input.Clear();
        }

        internal static void Clear()
        {
            foreach (var g in objects.ToList()) Remove(g);
            doomed.Clear();
            invokes.Clear();
            awake.Clear();
            started.Clear();
            touching.Clear();
        }

        static void Remove(GameObject g)
        {
            if (g.destroyed) return;
            var tree = g.Tree().ToList();
            foreach (var b in tree.SelectMany(t => t.components).OfType<MonoBehaviour>().Where(awake.Contains).ToList()) Call(b, "OnDestroy");
            foreach (var t in tree)
            {
                t.destroyed = true;
                t.components.ForEach(c => c.destroyed = true);
                objects.Remove(t);
            }
            g.transform.parent?.children.Remove(g.transform);
        }

        internal static List<T> Active<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToList();

        internal static void Awake(MonoBehaviour b)
        {
            if (awake.Add(b)) Call(b, "Awake");
        }

        static void Send(GameObject g, string method, params object[] args)
        {
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) Call(b, method, args);
        }

        static void Call(MonoBehaviour b, string method, params object[] args) =>
            b.GetType().GetMethod(method, Members)?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);

        // A copied field points at the copy of what it pointed at inside the original; lists are copied.
        internal static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value != null && map.TryGetValue(value, out var twin)) return twin;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            return value is IDictionary ? Activator.CreateInstance(value.GetType(), value) : value;
        }
    }
}
