// Stand-in for UnityEngine's GameObject, Component, Behaviour, Transform and RectTransform (the engine
// can't be had here): a real hierarchy with components, activation, lookups by type and by path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] internal string m_SceneName;
        private bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool isAsset, Type[] components)
        {
            this.name = name;
            m_IsAsset = isAsset;
            var transformType = components?.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_Transform = (Transform)Activator.CreateInstance(transformType);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!isAsset)
            {
                m_SceneName = SceneManager.GetActiveScene().name;
                EngineLoop.Register(this);
            }
            foreach (var type in components ?? Type.EmptyTypes)
                if (type != transformType) AddComponent(type);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => IsAlive && m_ActiveSelf && (m_Transform.m_Parent is null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        public Scene scene => new Scene(transform.root.gameObject.m_SceneName ?? "");

        /// <summary>Activates or deactivates the object, running OnEnable/OnDisable (and a first Awake) below it.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineLoop.RefreshHierarchy(this);
        }

        #region Components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType is null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent: '{componentType}' is not a concrete Component type.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType.IsInstanceOfType(m_Transform) ? null : ReplaceTransform(componentType);
            foreach (var require in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (var required in new[] { require.m_Type0, require.m_Type1 })
                    if (required != null && GetComponent(required) == null) AddComponent(required);

            var component = (Component)Activator.CreateInstance(componentType);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour mb) EngineLoop.RefreshBehaviour(mb);
            return component;
        }

        private Transform ReplaceTransform(Type transformType)
        {
            var old = m_Transform;
            var replacement = (Transform)Activator.CreateInstance(transformType);
            replacement.m_GameObject = this;
            replacement.CopyPlacementFrom(old);
            replacement.m_Parent = old.m_Parent;
            old.m_Parent?.m_Children.Insert(old.m_Parent.m_Children.IndexOf(old), replacement);
            old.m_Parent?.m_Children.Remove(old);
            replacement.m_Children.AddRange(old.m_Children);
            foreach (var child in replacement.m_Children) child.m_Parent = replacement;
            old.m_Children.Clear();
            old.m_Destroyed = true;
            m_Components[0] = replacement;
            m_Transform = replacement;
            return replacement;
        }

        internal void RemoveComponent(Component component)
        {
            if (!m_Components.Contains(component)) return;
            if (component is MonoBehaviour mb) EngineLoop.DestroyBehaviour(mb);
            m_Components.Remove(component);
            component.m_Destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t && c.IsAlive) return t;
            return default;
        }

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && c.IsAlive);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_Components.Where(c => c.IsAlive).OfType<T>().ToArray();

        public Component[] GetComponents(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && c.IsAlive).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Descendants(includeInactive))
            {
                var c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            foreach (var go in Descendants(includeInactive))
            {
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Descendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t is not null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (var t = m_Transform; t is not null; t = t.m_Parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        /// <summary>This object and every object below it, depth first in sibling order.</summary>
        internal IEnumerable<GameObject> Descendants(bool includeInactive)
        {
            if (!IsAlive || (!includeInactive && !activeInHierarchy)) yield break;
            yield return this;
            foreach (var child in m_Transform.m_Children.ToArray())
                foreach (var go in child.gameObject.Descendants(includeInactive))
                    yield return go;
        }

        #endregion

        /// <summary>
        /// Finds an active object by name, or by a path from a scene root when the name holds '/'.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!name.Contains('/'))
                return EngineLoop.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);

            var path = name.TrimStart('/');
            var slash = path.IndexOf('/');
            var rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (var root in EngineLoop.SceneObjects().Where(go => go.m_Transform.m_Parent is null && go.name == rootName))
            {
                var found = slash < 0 ? root.m_Transform : root.m_Transform.Find(path.Substring(slash + 1));
                if (found is not null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        #region Copy and destroy

        /// <summary>Copies the hierarchy under <paramref name="original"/> with its components.</summary>
        internal static GameObject CloneHierarchy(GameObject original, Transform parent, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var clone = CopyNode(original, map);
            clone.name = original.name + "(Clone)";
            foreach (var copy in map.Values)
                if (copy is Component component) RemapFields(component, map);
            clone.m_Transform.SetParentInternal(parent);
            clone.m_SceneName = parent is null ? SceneManager.GetActiveScene().name : null;
            foreach (var go in clone.Descendants(true)) EngineLoop.Register(go);
            EngineLoop.RefreshHierarchy(clone);
            return clone;
        }

        private static GameObject CopyNode(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(true);
            go.name = source.name;
            go.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = go;
            foreach (var c in source.m_Components)
            {
                if (!c.IsAlive) continue;
                var copy = c.ShallowCopy();
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            go.m_Transform = (Transform)go.m_Components[0];
            foreach (var child in source.m_Transform.m_Children)
            {
                if (!child.IsAlive) continue;
                var childCopy = CopyNode(child.gameObject, map);
                childCopy.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        /// <summary>A GameObject made for a copy: not registered yet and without a transform.</summary>
        private GameObject(bool forCopy) { }

        internal void DestroyHierarchy()
        {
            foreach (var go in Descendants(true).Reverse().ToList())
            {
                foreach (var c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb) EngineLoop.DestroyBehaviour(mb);
                foreach (var c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
                EngineLoop.Unregister(go);
            }
            m_Transform.m_Parent?.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
        }

        #endregion
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get => m_GameObject?.name;
            set { if (m_GameObject is not null) m_GameObject.name = value; }
        }

        internal override bool IsAlive => !m_Destroyed && m_GameObject is not null && !m_GameObject.m_Destroyed;

        internal Component ShallowCopy()
        {
            var copy = (Component)MemberwiseClone();
            copy.ResetAfterClone();
            return copy;
        }

        /// <summary>Clears the engine state a copy must not share with its original.</summary>
        internal virtual void ResetAfterClone() { m_Destroyed = false; }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();

        public Component[] GetComponents(Type type) => m_GameObject.GetComponents(type);

        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type, bool includeInactive = false) => m_GameObject.GetComponentInChildren(type, includeInactive);

        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) EngineLoop.RefreshBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && IsAlive && gameObject.activeInHierarchy;
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    /// <summary>Place of an object and its links to parent and children. Positions are plain values.</summary>
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> m_Children = new List<Transform>();

        /// <summary>
        /// In this stub, position and localPosition are two separate stored values. Setting one
        /// leaves the other unchanged, and moving a parent moves no child. In Unity, position is
        /// derived from localPosition through the parent chain.
        /// </summary>
        public Vector3 position { get; set; }

        public Vector3 localPosition { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// In this stub, the euler angle properties are stored apart from rotation and
        /// localRotation and never update them. In Unity, each form is computed from the other.
        /// </summary>
        public Vector3 eulerAngles { get; set; }

        public Vector3 localEulerAngles { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// This stub returns localScale alone and ignores every parent's scale, where Unity
        /// multiplies the scales down the hierarchy.
        /// </summary>
        public Vector3 lossyScale => localScale;

        /// <summary>
        /// In this stub, forward, right and up are stored vectors that rotation never changes. In
        /// Unity, they are computed from rotation, and setting one of them turns the transform.
        /// </summary>
        public Vector3 forward { get; set; } = new Vector3(0, 0, 1);

        public Vector3 right { get; set; } = new Vector3(1, 0, 0);

        public Vector3 up { get; set; } = new Vector3(0, 1, 0);

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent is not null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        internal void CopyPlacementFrom(Transform other)
        {
            position = other.position;
            localPosition = other.localPosition;
            rotation = other.rotation;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        internal override void ResetAfterClone()
        {
            base.ResetAfterClone();
            m_Parent = null;
            m_Children = new List<Transform>();
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>
        /// This stub ignores worldPositionStays, so no local value is recomputed on a reparent. In
        /// Unity, true keeps the world placement by changing the local values.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            if (parent is not null && parent.IsChildOf(this))
            {
                Debug.LogError("SetParent: a transform cannot become a child of itself or of its children.");
                return;
            }
            SetParentInternal(parent);
            if (parent is null && gameObject.m_SceneName is null) gameObject.m_SceneName = SceneManager.GetActiveScene().name;
            EngineLoop.RefreshHierarchy(gameObject);
        }

        internal void SetParentInternal(Transform parent)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        /// <summary>Finds a child by name, or a descendant by a '/'-separated path, active or not.</summary>
        public Transform Find(string n)
        {
            if (n is null) return null;
            var current = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                current = current.m_Children.FirstOrDefault(c => c.IsAlive && c.name == part);
                if (current is null) return null;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t.m_Parent)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        private List<Transform> Siblings => m_Parent?.m_Children ?? EngineLoop.SceneObjects().Where(go => go.transform.m_Parent is null).Select(go => go.transform).ToList();

        public int GetSiblingIndex() => Siblings.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // In this stub, a transform without a parent keeps its place, so a root object is
            // never reordered. Unity reorders root objects within their scene.
            if (m_Parent is null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(Math.Clamp(index, 0, m_Parent.m_Children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>
        /// This stub ignores relativeTo and only adds to localEulerAngles, so rotation and
        /// localRotation stay as they were. In Unity, Rotate turns the rotation in the chosen
        /// space.
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => localEulerAngles += eulers;

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// In this stub, offsetMin, offsetMax and anchoredPosition are stored alone and are tied
        /// neither to sizeDelta nor to each other. In Unity, setting the offsets changes sizeDelta
        /// and anchoredPosition.
        /// </summary>
        public Vector2 offsetMin { get; set; }

        public Vector2 offsetMax { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        /// <summary>Size from sizeDelta, plus the parent's size for stretched anchors.</summary>
        public Rect rect
        {
            get
            {
                var parentSize = (parent as RectTransform)?.rect.size ?? Vector2.zero;
                var width = sizeDelta.x + (anchorMax.x - anchorMin.x) * parentSize.x;
                var height = sizeDelta.y + (anchorMax.y - anchorMin.y) * parentSize.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // For a null or too short array, this stub returns without a word, where Unity logs an
            // error.
            if (fourCornersArray is null || fourCornersArray.Length < 4) return;
            var r = rect;
            // The stub adds the local rect to position and ignores rotation, scale and parents.
            // Unity maps each corner through the full local-to-world transform.
            var p = position;
            fourCornersArray[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
            fourCornersArray[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
            fourCornersArray[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
            fourCornersArray[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
