// Stand-in for the Unity engine (not Unity itself): objects, components, the transform hierarchy
// and coroutines, with only the members that the game's scripts and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj) => PlayerLoop.Destroy(obj);
        /// <summary>
        /// The stub marks the root of the target's hierarchy to be kept, whereas Unity honours this
        /// only for root objects or components on them and logs a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => PlayerLoop.Keep(target);
        public static T Instantiate<T>(T original) where T : Object => PlayerLoop.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => PlayerLoop.Instantiate(original, parent);
        public static T FindObjectOfType<T>() where T : Object => PlayerLoop.LiveComponents().OfType<T>().FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeField = true;
        [NonSerialized] internal bool keep;
        [NonSerialized] internal bool asset;
        public int layer;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            PlayerLoop.objects.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeField;
        public bool activeInHierarchy => activeField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.asset;

        public void SetActive(bool value)
        {
            if (value == activeField)
            {
                return;
            }

            bool wasActive = activeInHierarchy;
            activeField = value;
            if (wasActive != activeInHierarchy)
            {
                PlayerLoop.ActivationChanged(this, !wasActive);
            }
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            PlayerLoop.components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!typeof(Transform).IsAssignableFrom(required.type) && GetComponent(required.type) == null)
                {
                    AddComponent(required.type);
                }
            }

            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            PlayerLoop.ComponentAdded(component);
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => (c as Object));
        public T[] GetComponents<T>() => components.OfType<T>().Where(c => (c as Object)).ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return new T[0];
            }

            IEnumerable<T> found = GetComponents<T>();
            foreach (Transform child in transform)
            {
                found = found.Concat(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }

            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        /// <summary>
        /// Only an exact match on the whole name is found here, whereas Unity also reads a name
        /// containing '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => PlayerLoop.objects.FirstOrDefault(o => o && !o.IsAsset && o.activeInHierarchy && o.name == name);
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Only the object's activity counts here, because the stub has no enabled flag; Unity also
        /// requires the behaviour itself to be enabled.
        /// </summary>
        public bool isActiveAndEnabled => gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool onEnableSent;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutine(routine);
        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(c => c.owner == this);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentField;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Transform parent
        {
            get => parentField;
            set => SetParent(value, true);
        }

        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Only direct children with exactly this name match here; Unity also accepts a
        /// '/'-separated path to a deeper descendant.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;

            parentField?.children.Remove(this);
            parentField = newParent;
            newParent?.children.Add(this);

            if (worldPositionStays)
            {
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                position = worldPosition;
                rotation = worldRotation;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }

            if (wasActive != gameObject.activeInHierarchy)
            {
                PlayerLoop.ActivationChanged(gameObject, !wasActive);
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            // Here this is just the local x and y, while Unity measures the pivot's position from
            // the anchors' reference point.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// Only sizeDelta and pivot are used here; in Unity, anchors set apart also add a share of
        /// the parent's size to the rect.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal int waitFrame;
        internal double waitUntil = -1;
        internal Coroutine waitFor;
    }
}
