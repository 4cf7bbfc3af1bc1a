// Stand-in for UnityEngine's MonoBehaviour, coroutines, yield instructions, AsyncOperation and Time (the
// engine can't be had here), plus EngineLoop: the frame loop the game stand-in drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates MonoBehaviour's lifecycle, coroutines and Time on a frame loop that the host drives
    /// by calling EngineLoop.RunFrame. Each call advances time by a fixed step, sends Start, Update
    /// and LateUpdate through reflection, ticks pending async operations and coroutines, and then
    /// destroys what is pending. A coroutine keeps a stack of the enumerators it has yielded into
    /// and halts at each wait, recording what must hold before it resumes. The loop sees only
    /// registered game objects, and RefreshHierarchy and RefreshBehaviour send Awake, OnEnable and
    /// OnDisable as active states change.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_EnableCalled;
        [NonSerialized] internal bool m_Started;

        internal override void ResetAfterClone()
        {
            base.ResetAfterClone();
            m_Awoken = m_EnableCalled = m_Started = false;
        }

        /// <summary>Starts a coroutine: it runs to its first yield at once and then once a frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null) throw new NullReferenceException("routine is null");
            if (!IsAlive || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineLoop.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null && routine.m_Owner == this) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(c => c.m_Owner == this && c.m_Routine == routine);

        public void StopAllCoroutines() => EngineLoop.StopCoroutines(c => c.m_Owner == this);

    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        private enum WaitKind { NextFrame, EndOfFrame, Condition }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        private WaitKind m_Kind;
        private Func<bool> m_Until;
        internal int m_LastStepFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame => m_Kind == WaitKind.EndOfFrame;

        internal bool CanResume => m_Kind switch
        {
            WaitKind.Condition => m_Until(),
            _ => true
        };

        internal void Stop() => m_Done = true;

        /// <summary>Runs the routine (and the enumerators it yields) up to its next wait.</summary>
        internal void Step()
        {
            m_LastStepFrame = Time.frameCount;
            while (!m_Done)
            {
                if (m_Stack.Count == 0)
                {
                    m_Done = true;
                    return;
                }
                var top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForEndOfFrame:
                        m_Kind = WaitKind.EndOfFrame;
                        return;
                    case WaitForSeconds wait:
                        // A small margin keeps float sums of frame steps from adding a frame.
                        var until = Time.time + wait.m_Seconds - 1e-4f;
                        m_Kind = WaitKind.Condition;
                        m_Until = () => Time.time >= until;
                        return;
                    case Coroutine other:
                        m_Kind = WaitKind.Condition;
                        m_Until = () => other.m_Done;
                        return;
                    case AsyncOperation operation:
                        m_Kind = WaitKind.Condition;
                        m_Until = () => operation.isDone;
                        return;
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    default:
                        m_Kind = WaitKind.NextFrame;
                        return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Waits while <see cref="keepWaiting"/> is true, checked once a frame.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    /// <summary>An operation the frame loop advances; done when its step reports so.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private readonly Func<bool> m_Step;

        public AsyncOperation() { }

        /// <summary>Starts an operation whose step (<paramref name="step"/>, or <see cref="Advance"/>) runs once a frame until it returns true.</summary>
        internal AsyncOperation(Func<bool> step)
        {
            m_Step = step;
            EngineLoop.AddOperation(this);
        }

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        private protected virtual bool Advance() => m_Step is null || m_Step();

        internal bool Tick()
        {
            if (isDone) return true;
            if (!Advance()) return false;
            isDone = true;
            progress = 1f;
            return true;
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Func<bool> step) : base(step) { }

        public ResourceRequest() { }

        /// <summary>
        /// In this stub asset is always null unless a subclass overrides GetResult, unlike Unity,
        /// where it gives the loaded asset.
        /// </summary>
        public Object asset => GetResult();

        protected virtual Object GetResult() => null;
    }

    public static class Time
    {
        /// <summary>Length of one frame of <see cref="EngineLoop.RunFrame"/>, in seconds.</summary>
        public const float FrameStep = 1f / 60f;

        public static float time { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// In this stub deltaTime is a fixed sixtieth of a second times timeScale, unlike Unity,
        /// which measures the real length of the last frame.
        /// </summary>
        public static float deltaTime => FrameStep * timeScale;

        public static float unscaledDeltaTime => FrameStep;

        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// The frame loop of the stand-in engine. The host calls <see cref="RunFrame"/> once a frame; it
    /// keeps every live scene object for lookups and lifecycle messages.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly HashSet<GameObject> s_ObjectSet = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<Object> s_DestroyAtFrameEnd = new List<Object>();

        /// <summary>
        /// Runs one frame: advances <see cref="Time"/>, calls Start on behaviours not yet started,
        /// Update and LateUpdate on active and enabled ones, then advances pending async operations
        /// and coroutines (end-of-frame waits last) and destroys what was given to Destroy.
        /// </summary>
        public static void RunFrame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            Time.unscaledTime += Time.unscaledDeltaTime;

            var behaviours = Behaviours();
            foreach (var mb in behaviours)
            {
                if (mb.m_Started || !mb.m_EnableCalled || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                InvokeMessage(mb, "Start");
            }
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var mb in behaviours)
                    if (mb.m_Started && mb.isActiveAndEnabled) InvokeMessage(mb, message);

            foreach (var operation in s_Operations.ToArray())
                if (operation.Tick()) s_Operations.Remove(operation);

            // Coroutines resume here after LateUpdate, unlike Unity, which resumes those waiting
            // on null or WaitForSeconds after Update and before LateUpdate.
            StepCoroutines(false);
            StepCoroutines(true);
            s_Coroutines.RemoveAll(c => c.m_Done);
            DestroyPending();
        }

        internal static void DestroyAtFrameEnd(Object obj) => s_DestroyAtFrameEnd.Add(obj);

        /// <summary>Destroys what was given to Destroy, as the engine does when a frame ends.</summary>
        public static void DestroyPending()
        {
            var destroyed = s_DestroyAtFrameEnd.ToArray();
            s_DestroyAtFrameEnd.Clear();
            foreach (var obj in destroyed)
                Object.DestroyImmediate(obj);
        }

        /// <summary>Drops every scene object, coroutine, pending operation and loaded bundle and restarts time.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray())
            {
                go.m_Destroyed = true;
                foreach (var c in go.m_Components) c.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_ObjectSet.Clear();
            s_Coroutines.Clear();
            s_Operations.Clear();
            s_DestroyAtFrameEnd.Clear();
            AssetBundle.UnloadAllAssetBundles(true);
            SceneManagement.SceneManager.ResetScenes();
            Time.time = Time.unscaledTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            foreach (var coroutine in s_Coroutines.ToArray())
            {
                if (coroutine.m_Done || coroutine.m_LastStepFrame == Time.frameCount && !endOfFrame) continue;
                if (coroutine.WaitsForEndOfFrame != endOfFrame) continue;
                if (!coroutine.m_Owner.IsAlive || !coroutine.m_Owner.gameObject.activeInHierarchy)
                {
                    coroutine.Stop();
                    continue;
                }
                if (coroutine.CanResume) coroutine.Step();
            }
        }

        internal static List<GameObject> SceneObjects() => s_Objects.ToList();

        private static List<MonoBehaviour> Behaviours() => s_Objects.SelectMany(go => go.m_Components.OfType<MonoBehaviour>()).ToList();

        internal static void Register(GameObject go)
        {
            if (!go.m_IsAsset && s_ObjectSet.Add(go)) s_Objects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            if (s_ObjectSet.Remove(go)) s_Objects.Remove(go);
        }

        internal static void AddCoroutine(Coroutine coroutine) => s_Coroutines.Add(coroutine);

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var coroutine in s_Coroutines)
                if (match(coroutine)) coroutine.Stop();
        }

        internal static void AddOperation(AsyncOperation operation) => s_Operations.Add(operation);

        /// <summary>Brings every behaviour under <paramref name="root"/> in line with its active state.</summary>
        internal static void RefreshHierarchy(GameObject root)
        {
            if (!root.IsAlive || !s_ObjectSet.Contains(root)) return;
            foreach (var go in root.Descendants(true).ToList())
                foreach (var mb in go.m_Components.OfType<MonoBehaviour>().ToList())
                    RefreshBehaviour(mb);
        }

        /// <summary>
        /// Calls Awake the first time the behaviour's object is active, then OnEnable or OnDisable when
        /// its active-and-enabled state changed. Deactivating the object stops its coroutines.
        /// </summary>
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (!mb.IsAlive || !s_ObjectSet.Contains(mb.gameObject)) return;
            if (!mb.gameObject.activeInHierarchy) StopCoroutines(c => c.m_Owner == mb);
            else if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                InvokeMessage(mb, "Awake");
                if (!mb.IsAlive) return;
            }
            var wanted = mb.enabled && mb.gameObject.activeInHierarchy;
            if (wanted && !mb.m_EnableCalled)
            {
                mb.m_EnableCalled = true;
                InvokeMessage(mb, "OnEnable");
            }
            else if (!wanted && mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                InvokeMessage(mb, "OnDisable");
            }
        }

        internal static void DestroyBehaviour(MonoBehaviour mb)
        {
            StopCoroutines(c => c.m_Owner == mb);
            if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                InvokeMessage(mb, "OnDisable");
            }
            if (mb.m_Awoken) InvokeMessage(mb, "OnDestroy");
        }

        /// <summary>Calls a parameterless message method (any access level) the way the engine does; exceptions are logged.</summary>
        internal static void InvokeMessage(object target, string message)
        {
            var type = target.GetType();
            if (!s_Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method is null && t is not null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_Messages[(type, message)] = method;
            }
            if (method is null) return;
            try
            {
                var result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb && message == "Start") mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }
}
