// Stand-in for the Unity player loop: what the host's part (example/ and the tests) needs and Unity has
// no public call for. Runs frames (Host.Step), messages, coroutines, Invoke, Destroy, build scenes, and
// presses controls for the Input System stand-in (Host.Press / Release / Set).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        class InvokeEntry { public MonoBehaviour target; public string method; public float at, repeat = -1f; }
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;

        /// <summary>Builds the objects of a build scene, by build index, when SceneManager loads it.</summary>
        public static readonly Dictionary<int, Action> SceneBuilders = new Dictionary<int, Action>();
        /// <summary>What the project's Resources folders hold, by path ("Folder/Name", no extension): Resources.Load and LoadAll answer these.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        /// <summary>What Debug.Log and its kin printed, in order.</summary>
        public static readonly List<string> Log = new List<string>();
        public static bool EchoLog { get; set; }
        /// <summary>Raised before each frame's input flags are reset, after the Input System update.</summary>
        internal static event Action BeforeUpdate;
        internal static event Action FrameEnded;

        public static void Reset()
        {
            foreach (var go in objects.ToList()) go.destroyed = true;
            foreach (var go in objects) foreach (var c in go.components) c.destroyed = true;
            objects.Clear(); coroutines.Clear(); toDestroy.Clear(); invokes.Clear(); Log.Clear();
            SceneBuilders.Clear(); Assets.Clear(); BeforeUpdate = null; FrameEnded = null;
            fixedAccumulator = 0f;
            Time.Reset();
            Random.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            ResetHooks?.Invoke();
        }
        /// <summary>Other stand-ins' statics that Reset clears.</summary>
        internal static event Action ResetHooks;

        // ---------- registry ----------
        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<GameObject> AllObjects() => objects.Where(o => !o.destroyed).ToList();
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (var c in go.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---------- messages ----------
        internal static MethodInfo FindMethod(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var ty = t; ty != null && m == null; ty = ty.BaseType)
                m = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            return methods[(t, name)] = m;
        }
        internal static object Call(object target, string name, object arg = null, bool hasArg = false)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { hasArg || arg != null ? arg : DefaultOf(ps[0].ParameterType) };
            object r;
            try { r = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            if (r is IEnumerator routine && target is MonoBehaviour mb && name != "GetEnumerator") StartCoroutine(mb, routine);
            return r;
        }
        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        internal static void Send(GameObject go, string name, object value)
        {
            bool found = false;
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb && !c.destroyed && FindMethod(c.GetType(), name) != null)
                {
                    found = true;
                    Call(mb, name, value, value != null);
                }
            if (!found)
                Debug.LogError($"SendMessage {name} has no receiver!");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Wake(mb);
        }
        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) Call(mb, "OnEnable");
        }
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            // The object and the descendants that change with it: those not held off by their own
            // inactive self or an inactive object between.
            var subtree = ActiveSubtree(go.transform, true).ToList();
            if (nowActive)
            {
                foreach (var t in subtree)
                    foreach (var c in t.gameObject.components.ToList())
                        if (c is MonoBehaviour mb) Wake(mb);
            }
            else
            {
                foreach (var t in subtree)
                {
                    foreach (var c in t.gameObject.components.ToList())
                        if (c is MonoBehaviour mb && mb.enabled && mb.awoken) Call(mb, "OnDisable");
                    coroutines.RemoveAll(co => co.owner.gameObject == t.gameObject);
                }
            }
        }
        static IEnumerable<Transform> ActiveSubtree(Transform t, bool root = false)
        {
            if (!root && !t.gameObject.activeSelf) yield break;
            yield return t;
            foreach (var c in t.children.ToList()) foreach (var d in ActiveSubtree(c)) yield return d;
        }
        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (enabled) Wake(mb);
            else Call(mb, "OnDisable");
        }

        // ---------- destroy ----------
        internal static void QueueDestroy(Object o, float delay) => toDestroy.Add((o, Time.time + delay));
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var t in go.transform.SelfAndDescendants().Reverse().ToList())
                {
                    bool active = t.gameObject.activeInHierarchy;
                    foreach (var c in t.gameObject.components.ToList())
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                        {
                            if (active && mb.enabled) Call(mb, "OnDisable");
                            Call(mb, "OnDestroy");
                        }
                    }
                    coroutines.RemoveAll(co => co.owner.gameObject == t.gameObject);
                    invokes.RemoveAll(i => i.target.gameObject == t.gameObject);
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                    t.gameObject.destroyed = true;
                    objects.Remove(t.gameObject);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (o is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                    Call(mb, "OnDestroy");
                }
                coroutines.RemoveAll(co => co.owner == c);
                invokes.RemoveAll(i => i.target == c);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        // ---------- instantiate ----------
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                // Assets (ScriptableObjects, meshes, materials): a new one with the serialized fields copied.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerialized(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcGo = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>();
            // This inactive holder object exists only here, not in Unity's Instantiate, and is
            // destroyed once the clone is placed.
            var holder = new GameObject("__clone_holder");
            holder.SetActive(false);
            var clone = CopyTree(srcGo.transform, holder.transform, map);
            foreach (var pair in map.ToList()) if (pair.Key is Component c0 && !(c0 is Transform)) CopySerialized(pair.Key, pair.Value, map);
            clone.name = srcGo.name + "(Clone)";
            // Placed while held inactive, so Awake and OnEnable run once, at the final place.
            bool activeSelf = clone.activeSelfFlag;
            clone.activeSelfFlag = false;
            clone.transform.SetParent(null, false);
            if (parent != null) clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            else if (parent == null) clone.transform.position = srcGo.transform.position;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            else if (parent == null) clone.transform.rotation = srcGo.transform.rotation;
            DestroyNow(holder);
            clone.activeSelfFlag = activeSelf;
            if (clone.activeInHierarchy) ActiveChanged(clone, true);
            return original is Component c ? (Object)map[c] : clone;
        }
        static GameObject CopyTree(Transform src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src is RectTransform);
            map[src.gameObject] = go;
            map[src] = go.transform;
            go.tag = src.gameObject.tag; go.layer = src.gameObject.layer;
            go.activeSelfFlag = src.gameObject.activeSelf;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = src.localPosition; go.transform.localRotation = src.localRotation; go.transform.localScale = src.localScale;
            if (src is RectTransform sr && go.transform is RectTransform dr) { dr.sizeDelta = sr.sizeDelta; dr.pivot = sr.pivot; }
            foreach (var c in src.gameObject.components.Where(c => !(c is Transform) && !c.destroyed).ToList())
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.children.ToList()) CopyTree(child, go.transform, map);
            return go;
        }

        // Unity copies what it serializes: public and [SerializeField] fields of serializable types,
        // with objects inside the copied hierarchy pointed at their clones. Other fields keep the
        // values the new instance's initializers gave them.
        static void CopySerialized(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    // Fields declared in UnityEngine or TMPro types are copied whatever their
                    // access, standing in for the state Unity copies for its own components.
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true) || t.Namespace != null && t.Namespace.StartsWith("UnityEngine") || t.Namespace == "TMPro";
                    if (!serialized || !Serializable(f.FieldType)) continue;
                    f.SetValue(to, DeepCopy(f.GetValue(from), map));
                }
        }
        static bool Serializable(Type t)
        {
            // Any struct passes here, where Unity serializes only its own structs and those marked
            // [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
        static object DeepCopy(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array arr:
                    var na = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) na.SetValue(DeepCopy(arr.GetValue(i), map), i);
                    return na;
                case IList list:
                    var nl = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) nl.Add(DeepCopy(item, map));
                    return nl;
            }
            var ty = v.GetType();
            if (ty.IsValueType) return v;
            var copy = Activator.CreateInstance(ty, true);
            CopySerialized(v, copy, map);
            return copy;
        }

        // ---------- coroutines and invokes ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy) { Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!"); return co; }
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner)) co.stopped = true;
        }

        static bool Ready(object wait)
        {
            switch (wait)
            {
                case null: return true;
                case WaitForSeconds w:
                    if (w.until < 0) w.until = Time.time + w.seconds;
                    return Time.time >= w.until - 1e-5f;
                case Coroutine c: return c.done || c.stopped;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }
        static void Advance(Coroutine co)
        {
            while (!co.stopped && co.stack.Count > 0)
            {
                if (co.waitingOn != null)
                {
                    if (!Ready(co.waitingOn)) return;
                    co.waitingOn = null;
                }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.stopped = true; break; }
                if (!more) { co.stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (cur is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waitingOn = cur ?? NextFrame;
                return;
            }
            co.done = true;
        }
        static readonly object NextFrame = new object();

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float repeat = -1f) =>
            invokes.Add(new InvokeEntry { target = mb, method = name, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string name) => invokes.RemoveAll(i => i.target == mb && (name == null || i.method == name));
        internal static bool IsInvoking(MonoBehaviour mb, string name) => invokes.Any(i => i.target == mb && i.method == name);

        // ---------- frames ----------
        /// <summary>Runs frames until `seconds` of game time have passed, at most 1/60 s a frame.</summary>
        public static void Step(float seconds = 1f / 60f)
        {
            do
            {
                // Each frame lasts exactly dt of game time, where a Unity frame lasts as long as
                // the real frame took: Step(0.05f) runs three frames of 1/60 s, leaving about 0
                // after the third, which stops the loop.
                float dt = Mathf.Min(seconds, 1f / 60f);
                if (dt <= 0f) dt = 1f / 60f;
                Frame(dt);
                seconds -= dt;
            } while (seconds > 1e-5f);
        }

        static void Frame(float dt)
        {
            Time.Advance(dt);
            SceneManager.RunPending();
            foreach (var mb in Behaviours().Where(b => !b.started && b.awoken).ToList())
                if (mb.isActiveAndEnabled && !mb.destroyed && !mb.started) { mb.started = true; Call(mb, "Start"); }
            // Unity caps fixed-step catch-up with Time.maximumDeltaTime; this loop runs as many
            // FixedUpdate rounds as the accumulator holds, which a large timeScale can make many.
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                foreach (var mb in Behaviours().ToList()) if (mb.started && mb.isActiveAndEnabled) Call(mb, "FixedUpdate");
            }
            BeforeUpdate?.Invoke();
            foreach (var mb in Behaviours().ToList()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "Update");
            foreach (var co in coroutines.ToList())
            {
                if (co.stopped || co.owner.destroyed) { coroutines.Remove(co); continue; }
                if (co.waitingOn is WaitForEndOfFrame) continue;
                Advance(co);
                if (co.done || co.stopped) coroutines.Remove(co);
            }
            foreach (var inv in invokes.ToList())
            {
                if (!invokes.Contains(inv) || Time.time < inv.at - 1e-5f) continue;
                if (inv.repeat > 0f) inv.at += inv.repeat; else invokes.Remove(inv);
                if (!inv.target.destroyed) Call(inv.target, inv.method);
            }
            foreach (var mb in Behaviours().ToList()) if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) Call(mb, "LateUpdate");
            foreach (var co in coroutines.Where(c => c.waitingOn is WaitForEndOfFrame).ToList())
            {
                co.waitingOn = null; Advance(co);
                if (co.done || co.stopped) coroutines.Remove(co);
            }
            foreach (var d in toDestroy.ToList())
                if (Time.time >= d.at - 1e-5f) { toDestroy.Remove(d); DestroyNow(d.obj); }
            FrameEnded?.Invoke();
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            objects.ToList().Where(g => !g.destroyed && g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        /// <summary>Raises OnApplicationFocus(focus) on every active script, as the player window gains or loses focus.</summary>
        public static void Focus(bool focus) { foreach (var mb in Behaviours()) if (mb.isActiveAndEnabled) Call(mb, "OnApplicationFocus", focus, true); }
        internal static void Quit() { foreach (var mb in Behaviours()) Call(mb, "OnApplicationQuit"); }

        // ---------- scenes ----------
        /// <summary>Activates a scene's root objects together, as a scene load does: all are active before the first Awake.</summary>
        public static void Activate(IEnumerable<GameObject> roots)
        {
            var woken = roots.Where(g => !g.activeSelf).ToList();
            foreach (var go in woken) go.activeSelfFlag = true;
            foreach (var go in woken) if (go.activeInHierarchy) ActiveChanged(go, true);
        }
        internal static void DestroySceneObjects()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.dontDestroy && !g.destroyed).ToList()) DestroyNow(go);
        }

        // ---------- contacts ----------
        /// <summary>A contact with `other`, to deliver with SendMessage("OnCollisionEnter" / "OnCollisionExit", ...).</summary>
        public static Collision Contact(Collider other) => new Collision(other);

        // ---------- input ----------
        /// <summary>Presses a control by path, e.g. "&lt;Keyboard&gt;/space".</summary>
        public static void Press(string path) => InputSystem.InputRuntime.Set(path, 1f);
        public static void Release(string path) => InputSystem.InputRuntime.Set(path, 0f);
        public static void Set(string path, object value) => InputSystem.InputRuntime.Set(path, value);
    }
}
