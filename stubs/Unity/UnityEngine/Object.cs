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

        /// <summary>
        /// The body is empty here, so the call does nothing, while Unity keeps the target alive
        /// when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent);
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

    public sealed class GameObject : Object
    {
        #region Fields
        [NonSerialized] internal List<Component> mComponents = new List<Component>();
        [NonSerialized] internal bool mActiveSelf = true;
        [NonSerialized] internal Transform mTransform;
        #endregion

        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            // A new GameObject gets a RectTransform here, while in Unity a GameObject made with
            // this constructor gets a plain Transform.
            mTransform = new RectTransform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            Engine.Register(this);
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

        public T[] GetComponents<T>()
        {
            return mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> result = new List<T>();
            CollectInChildren(this, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, List<T> result)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.mTransform.mChildren.ToList())
            {
                CollectInChildren(child.gameObject, result);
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
        #endregion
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

        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }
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

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutine(this, routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopAllCoroutines(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = typeof(T).Name;
            return instance;
        }
    }
}
