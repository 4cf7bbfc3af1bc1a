// Stand-in for UnityEngine.Events (the engine can't be had here): UnityEvent with runtime listeners and
// named persistent listeners (the names a scene would serialize), which a host sets by hand.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        private List<(Object target, string methodName)> m_PersistentCalls = new List<(Object, string)>();

        public int GetPersistentEventCount() => m_PersistentCalls.Count;

        public string GetPersistentMethodName(int index) => m_PersistentCalls[index].methodName;

        /// <summary>Adds a persistent listener as a scene file would hold it: a target and a method name, invoked by reflection.</summary>
        public void AddPersistentListener(Object target, string methodName) => m_PersistentCalls.Add((target, methodName));

        public abstract void RemoveAllListeners();

        protected void InvokePersistent(object[] args)
        {
            foreach (var (target, methodName) in m_PersistentCalls.ToArray())
            {
                if (!target) continue;
                var method = target.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (method is null) continue;
                method.Invoke(target, method.GetParameters().Length == args.Length ? args : Array.Empty<object>());
            }
        }

        /// <summary>The copy an Instantiate makes: persistent listeners kept, runtime listeners dropped.</summary>
        internal UnityEventBase CloneForInstantiate()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.ResetRuntimeListeners();
            copy.m_PersistentCalls = new List<(Object, string)>(m_PersistentCalls);
            return copy;
        }

        private protected abstract void ResetRuntimeListeners();
    }

    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);

        public void RemoveListener(UnityAction call) => m_Calls.Remove(call);

        public override void RemoveAllListeners() => m_Calls.Clear();

        /// <summary>Calls the persistent listeners, then the runtime ones, in the order added.</summary>
        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (var call in m_Calls.ToArray()) call();
        }

        private protected override void ResetRuntimeListeners() => m_Calls = new List<UnityAction>();
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);

        public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);

        public override void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in m_Calls.ToArray()) call(arg0);
        }

        private protected override void ResetRuntimeListeners() => m_Calls = new List<UnityAction<T0>>();
    }
}
