// Stand-in for the Unity engine: the scene, lifecycle messages, Instantiate, Destroy, level loads, the frame loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<GameObject> assetObjects = new List<GameObject>();
        static readonly List<Component> comps = new List<Component>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();
        static List<Component> sceneBatch;
        internal static List<Component> assetBatch;
        internal static int assetDepth;

        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static int loadedLevel = -1, pendingLevel = -1;
        internal static string loadedLevelName = "";
        internal static bool loadingLevel;

        /// Forgets everything; the objects made before compare == null from then on.
        internal static void Reset()
        {
            foreach (GameObject g in objects) Forget(g);
            foreach (GameObject g in assetObjects) Forget(g);
            objects.Clear(); assetObjects.Clear(); comps.Clear(); pendingDestroy.Clear(); overlaps.Clear();
            scenes.Clear(); assets.Clear();
            sceneBatch = null; assetBatch = null; assetDepth = 0;
            loadedLevel = -1; pendingLevel = -1; loadedLevelName = ""; loadingLevel = false;
        }

        static void Forget(GameObject g)
        {
            g.destroyed = true;
            foreach (Component c in g.components) c.destroyed = true;
        }

        internal static void Print(string line) { Host.output(line); }

        // ---- registration ----

        internal static void Register(GameObject g)
        {
            g.isAsset = assetDepth > 0;
            (g.isAsset ? assetObjects : objects).Add(g);
        }

        internal static void Attach(GameObject g, Component c)
        {
            c.owner = g;
            g.components.Add(c);
            if (g.isAsset) { if (assetBatch != null) assetBatch.Add(c); return; }
            comps.Add(c);
            if (sceneBatch != null) { c.inBatch = true; sceneBatch.Add(c); }
        }

        internal static Component AddComponent(GameObject g, Type t)
        {
            if (t == typeof(Transform)) return g.trans;
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
            {
                bool has = false;
                foreach (Component c in g.components) if (r.required.IsInstanceOfType(c)) has = true;
                if (!has) AddComponent(g, r.required);
            }
            Component n = (Component)Activator.CreateInstance(t, true);
            Attach(g, n);
            Refresh(n);
            return n;
        }

        internal static IEnumerable<GameObject> Objects()
        {
            foreach (GameObject g in objects.ToArray()) if (!g.destroyed) yield return g;
        }

        internal static IEnumerable<Component> Components()
        {
            foreach (Component c in comps.ToArray()) if (!c.destroyed) yield return c;
        }

        // ---- lifecycle ----

        internal static bool IsLive(Component c)
        {
            if (c.destroyed || c.owner.isAsset || !c.owner.selfActive) return false;
            Behaviour b = c as Behaviour;
            return b == null || b.isEnabled;
        }

        /// Sends Awake (first activation), then OnEnable or OnDisable as the component's live state changed.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.dying || c.inBatch || c.owner.isAsset || c.owner.dying) return;
            if (c.owner.selfActive && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed || c.dying) return;
            }
            bool live = IsLive(c);
            if (live && c.awoken && !c.enableSent)
            {
                c.enableSent = true;
                c.OnLive();
                Send(c, "OnEnable");
            }
            else if (!live && c.enableSent)
            {
                c.enableSent = false;
                Send(c, "OnDisable");
            }
        }

        internal static void RefreshObject(GameObject g)
        {
            foreach (Component c in g.components.ToArray()) Refresh(c);
        }

        static readonly object NoArg = new object();

        /// Arity: 0 = a method without parameters, 1 = one parameter (else none), 2 = either (none preferred).
        static MethodInfo FindMethod(Type t, string name, int arity)
        {
            MethodInfo found;
            if (methods.TryGetValue((t, name, arity), out found)) return found;
            for (Type k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(object); k = k.BaseType)
            {
                MethodInfo zero = null, one = null;
                foreach (MethodInfo m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0) zero = m; else if (n == 1) one = m;
                }
                found = arity == 0 ? zero : arity == 1 ? (one ?? zero) : (zero ?? one);
                if (found != null) break;
            }
            methods[(t, name, arity)] = found;
            return found;
        }

        /// Calls the named message on a script if it defines it; an exception is printed and swallowed.
        static bool Send(Component c, string message, object arg, int arity)
        {
            if (!(c is MonoBehaviour)) return false;
            MethodInfo m = FindMethod(c.GetType(), message, arity);
            if (m == null) return false;
            try
            {
                object[] args = null;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1) args = new object[] { Convert(arg, ps[0].ParameterType) };
                m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Print("exception: " + c.GetType().Name + "." + message + ": " + e);
            }
            return true;
        }

        internal static bool Send(Component c, string message, object arg) { return Send(c, message, arg, 1); }

        internal static bool Send(Component c, string message) { return Send(c, message, NoArg, 0); }

        static object Convert(object arg, Type to)
        {
            if (arg == NoArg || arg == null) return to.IsValueType ? Activator.CreateInstance(to) : null;
            if (to.IsInstanceOfType(arg)) return arg;
            return System.Convert.ChangeType(arg, to, CultureInfo.InvariantCulture);
        }

        internal static void SendMessage(GameObject g, string message, object arg)
        {
            bool received = false;
            foreach (Component c in g.components.ToArray())
                if (!c.destroyed && Send(c, message, arg, arg == NoArg ? 2 : 1)) received = true;
            if (!received) Debug.LogError("SendMessage " + message + " has no receiver!");
        }

        internal static void SendMessage(GameObject g, string message) { SendMessage(g, message, NoArg); }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, bool posed, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            if ((object)src == null && original is Component) src = ((Component)original).owner;
            if ((object)src == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(src, map, pairs);
            Func<object, object> lookup = o => { object m; return o != null && map.TryGetValue(o, out m) ? m : o; };
            foreach (var p in pairs) p.Value.CopyFrom(p.Key, lookup);
            root.trans.position = posed ? pos : src.trans.position;
            root.trans.rotation = posed ? rot : src.trans.rotation;
            root.trans.localScale = src.trans.localScale;
            root.name = src.name + "(Clone)";
            foreach (var p in pairs) Refresh(p.Value);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject g = new GameObject();
            g.name = s.name;
            g.tagName = s.tagName;
            g.selfActive = s.selfActive;
            map[s] = g;
            map[s.trans] = g.trans;
            pairs.Add(new KeyValuePair<Component, Component>(s.trans, g.trans));
            foreach (Component c in s.components.ToArray())
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(g, n);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform child in s.trans.children.ToArray())
                CloneTree(child.owner, map, pairs).trans.SetParentRaw(g.trans);
            return g;
        }

        // ---- Destroy ----

        internal static void Destroy(Object o)
        {
            if (o == null || pendingDestroy.Contains(o)) return;
            pendingDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null || o.dying) return;
            GameObject g = o as GameObject;
            Component c = o as Component;
            // Destroying a Transform does nothing here and prints nothing. Unity also refuses it,
            // but logs an error.
            if ((object)g != null) DestroyObject(g);
            else if ((object)c != null) { if (!(c is Transform)) DestroyComponent(c); }
            else o.destroyed = true;
        }

        static void Collect(GameObject g, List<GameObject> into)
        {
            into.Add(g);
            foreach (Transform t in g.trans.children.ToArray()) Collect(t.owner, into);
        }

        static void DestroyObject(GameObject g)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(g, all);
            foreach (GameObject x in all) x.dying = true;
            foreach (GameObject x in all)
                foreach (Component c in x.components.ToArray())
                    if (c.enableSent) { c.enableSent = false; Send(c, "OnDisable"); }
            foreach (GameObject x in all)
                foreach (Component c in x.components.ToArray())
                    if (c.awoken) Send(c, "OnDestroy");
            g.trans.SetParentRaw(null);
            foreach (GameObject x in all) Forget(x);
        }

        static void DestroyComponent(Component c)
        {
            c.dying = true;
            if (c.enableSent) { c.enableSent = false; Send(c, "OnDisable"); }
            if (c.awoken) Send(c, "OnDestroy");
            c.owner.components.Remove(c);
            c.destroyed = true;
        }

        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] due = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in due) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        internal static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject;
            if ((object)g == null && o is Component) g = ((Component)o).owner;
            if ((object)g != null) g.trans.root.owner.keepOnLoad = true;
        }

        // ---- finding ----

        internal static Object FindObjectOfType(Type t)
        {
            // Only the owner's own selfActive flag is checked, so a component under an inactive
            // parent is still found. Unity skips objects that are inactive in the hierarchy.
            foreach (Component c in Components()) if (c.owner.selfActive && t.IsInstanceOfType(c)) return c;
            return null;
        }

        internal static Object[] FindObjectsOfType(Type t)
        {
            List<Object> r = new List<Object>();
            foreach (GameObject g in Objects()) if (g.selfActive && t.IsInstanceOfType(g)) r.Add(g);
            foreach (Component c in Components()) if (c.owner.selfActive && t.IsInstanceOfType(c)) r.Add(c);
            return r.ToArray();
        }

        internal static Component InChildren(GameObject g, Type t)
        {
            if (g.selfActive)
                foreach (Component c in g.components) if (t.IsInstanceOfType(c)) return c;
            // Children are searched even when g itself is inactive. Unity skips everything under
            // an inactive object unless inactive objects are asked for.
            foreach (Transform child in g.trans.children)
            {
                Component c = InChildren(child.owner, t);
                if ((object)c != null) return c;
            }
            return null;
        }

        internal static List<Component> AllInChildren(GameObject g, Type t)
        {
            List<Component> r = new List<Component>();
            AddInChildren(g, t, r);
            return r;
        }

        static void AddInChildren(GameObject g, Type t, List<Component> into)
        {
            if (g.selfActive)
                foreach (Component c in g.components) if (t.IsInstanceOfType(c)) into.Add(c);
            // As in InChildren, the recursion goes on below an inactive object. Unity leaves out
            // that whole subtree by default.
            foreach (Transform child in g.trans.children) AddInChildren(child.owner, t, into);
        }

        // ---- assets and scenes ----

        internal static T BuildAsset<T>(Func<T> build)
        {
            List<Component> outer = assetBatch;
            List<Component> made = new List<Component>();
            assetBatch = made;
            assetDepth++;
            try { return build(); }
            finally
            {
                assetDepth--;
                assetBatch = outer;
                foreach (Component c in made) if (c is MonoBehaviour) Serializer.ApplyDefaults(c, typeof(MonoBehaviour), 0);
            }
        }

        internal static void RequestLoad(string name)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0) { Debug.LogError("no scene named " + name); return; }
            pendingLevel = index;
            loadingLevel = true;
        }

        internal static void Load(int index)
        {
            loadingLevel = true;
            foreach (GameObject g in Objects())
                if ((object)g.trans.parentTransform == null && !g.keepOnLoad && !g.destroyed) DestroyObject(g);
            loadedLevel = index;
            loadedLevelName = scenes[index].Key;
            Print("scene: " + loadedLevelName);
            List<Component> made = new List<Component>();
            sceneBatch = made;
            try { scenes[index].Value(); }
            finally { sceneBatch = null; }
            foreach (Component c in made)
            {
                c.inBatch = false;
                if (c is MonoBehaviour && !c.destroyed) Serializer.ApplyDefaults(c, typeof(MonoBehaviour), 0);
            }
            loadingLevel = false;
            foreach (Component c in made) Refresh(c);
            foreach (Component c in Components()) if (IsLive(c)) Send(c, "OnLevelWasLoaded", index);
            FlushDestroys();
        }

        // ---- the frame ----

        internal static void Frame()
        {
            Host.frameCount++;
            // Unlike Unity, which measures the real time since the last frame, deltaTime here is
            // Time.Step scaled by timeScale, so every frame advances time by the same amount.
            Time.deltaTime = Time.Step * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            for (int i = 0; i < comps.Count; i++)
            {
                Component c = comps[i];
                if (c is MonoBehaviour && !c.started && c.awoken && IsLive(c)) { c.started = true; Send(c, "Start"); }
            }
            foreach (Component c in comps.ToArray())
                if (c.started && IsLive(c)) Send(c, "Update");
            foreach (Component c in comps.ToArray())
            {
                if (!IsLive(c)) continue;
                Animation a = c as Animation;
                if ((object)a != null) a.Advance(Time.deltaTime);
                AudioSource s = c as AudioSource;
                if ((object)s != null) s.Advance(Time.Step);
            }
            foreach (Component c in comps.ToArray())
                if (c.started && IsLive(c)) Send(c, "LateUpdate");
            Triggers();
            FlushDestroys();
            if (pendingLevel >= 0)
            {
                int level = pendingLevel;
                pendingLevel = -1;
                Load(level);
            }
        }

        /// Sends OnTriggerEnter to both sides of every pair of enabled colliders whose bounds began to overlap.
        static void Triggers()
        {
            // Unlike Unity, pairs are found by bounds overlap alone, with no check for a trigger
            // flag or a Rigidbody. Only OnTriggerEnter is sent, with no OnTriggerStay or
            // OnTriggerExit.
            List<Collider> live = new List<Collider>();
            List<Bounds> bounds = new List<Bounds>();
            foreach (Component c in comps)
            {
                Collider col = c as Collider;
                if ((object)col != null && col.enabled && IsLive(col)) { live.Add(col); bounds.Add(col.bounds); }
            }
            List<(Collider, Collider)> now = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    if (live[i].owner == live[j].owner || !bounds[i].Intersects(bounds[j])) continue;
                    now.Add((live[i], live[j]));
                }
            HashSet<(Collider, Collider)> before = overlaps;
            overlaps = new HashSet<(Collider, Collider)>(now);
            foreach (var pair in now)
            {
                if (before.Contains(pair)) continue;
                TriggerEnter(pair.Item1, pair.Item2);
                TriggerEnter(pair.Item2, pair.Item1);
            }
        }

        static void TriggerEnter(Collider self, Collider other)
        {
            if (self.destroyed || other.destroyed) return;
            foreach (Component c in self.owner.components.ToArray())
                if (!c.destroyed) Send(c, "OnTriggerEnter", other);
        }
    }
}
