// Stand-in for Unity's UnityEvents: the editor's persistent (serialized) wiring.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void AddPersistentListener(Object target, string method)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = method });
        }

        public void AddPersistentListener(Object target, string method, object argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = method, argument = argument, hasArgument = true });
        }

        protected void InvokePersistent(object arg, bool hasArg)
        {
            foreach (PersistentCall c in m_PersistentCalls.ToArray())
            {
                if (!c.target)
                    continue;
                bool one = c.hasArgument || hasArg;
                MethodInfo m = null;
                for (Type t = c.target.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == c.methodName && x.GetParameters().Length < 2)
                        .OrderBy(x => (x.GetParameters().Length == 1) != one).FirstOrDefault();
                if (m == null)
                    throw new MissingMethodException(c.target.GetType().Name, c.methodName);
                m.Invoke(c.target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { c.hasArgument ? c.argument : arg }, null);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Runs only the persistent calls, in the order they were added; Unity's UnityEvent also
        /// runs runtime listeners added with AddListener, which this stub cannot hold.
        /// </summary>
        public void Invoke()
        {
            InvokePersistent(null, false);
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, true);
        }
    }
}
