// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with persistent (Inspector) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// One call wired in the Inspector: a method on a UnityEngine.Object, called either with the
    /// event's own arguments (dynamic) or with one static argument. Instantiate remaps Target and an
    /// Object Argument into the clone.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object Target;
        public MethodInfo Method;
        public object Argument;
        public bool HasStaticArgument;

        public PersistentCall()
        {
        }

        public PersistentCall(Object target, MethodInfo method)
        {
            Target = target;
            Method = method;
        }

        public PersistentCall(Object target, MethodInfo method, object argument)
        {
            Target = target;
            Method = method;
            Argument = argument;
            HasStaticArgument = true;
        }

        internal void Invoke(object[] eventArgs)
        {
            // A destroyed target is skipped, as Unity does.
            if (Target == null || Method == null)
            {
                return;
            }
            object[] args;
            int count = Method.GetParameters().Length;
            if (count == 0)
            {
                args = null;
            }
            else if (HasStaticArgument)
            {
                args = new object[] { Argument };
            }
            else
            {
                args = eventArgs;
            }
            try
            {
                Method.Invoke(Target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> m_Calls = new List<Delegate>();

        private List<Delegate> Calls
        {
            get
            {
                if (m_Calls == null)
                {
                    m_Calls = new List<Delegate>();
                }
                return m_Calls;
            }
        }

        private List<PersistentCall> Persistent
        {
            get
            {
                if (m_PersistentCalls == null)
                {
                    m_PersistentCalls = new List<PersistentCall>();
                }
                return m_PersistentCalls;
            }
        }

        #region Runtime listeners
        protected void AddCall(Delegate call)
        {
            if (call != null)
            {
                Calls.Add(call);
            }
        }

        protected void RemoveCall(Delegate call)
        {
            if (call == null)
            {
                return;
            }
            // Unity removes every runtime listener with the same target and method.
            Calls.RemoveAll(d => Equals(d.Target, call.Target) && d.Method == call.Method);
        }

        /// <summary>
        /// Removes the runtime listeners; the persistent (Inspector) ones stay, as in Unity.
        /// </summary>
        public void RemoveAllListeners()
        {
            Calls.Clear();
        }
        #endregion

        #region Persistent listeners
        private static Object CheckTarget(Delegate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }
            Object target = call.Target as Object;
            if (ReferenceEquals(target, null))
            {
                throw new ArgumentException("A persistent listener must be a method of a UnityEngine.Object (got " + call.Method.DeclaringType + "." + call.Method.Name + ")");
            }
            return target;
        }

        /// <summary>
        /// Wires a method without argument, as the Inspector does (called whatever the event's arguments).
        /// </summary>
        public void AddPersistentListener(UnityAction call)
        {
            Persistent.Add(new PersistentCall(CheckTarget(call), call.Method));
        }

        /// <summary>
        /// Wires a method with one static argument set in the Inspector (int, float, string, bool or an Object).
        /// </summary>
        public void AddPersistentListener<TArg>(UnityAction<TArg> call, TArg argument)
        {
            Persistent.Add(new PersistentCall(CheckTarget(call), call.Method, argument));
        }

        protected void AddPersistentDynamic(Delegate call)
        {
            Persistent.Add(new PersistentCall(CheckTarget(call), call.Method));
        }
        #endregion

        /// <summary>
        /// Calls the persistent listeners, then the runtime ones. Both lists are taken before the
        /// first call, as Unity does, so a listener that removes listeners does not stop the others
        /// of this invocation. An exception thrown by a listener propagates to the caller (unwrapped).
        /// </summary>
        protected void InvokeAll(object[] args)
        {
            Delegate[] runtime = Calls.ToArray();
            foreach (PersistentCall call in Persistent.ToArray())
            {
                call.Invoke(args);
            }
            foreach (Delegate call in runtime)
            {
                // A listener on a destroyed object is skipped, as Unity does.
                if (call.Target is Object owner && owner == null)
                {
                    continue;
                }
                try
                {
                    call.DynamicInvoke(args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            InvokeAll(null);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        /// <summary>Wires a method that receives the event's argument (a "dynamic" call in the Inspector).</summary>
        public void AddPersistentListener(UnityAction<T0> call)
        {
            AddPersistentDynamic(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 });
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            InvokeAll(new object[] { arg0, arg1 });
        }
    }
}
