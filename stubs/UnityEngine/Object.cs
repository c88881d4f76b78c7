// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform, ScriptableObject and the inspector
// attributes). Plain, but the engine's rules that the scripts rely on hold: a destroyed object
// equals null, Awake waits until its object is active in hierarchy, Instantiate clones as the
// engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null.
    /// </summary>
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Plain reference equality here, so a destroyed object's Equals(null) is false while ==
        /// gives true; Unity's Equals applies the same destroyed-equals-null rule as ==.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>
        /// Clones the original's whole object, keeping its local values under the given parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            return (T)Cloner.Clone(source, parent)[original];
        }

        public static void Destroy(Object obj) => PlayerLoop.Destroy(obj);

        public static T FindObjectOfType<T>() where T : Object => PlayerLoop.FindObjectOfType<T>();
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";

        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            PlayerLoop.Register(this);
            AddComponent<Transform>();
        }

        public Transform transform { get; internal set; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            if (activeInHierarchy)
                PlayerLoop.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds the components that the type requires first; a RectTransform replaces the
        /// Transform. The new component wakes at once when its object is active in hierarchy.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(require.type.IsInstanceOfType))
                    AddComponent(require.type);

            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            PlayerLoop.Register(component);
            if (component is Transform newTransform)
            {
                Transform old = transform;
                transform = newTransform;
                if (old != null)
                {
                    newTransform.Adopt(old);
                    components[components.IndexOf(old)] = newTransform;
                    return newTransform;
                }
            }
            components.Add(component);
            if (activeInHierarchy)
                PlayerLoop.Wake(this);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => Hierarchy().Where(x => x.activeInHierarchy).SelectMany(x => x.components.OfType<T>()).ToArray();

        /// <summary>
        /// This object and all below it, depth first.
        /// </summary>
        internal IEnumerable<GameObject> Hierarchy() => new[] { this }.Concat(transform.children.SelectMany(x => x.gameObject.Hierarchy()));
    }

    public class Component : Object
    {
        internal int order;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub: changing it calls nothing, whereas in Unity turning a
        /// behaviour off or on sends it OnDisable or OnEnable.
        /// </summary>
        public bool enabled = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    /// <summary>
    /// Position, rotation and scale, local to the parent. No matrix math: the world position is
    /// the parent's position plus the local one.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>
        /// The parent's rotation is not combined here, so world and local rotation are one value;
        /// in Unity rotation includes every parent's rotation.
        /// </summary>
        public Quaternion rotation
        {
            get => localRotation;
            set => localRotation = value;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
                position = world;
            if (gameObject.activeInHierarchy)
                PlayerLoop.Wake(gameObject);
        }

        internal void Adopt(Transform old)
        {
            localPosition = old.localPosition;
            localScale = old.localScale;
            localRotation = old.localRotation;
            parentTransform = old.parentTransform;
            if (parentTransform != null)
                parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform child in children)
                child.parentTransform = this;
            old.destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// Equal to the local position here, as no anchors or pivot are modelled; in Unity it is
        /// measured from the anchors' reference point to the pivot.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector3 anchoredPosition3D
        {
            get => localPosition;
            set => localPosition = value;
        }

        /// <summary>
        /// Always centred, as for a pivot of 0.5, and sized by sizeDelta alone; in Unity the pivot
        /// sets the offset and stretched anchors add to the size.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>
    /// Builds a clone of an object's hierarchy: new component instances, their serialized fields
    /// copied, and references into the original hierarchy pointed at the clone's matching objects.
    /// </summary>
    internal static class Cloner
    {
        internal static Dictionary<Object, Object> Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            PlayerLoop.building++;
            GameObject clone = Copy(source, parent, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.Where(x => x.Key is Component))
                foreach (var field in PlayerLoop.SerializedFields(pair.Key.GetType()))
                {
                    object value = field.GetValue(pair.Key);
                    if (value is Object reference && map.TryGetValue(reference, out Object inside))
                        value = inside;
                    else if (value is Events.UnityEventBase unityEvent)
                        value = unityEvent.Clone();
                    field.SetValue(pair.Value, value);
                }
            PlayerLoop.building--;
            if (clone.activeInHierarchy)
                PlayerLoop.Wake(clone);
            return map;
        }

        private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag };
            copy.SetActive(source.activeSelf);
            copy.transform.SetParent(parent, false);
            map[source] = copy;
            foreach (Component component in source.components)
            {
                Type type = component.GetType();
                map[component] = type == typeof(Transform) ? copy.transform
                    : copy.components.FirstOrDefault(x => x.GetType() == type && !map.ContainsValue(x)) ?? copy.AddComponent(type);
            }
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copy.transform, map);
            return copy;
        }
    }
}
