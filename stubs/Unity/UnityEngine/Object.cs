// Stand-in for Unity's object model: Object (with Unity's null semantics), GameObject, Component,
// Behaviour, MonoBehaviour and ScriptableObject. The lifecycle itself runs in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        #region Fields
        private static int sNextId;

        [NonSerialized] internal bool mDestroyed;
        [NonSerialized] internal int mInstanceId = ++sNextId;
        [NonSerialized] private string mName;
        #endregion

        public virtual string name
        {
            get { return mName; }
            set { mName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return mInstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        #region Null semantics
        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.mDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return IsNull(this);
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return mInstanceId;
        }
        #endregion

        #region Static API
        public static void Destroy(Object obj)
        {
            Engine.ScheduleDestroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Engine.Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = (T)Engine.Clone(original, null);
            Transform t = Engine.TransformOf(clone);
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = (T)Engine.Clone(original, parent);
            Transform t = Engine.TransformOf(clone);
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        public static Object Instantiate(Object original)
        {
            return Engine.Clone(original, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Engine.Clone(original, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return Engine.AllComponents().Where(c => includeInactive || c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        }
        #endregion
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, HideAndDontSave = 61 }

    public sealed class GameObject : Object
    {
        #region Fields
        [NonSerialized] internal List<Component> mComponents = new List<Component>();
        [NonSerialized] internal bool mActiveSelf = true;
        [NonSerialized] internal Transform mTransform;
        #endregion

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            mTransform = new RectTransform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            Engine.Register(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        /// <summary>
        /// A bare object for Instantiate: its transform is set by the caller.
        /// </summary>
        internal GameObject(Transform transform)
        {
            mTransform = transform;
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            Engine.Register(this);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (mDestroyed || !mActiveSelf)
                {
                    return false;
                }
                Transform parent = mTransform.mParent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string value)
        {
            return tag == value;
        }

        public void SetActive(bool value)
        {
            if (value == mActiveSelf || mDestroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            mActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                Engine.PropagateActivation(this, isActive);
            }
        }

        #region Components
        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return mTransform;
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.mGameObject = this;
            mComponents.Add(component);
            Engine.OnComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in mComponents)
            {
                if (c is T found && !c.mDestroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return mComponents.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.mDestroyed);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.mTransform.mChildren.ToList())
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>()
        {
            List<T> result = new List<T>();
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                result.AddRange(t.gameObject.GetComponents<T>());
            }
            return result.ToArray();
        }
        #endregion

        public void SendMessage(string methodName)
        {
            foreach (Component c in mComponents.ToList())
            {
                Engine.CallMessage(c, methodName);
            }
        }

        public static GameObject Find(string name)
        {
            return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            return Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject == null ? null : mGameObject.mTransform; } }

        public override string name
        {
            get { return mGameObject == null ? base.name : mGameObject.name; }
            set
            {
                if (mGameObject != null)
                {
                    mGameObject.name = value;
                }
            }
        }

        public string tag
        {
            get { return mGameObject.tag; }
            set { mGameObject.tag = value; }
        }

        public bool CompareTag(string value)
        {
            return mGameObject.CompareTag(value);
        }

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return mGameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return mGameObject.GetComponentsInParent<T>(); }
        public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }
                mEnabled = value;
                Engine.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return mEnabled && !mDestroyed && mGameObject != null && mGameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool mAwoken;
        [NonSerialized] internal bool mStarted;
        [NonSerialized] internal bool mOnEnableCalled;

        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            IEnumerator routine = Engine.CallMessage(this, methodName) as IEnumerator;
            return routine == null ? null : Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopAllCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.StartCoroutine(this, Engine.InvokeLater(this, methodName, time));
        }

        public void CancelInvoke()
        {
            Engine.StopInvokes(this);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = type.Name;
            return instance;
        }
    }
}
