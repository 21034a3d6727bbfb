// Stand-in for the Unity player loop: frames, the lifecycle calls (Awake, Start, FixedUpdate,
// Update, OnDisable, OnDestroy), coroutines, Invoke, end-of-frame destroys and a
// SynchronizationContext that runs awaited continuations on the game's thread in the next frame.
// Engine itself exists only here: the host and the tests call it to build prefabs and step frames.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        // One frame and one physics step, in seconds of unscaled time.
        public const float FrameStep = 0.02f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();
        static int frame;

        class Routine { public MonoBehaviour owner; public IEnumerator body; public float at; public int frame; }

        class FrameContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        }

        // A GameObject kept out of the scene: a template for Instantiate.
        public static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name) { isPrefab = true };
            foreach (var type in components) prefab.AddComponent(type);
            return prefab;
        }

        /// <summary>
        /// Unlike Unity, this stub never calls OnEnable or LateUpdate, runs exactly one FixedUpdate
        /// per frame, and sets deltaTime to a fixed 0.02 s times timeScale rather than the measured
        /// frame time.
        /// </summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            frame++;
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            RunStarts();
            if (Time.timeScale > 0) foreach (var b in Running()) Call(b, "FixedUpdate");
            RunStarts();
            foreach (var b in Running()) Call(b, "Update");

            foreach (var r in routines.Where(r => r.frame < frame && Time.time >= r.at).ToList())
            {
                routines.Remove(r);
                if (r.owner) Advance(r);
            }
            foreach (var call in invokes.Where(i => Time.time >= i.at).ToList())
            {
                invokes.Remove(call);
                if (call.owner) Call(call.owner, call.method);
            }
            for (int n = context.posted.Count; n > 0 && context.posted.TryDequeue(out var post); n--)
            {
                try { post.Item1(post.Item2); }
                catch (Exception e) { Debug.LogError(e); }
            }
            foreach (var obj in toDestroy.ToList()) DestroyNow(obj);
            toDestroy.Clear();
            Input.EndFrame();
        }

        // Destroys the whole scene and starts the clock again.
        public static void Reset()
        {
            foreach (var root in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(root);
            objects.Clear();
            toDestroy.Clear();
            routines.Clear();
            invokes.Clear();
            context.posted.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            Input.EndFrame();
        }

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.InScene && g.activeInHierarchy).ToList();

        static IEnumerable<MonoBehaviour> Behaviours() =>
            SceneObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToList();

        static IEnumerable<MonoBehaviour> Running() => Behaviours().Where(b => b.started);

        static void RunStarts()
        {
            foreach (var b in Behaviours().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
        }

        // Awake for each component that has not had it, once its object is active in the scene.
        internal static void Wake(GameObject obj)
        {
            if (!obj.InScene || !obj.activeInHierarchy) return;
            foreach (var b in obj.components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            foreach (var child in obj.transform.children.ToList()) Wake(child.gameObject);
        }

        // The object and its active children go inactive: OnDisable, and their coroutines stop.
        internal static void Sleep(GameObject obj)
        {
            foreach (var b in obj.components.OfType<MonoBehaviour>())
            {
                StopCoroutines(b);
                if (b.awoken && b.enabled && obj.InScene) Call(b, "OnDisable");
            }
            foreach (var child in obj.transform.children.Where(c => c.gameObject.activeSelf).ToList()) Sleep(child.gameObject);
        }

        internal static void Call(Object target, string method)
        {
            var key = (target.GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                methods[key] = info = target.GetType().GetMethod(method,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            try { info?.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => invokes.Add((owner, method, Time.time + delay));

        // Runs to the first yield at once; resumes in a later frame: next frame after null, or
        // once the scaled time of a WaitForSeconds has passed.
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) => Advance(new Routine { owner = owner, body = body });

        static void Advance(Routine r)
        {
            try
            {
                if (!r.body.MoveNext()) return;
            }
            catch (Exception e) { Debug.LogError(e); return; }
            r.frame = frame;
            r.at = Time.time + (r.body.Current is WaitForSeconds wait ? wait.seconds : 0);
            routines.Add(r);
        }

        internal static void StopCoroutines(MonoBehaviour owner) => routines.RemoveAll(r => r.owner == owner);

        internal static void Destroy(Object obj)
        {
            if (obj != null) toDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Sleep(go);
                go.transform.Link(null);
                Teardown(go);
            }
            else if (obj is Component component)
            {
                // A component destroyed on its own gets no OnDisable or OnDestroy here, unlike
                // Unity, which calls them on a MonoBehaviour.
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
        }

        static void Teardown(GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) Teardown(child.gameObject);
            foreach (var b in go.components.OfType<MonoBehaviour>().Where(b => b.awoken)) Call(b, "OnDestroy");
            foreach (var component in go.components) component.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        // Copies the hierarchy: new components with their serialised fields copied, references
        // inside the original pointing at their copies; Awake runs once the copy is in place.
        internal static GameObject Clone(GameObject original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            copy.transform.Link(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            copy.isPrefab = false;
            Wake(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject source, GameObject parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, activeSelf = source.activeSelf, isPrefab = parent == null };
            copy.transform.Link(parent?.transform);
            var from = source.transform;
            var to = from is RectTransform ? copy.transform.ToRect() : copy.transform;
            if (to is RectTransform toRect) (toRect.anchorMin, toRect.anchorMax) = (((RectTransform)from).anchorMin, ((RectTransform)from).anchorMax);
            (to.localPosition, to.localScale, to.rotation) = (from.localPosition, from.localScale, from.rotation);
            map[source] = copy;
            map[from] = to;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                var added = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(added);
                map[component] = added;
            }
            foreach (var child in from.children) CopyTree(child.gameObject, copy, map);
            return copy;
        }

        // Unity's rule for a serialised field: public or [SerializeField], not [NonSerialized], not readonly.
        internal static bool IsSerialized(FieldInfo field) =>
            (field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly;

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) continue;
                    var value = field.GetValue(from);
                    // Arrays and lists are shared by reference between the original and the copy,
                    // whereas Unity's Instantiate gives the copy its own.
                    field.SetValue(to, value is Object obj && map.TryGetValue(obj, out var mapped) ? mapped : value);
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>
    /// Only Escape exists here; Unity's KeyCode has every key.
    /// </summary>
    public enum KeyCode { Escape }

    // Mouse and keyboard; Press, Move, Release and PressKey exist only here, for the host and tests.
    // Down and up are true for one frame.
    public static class Input
    {
        static bool held, down, up;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is ever reported here, while Unity also reports the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

        public static void Press(Vector2 screenPoint) { mousePosition = screenPoint; held = down = true; }
        public static void Move(Vector2 screenPoint) => mousePosition = screenPoint;
        public static void Release() { held = false; up = true; }
        public static void PressKey(KeyCode key) => keys.Add(key);

        internal static void EndFrame()
        {
            down = up = false;
            keys.Clear();
        }
    }
}
