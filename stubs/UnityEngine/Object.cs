// Stand-in for UnityEngine's Object, ScriptableObject, Debug, Application and the attributes the code
// uses (the engine can't be had here): Unity null semantics, Instantiate copying a hierarchy, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of every engine object. A destroyed object compares equal to null and tests false.</summary>
    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;
        private string m_Name = "";

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        /// <summary>
        /// Unlike Unity, whose instance ids are unique among live objects, this id is a runtime
        /// hash code, so two objects may share it.
        /// </summary>
        public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        internal virtual bool IsAlive => !m_Destroyed;

        private static bool IsNull(Object o) => o is null || !o.IsAlive;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);

        public override int GetHashCode() => GetInstanceID();

        public override string ToString() => $"{name} ({GetType().FullName})";

        #region Instantiate

        public static Object Instantiate(Object original) => CloneObject(original, null);

        public static Object Instantiate(Object original, Transform parent) => CloneObject(original, parent);

        /// <summary>
        /// The instantiateInWorldSpace flag is ignored here. Unity uses it to choose between
        /// keeping the world pose and taking the pose relative to the parent.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneObject(original, parent);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var clone = CloneObject(original, null);
            if (clone is GameObject go) { go.transform.position = position; go.transform.rotation = rotation; }
            else if (clone is Component c) { c.transform.position = position; c.transform.rotation = rotation; }
            return clone;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)CloneObject(original, parent);

        /// <summary>
        /// worldPositionStays is ignored in this stub. Unity uses it to keep the clone's world
        /// position under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)CloneObject(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);

        private static Object CloneObject(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.CloneHierarchy(go, parent, out _);
            if (original is Component component)
            {
                var cloneGo = GameObject.CloneHierarchy(component.gameObject, parent, out var map);
                return map[component];
            }
            var copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Copy of a non-scene object (material, sprite, scriptable object ...).</summary>
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_Destroyed = false;
            RemapFields(copy, new Dictionary<Object, Object>());
            return copy;
        }

        /// <summary>
        /// Gives a cloned object its own copies of lists and arrays and points references to objects
        /// of the copied hierarchy at their copies. Fields marked [NonSerialized] are left alone.
        /// </summary>
        internal static void RemapFields(object target, Dictionary<Object, Object> map)
        {
            for (var t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized] marks the engine's own bookkeeping fields
                    if ((field.Attributes & FieldAttributes.NotSerialized) != 0 || field.FieldType.IsPrimitive || field.FieldType == typeof(string)) continue;
#pragma warning restore SYSLIB0050
                    var value = field.GetValue(target);
                    var cloned = CloneValue(value, map);
                    if (!ReferenceEquals(value, cloned)) field.SetValue(target, cloned);
                }
            }
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Events.UnityEventBase ev:
                    return ev.CloneForInstantiate();
                case Array array:
                {
                    var copy = (Array)array.Clone();
                    if (!array.GetType().GetElementType().IsPrimitive)
                        for (var i = 0; i < copy.Length; i++) copy.SetValue(CloneValue(copy.GetValue(i), map), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, map));
                    return copy;
                }
                default:
                    return value;
            }
        }

        #endregion

        #region Destroy

        /// <summary>As in the engine, the object stays until the end of the frame (<see cref="EngineLoop.RunFrame"/>).</summary>
        public static void Destroy(Object obj) => EngineLoop.DestroyAtFrameEnd(obj);

        /// <summary>
        /// The delay t is ignored, so the object goes at the end of the current frame, whereas
        /// Unity waits t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t) => EngineLoop.DestroyAtFrameEnd(obj);

        public static void DestroyImmediate(Object obj) => DestroyObject(obj);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyObject(obj);

        private static void DestroyObject(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    go.DestroyHierarchy();
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    component.gameObject.RemoveComponent(component);
                    break;
                default:
                    obj.OnDestroyAsset();
                    obj.m_Destroyed = true;
                    break;
            }
        }

        internal virtual void OnDestroyAsset() { }

        #endregion

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_SceneName = SceneManagement.SceneManager.DontDestroyOnLoadSceneName;
        }

        /// <summary>The first enabled component (or object) of type <typeparamref name="T"/> on an active scene object.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T self) return self;
                foreach (var c in go.m_Components)
                    if (c is T t && c.IsAlive && (c is not Behaviour b || b.enabled)) return t;
            }
            return null;
        }
    }

    public class ScriptableObject : Object { }

    /// <summary>Writes log lines to stdout.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        private static string s_PersistentDataPath;

        /// <summary>Folder for saved data. The host may set it; by default a folder under the system temp dir.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity derives this folder per platform from the company and product names and
                // offers no setter. This stub defaults to a temp folder and lets the host replace
                // it.
                s_PersistentDataPath ??= Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }

        /// <summary>
        /// This is always true here, whereas Unity reports false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    /// <summary>Components named here are added with the component that carries the attribute.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }
}
