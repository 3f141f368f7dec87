// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, attributes.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Object identity and lifetime flags, with GameObject holding its component list, Transform,
    /// active flag and tag, and Component and Behaviour forwarding to their owning GameObject.
    /// Creation, destruction, searches and messages are handed to Engine.
    /// </summary>
    public class Object
    {
        string objectName = "";
        internal bool destroyed, dying;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original, false, default(Vector3), default(Quaternion)); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, true, position, rotation); }
        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object obj) { Engine.DontDestroyOnLoad(obj); }
        public static Object FindObjectOfType(Type type) { return Engine.FindObjectOfType(type); }
        public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjectsOfType(type); }
        public static Object[] FindSceneObjectsOfType(Type type) { return Engine.FindObjectsOfType(type); }

        /// Plain memberwise copy, for Instantiate of an Object that is neither GameObject nor component.
        internal Object ShallowCopy() { Object o = (Object)MemberwiseClone(); o.destroyed = false; return o; }

        /// Destroyed objects compare equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.destroyed, bn = (object)b == null || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform trans;
        internal bool selfActive = true;
        internal string tagName = "Untagged";
        internal bool isAsset;
        internal bool keepOnLoad;

        public GameObject()
        {
            name = "New Game Object";
            Engine.Register(this);
            Transform t = new Transform();
            trans = t;
            Engine.Attach(this, t);
        }

        public Transform transform { get { return trans; } }
        public GameObject gameObject { get { return this; } }

        /// Unity 3 active flag: this object only.
        public bool active
        {
            get { return selfActive; }
            set
            {
                if (selfActive == value) return;
                selfActive = value;
                Engine.RefreshObject(this);
            }
        }

        /// <summary>
        /// Any string is stored, while Unity throws when the tag is not defined in its tag list.
        /// </summary>
        public string tag { get { return tagName; } set { tagName = value; } }

        public Camera camera { get { return GetComponent<Camera>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

        /// Sets the active flag on this object and all its descendants.
        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (Transform c in trans.children.ToArray()) c.gameObject.SetActiveRecursively(state);
        }

        public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in components) if (c is T) return (T)c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type) return c;
            return null;
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> r = new List<T>();
            foreach (Component c in components) if (c is T) r.Add((T)c);
            return r.ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component { return (T)Engine.InChildren(this, typeof(T)); }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> r = new List<T>();
            foreach (Component c in Engine.AllInChildren(this, typeof(T))) r.Add((T)c);
            return r.ToArray();
        }

        /// Calls the named method on every script of this object (host side: NGUI button clicks).
        public void SendMessage(string methodName) { Engine.SendMessage(this, methodName); }
        public void SendMessage(string methodName, object value) { Engine.SendMessage(this, methodName, value); }

        /// <summary>
        /// The whole string is compared with the object's name, so a path such as "Parent/Child",
        /// which Unity resolves through the hierarchy, finds nothing here.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject g in Engine.Objects()) if (g.selfActive && g.name == name) return g;
            return null;
        }

        /// <summary>
        /// A tag that is not defined simply gives an empty array here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> r = new List<GameObject>();
            foreach (GameObject g in Engine.Objects()) if (g.selfActive && g.tagName == tag) r.Add(g);
            return r.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken, enableSent, started, inBatch;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.trans; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }
        public bool active { get { return owner.active; } set { owner.active = value; } }

        public Camera camera { get { return owner.GetComponent<Camera>(); } }
        public Animation animation { get { return owner.GetComponent<Animation>(); } }
        public AudioSource audio { get { return owner.GetComponent<AudioSource>(); } }
        public Collider collider { get { return owner.GetComponent<Collider>(); } }
        public Renderer renderer { get { return owner.GetComponent<Renderer>(); } }
        public ParticleEmitter particleEmitter { get { return owner.GetComponent<ParticleEmitter>(); } }

        public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : Component { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return Engine.InChildren(owner, type); }
        public T[] GetComponentsInChildren<T>() where T : Component { return owner.GetComponentsInChildren<T>(); }

        /// Copies this engine component's own state from the original when instantiated;
        /// `map` turns references into the original hierarchy into their clones.
        internal virtual void CopyFrom(Component original, Func<object, object> map) { }

        /// Called the first time and each later time the component becomes live in the scene.
        internal virtual void OnLive() { }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Engine.Refresh(this);
            }
        }

        internal override void CopyFrom(Component original, Func<object, object> map) { isEnabled = ((Behaviour)original).isEnabled; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            base.CopyFrom(original, map);
            Serializer.CopyFields(original, this, typeof(MonoBehaviour), map);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    /// AddComponent of a class carrying it first adds the required component when missing.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type required;
        public RequireComponent(Type requiredComponent) { required = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
