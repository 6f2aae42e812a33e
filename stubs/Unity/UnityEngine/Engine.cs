// Stand-in for Unity's player loop: Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy,
// coroutines and their yield instructions, Destroy at the end of the frame, and Instantiate, which
// clones a hierarchy with its serialized fields and remaps the references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        #region Fields
        private static readonly List<GameObject> sGameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> sToDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> sMessages = new Dictionary<(Type, string), MethodInfo>();
        private const BindingFlags INSTANCE = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        #endregion

        #region Frame
        /// <summary>
        /// Runs one frame: Start for new behaviours, Update, coroutines, LateUpdate, then destroys.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);

            foreach (MonoBehaviour b in sBehaviours.ToList())
            {
                if (!b.mStarted && b.mAwoken && b.isActiveAndEnabled)
                {
                    b.mStarted = true;
                    object result = CallMessage(b, "Start");
                    if (result is IEnumerator routine)
                    {
                        StartCoroutine(b, routine);
                    }
                }
            }
            // Unity calls FixedUpdate at a fixed timestep before Update, but this frame never
            // sends FixedUpdate.
            foreach (MonoBehaviour b in sBehaviours.ToList())
            {
                if (b.mStarted && b.isActiveAndEnabled)
                {
                    CallMessage(b, "Update");
                }
            }
            foreach (Coroutine c in sCoroutines.ToList())
            {
                if (!c.mDone && c.IsReady())
                {
                    Step(c);
                }
            }
            sCoroutines.RemoveAll(c => c.mDone);
            foreach (MonoBehaviour b in sBehaviours.ToList())
            {
                if (b.mStarted && b.isActiveAndEnabled)
                {
                    CallMessage(b, "LateUpdate");
                }
            }

            foreach (KeyValuePair<Object, float> pair in sToDestroy.ToList())
            {
                if (pair.Value <= Time.time)
                {
                    sToDestroy.Remove(pair);
                    DestroyNow(pair.Key);
                }
            }
            Input.EndFrame();
        }

        /// <summary>
        /// Sends OnApplicationQuit to every behaviour, as Unity does when the player stops.
        /// </summary>
        public static void Quit()
        {
            // Only OnApplicationQuit is sent here. When Unity quits, it then sends OnDisable and
            // OnDestroy as the scene is torn down; in this stub that happens only through Reset.
            foreach (MonoBehaviour b in sBehaviours.ToList())
            {
                CallMessage(b, "OnApplicationQuit");
            }
        }

        /// <summary>
        /// Unloads the scene: destroys every root object but those kept (as DontDestroyOnLoad keeps
        /// them across scene loads) and forgets pending work, so that a new scene can be built.
        /// </summary>
        public static void Reset(params GameObject[] keep)
        {
            foreach (GameObject go in sGameObjects.ToList())
            {
                if (go.transform.parent == null && !keep.Contains(go))
                {
                    DestroyNow(go);
                }
            }
            sCoroutines.RemoveAll(c => c.mOwner.mDestroyed);
            sToDestroy.Clear();
        }
        #endregion

        #region Registry
        internal static void Register(GameObject go)
        {
            sGameObjects.Add(go);
        }

        public static IEnumerable<GameObject> AllGameObjects()
        {
            return sGameObjects.Where(g => !g.mDestroyed).ToList();
        }

        public static IEnumerable<Component> AllComponents()
        {
            return sGameObjects.Where(g => !g.mDestroyed).SelectMany(g => g.mComponents).Where(c => !c.mDestroyed).ToList();
        }

        internal static void OnComponentAdded(Component component)
        {
            if (component is MonoBehaviour b)
            {
                sBehaviours.Add(b);
                if (component.gameObject.activeInHierarchy)
                {
                    Awaken(b);
                }
            }
        }
        #endregion

        #region Lifecycle
        private static void Awaken(MonoBehaviour b)
        {
            if (!b.mAwoken)
            {
                b.mAwoken = true;
                CallMessage(b, "Awake");
            }
            if (b.mEnabled && !b.mOnEnableCalled && b.isActiveAndEnabled)
            {
                b.mOnEnableCalled = true;
                CallMessage(b, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour b)
        {
            if (b.mOnEnableCalled)
            {
                b.mOnEnableCalled = false;
                CallMessage(b, "OnDisable");
            }
        }

        internal static void PropagateActivation(GameObject go, bool active)
        {
            foreach (Component c in go.mComponents.ToList())
            {
                if (c.mDestroyed || !(c is MonoBehaviour b))
                {
                    continue;
                }
                if (active)
                {
                    if (go.activeInHierarchy)
                    {
                        Awaken(b);
                    }
                }
                else if (!go.activeInHierarchy)
                {
                    StopAllCoroutines(b);
                    Disable(b);
                }
            }
            foreach (Transform child in go.transform.mChildren.ToList())
            {
                if (child.gameObject.mActiveSelf && go.activeInHierarchy == active)
                {
                    PropagateActivation(child.gameObject, active);
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.mEnabled)
            {
                Awaken(b);
            }
            else
            {
                Disable(b);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null) && !obj.mDestroyed)
            {
                sToDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.mDestroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                DestroyHierarchy(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.mComponents.Remove(c);
            }
            else if (!(obj is Component))
            {
                obj.mDestroyed = true;
            }
        }

        private static void DestroyHierarchy(GameObject go)
        {
            foreach (Component c in go.mComponents.ToList())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go.transform.mChildren.ToList())
            {
                DestroyHierarchy(child.gameObject);
            }
            go.mDestroyed = true;
            sGameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.mDestroyed)
            {
                return;
            }
            if (c is MonoBehaviour b)
            {
                StopAllCoroutines(b);
                Disable(b);
                if (b.mAwoken)
                {
                    CallMessage(b, "OnDestroy");
                }
                sBehaviours.Remove(b);
            }
            c.mDestroyed = true;
        }

        /// <summary>
        /// Calls a message method (private or public, found on the most derived type) and logs what
        /// it throws, as Unity does.
        /// </summary>
        public static object CallMessage(Component target, string methodName)
        {
            MethodInfo method = FindMessage(target.GetType(), methodName);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string methodName)
        {
            if (sMessages.TryGetValue((type, methodName), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethod(methodName, INSTANCE | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            sMessages[(type, methodName)] = found;
            return found;
        }

        public static void Report(Exception e)
        {
            Debug.LogException(e);
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            Step(coroutine);
            if (!coroutine.mDone)
            {
                sCoroutines.Add(coroutine);
            }
            return coroutine;
        }

        /// <summary>
        /// Runs the coroutine until its next wait. A nested IEnumerator runs in place, as a
        /// coroutine started and yielded would.
        /// </summary>
        private static void Step(Coroutine c)
        {
            while (!c.mDone)
            {
                IEnumerator top = c.mStack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    c.mDone = true;
                    return;
                }
                if (!moved)
                {
                    c.mStack.Pop();
                    if (c.mStack.Count == 0)
                    {
                        c.mDone = true;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.mStack.Push(nested);
                    continue;
                }
                c.Wait(current);
                return;
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.mOwner == owner)
            {
                routine.mDone = true;
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in sCoroutines.Where(c => c.mOwner == owner))
            {
                c.mDone = true;
            }
        }

        /// <summary>
        /// Whether a coroutine of the behaviour still runs, such as a request waiting for its answer.
        /// </summary>
        public static bool Runs(MonoBehaviour owner)
        {
            return sCoroutines.Any(c => c.mOwner == owner && !c.mDone);
        }
        #endregion

        #region Instantiate
        /// <summary>
        /// Clones a GameObject (or the GameObject of a component) with its children and components.
        /// Serialized fields are copied; references to objects inside the clone point to the clone's
        /// objects. The clone wakes as a new object would.
        /// </summary>
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is ScriptableObject so)
            {
                Object copy = (Object)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), true);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original is GameObject g ? g : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> originals = new List<Component>();
            GameObject root = CreateClone(source, map, originals);
            root.name = source.name + "(Clone)";

            foreach (Component c in originals)
            {
                CopyFields(c, map[c], map, false);
            }
            if (parent != null)
            {
                root.transform.mParent = parent;
                parent.mChildren.Add(root.transform);
            }
            foreach (Component c in originals)
            {
                if (map[c] is MonoBehaviour b)
                {
                    sBehaviours.Add(b);
                }
            }
            if (root.activeInHierarchy)
            {
                PropagateActivation(root, true);
            }
            return map[original];
        }

        private static GameObject CreateClone(GameObject source, Dictionary<Object, Object> map, List<Component> originals)
        {
            Transform t = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            GameObject go = new GameObject(t);
            go.name = source.name;
            go.tag = source.tag;
            go.mActiveSelf = source.mActiveSelf;
            map[source] = go;
            map[source.transform] = t;
            originals.Add(source.transform);
            foreach (Component c in source.mComponents)
            {
                if (c is Transform || c.mDestroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.mGameObject = go;
                go.mComponents.Add(copy);
                map[c] = copy;
                originals.Add(c);
            }
            foreach (Transform child in source.transform.mChildren)
            {
                GameObject childCopy = CreateClone(child.gameObject, map, originals);
                childCopy.transform.mParent = t;
                t.mChildren.Add(childCopy.transform);
            }
            return go;
        }

        private static bool IsStubType(Type type)
        {
            return type.Assembly == typeof(Engine).Assembly;
        }

        /// <summary>
        /// Unity serializes public fields and [SerializeField] ones; the stand-in's own classes keep
        /// their state in private fields, so all of theirs are copied but [NonSerialized] ones.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, bool all, int depth = 0)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(INSTANCE | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral)
                    {
                        continue;
                    }
                    bool serialized = all || IsStubType(t) || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                    if (!serialized)
                    {
                        continue;
                    }
                    if (CloneValue(f.GetValue(source), map, IsStubType(t), depth, out object value))
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        private static bool CloneValue(object value, Dictionary<Object, Object> map, bool stubOwned, int depth, out object result)
        {
            result = value;
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return true;
            }
            if (value is Object o)
            {
                result = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            Type type = value.GetType();
            if (type.IsValueType)
            {
                return true;
            }
            if (value is Delegate)
            {
                return false;
            }
            if (depth > 10)
            {
                return false;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (CloneValue(array.GetValue(i), map, stubOwned, depth + 1, out object item))
                    {
                        copy.SetValue(item, i);
                    }
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    CloneValue(element, map, stubOwned, depth + 1, out object item);
                    copy.Add(item);
                }
                result = copy;
                return true;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System"))
            {
                return stubOwned;
            }
            if (type.GetCustomAttribute<SerializableAttribute>() != null)
            {
                object copy = type.GetConstructor(INSTANCE, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, false, depth + 1);
                result = copy;
                return true;
            }
            // A reference the stand-in keeps (a MethodInfo of a persistent call, say) is shared.
            return stubOwned;
        }
        #endregion
    }

    #region Yield instructions
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> mPredicate;

        public WaitUntil(Func<bool> predicate)
        {
            mPredicate = predicate;
        }

        public override bool keepWaiting { get { return !mPredicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> mPredicate;

        public WaitWhile(Func<bool> predicate)
        {
            mPredicate = predicate;
        }

        public override bool keepWaiting { get { return mPredicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Here isDone is a virtual property that derived classes set, and nothing else is offered.
        /// Unity's AsyncOperation is driven by the engine and also has progress, priority,
        /// allowSceneActivation and a completed event.
        /// </summary>
        public virtual bool isDone { get; protected set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        #region Fields
        internal readonly MonoBehaviour mOwner;
        internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal bool mDone;
        private object mWaitingFor;
        private int mFrame;
        private float mResumeTime;
        #endregion

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mStack.Push(routine);
        }

        internal void Wait(object instruction)
        {
            mWaitingFor = instruction;
            mFrame = Time.frameCount;
            if (instruction is WaitForSeconds w)
            {
                mResumeTime = Time.time + w.mSeconds;
            }
        }

        /// <summary>
        /// Whether what the coroutine waits for is over; a plain yield waits for the next frame.
        /// </summary>
        internal bool IsReady()
        {
            if (Time.frameCount <= mFrame)
            {
                return false;
            }
            switch (mWaitingFor)
            {
                case WaitForSeconds _:
                    return Time.time >= mResumeTime;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.mDone;
                default:
                    return true;
            }
        }
    }
    #endregion
}
