// Stand-in for the Unity engine, not Unity itself: the scene objects (Object, GameObject, Component,
// Transform, MonoBehaviour) with only the members that the game's scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> pendingDestroys = new List<Object>();
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// As in Unity, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Clones the whole object under parent, keeping its local pose; for a component, the
        /// clone's matching component is returned.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var component = original as Component;
            GameObject source = component == null ? original as GameObject : component.gameObject;
            GameObject clone = source.CloneUnder(parent);
            clone.name = source.name + "(Clone)";
            return component == null ? clone as T : clone.components[source.components.IndexOf(component)] as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = Instantiate(original, parent);
            var component = clone as Component;
            Transform transform = component == null ? (clone as GameObject).transform : component.transform;
            transform.position = position;
            transform.rotation = rotation;
            return clone;
        }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            lock (pendingDestroys) pendingDestroys.Add(obj);
        }

        internal static void DestroyPending()
        {
            Object[] objects;
            lock (pendingDestroys)
            {
                objects = pendingDestroys.ToArray();
                pendingDestroys.Clear();
            }
            // Only GameObjects are acted on here: destroying a component alone does nothing in
            // this stub, unlike Unity, which removes that component from its object.
            foreach (GameObject go in objects.OfType<GameObject>())
            {
                go.transform.Detach();
                go.MarkDestroyed();
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal List<Component> components = new List<Component>();
        bool activeSelf = true;

        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// As in Unity, typeof(RectTransform) among the types gives the object a RectTransform.
        /// </summary>
        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            transform = componentTypes.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            transform.Attach(null);
            foreach (Type type in componentTypes.Where(t => t != typeof(RectTransform)))
            {
                var component = (Component)Activator.CreateInstance(type);
                component.gameObject = this;
                components.Add(component);
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// This object first, then its children depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            // Inactive children are searched too in this stub, unlike Unity, whose
            // GetComponentInChildren by default looks only at active objects.
            return SelfAndDescendants().Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag nobody defined gives an empty array in this stub, unlike Unity, which throws
            // for a tag missing from its tag list.
            return Scene().Where(go => go.CompareTag(tag) && go.activeInHierarchy).ToArray();
        }

        /// <summary>
        /// Every object in the hierarchy, parents before their children.
        /// </summary>
        internal static List<GameObject> Scene()
        {
            return roots.ToList().SelectMany(root => root.gameObject.SelfAndDescendants()).ToList();
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            return new[] { this }.Concat(transform.children.ToList().SelectMany(child => child.gameObject.SelfAndDescendants()));
        }

        internal GameObject CloneUnder(Transform parent)
        {
            var clone = (GameObject)MemberwiseClone();
            clone.components = components.Select(c => c.CloneFor(clone)).ToList();
            clone.transform = (Transform)clone.components[0];
            clone.transform.Attach(parent);
            foreach (Transform child in transform.children)
            {
                child.gameObject.CloneUnder(clone.transform);
            }
            return clone;
        }

        internal void MarkDestroyed()
        {
            foreach (GameObject go in SelfAndDescendants())
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public bool CompareTag(string tag)
        {
            return gameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component CloneFor(GameObject owner)
        {
            // Every field is copied as it stands, private ones included, and references to objects
            // in the original's hierarchy still point there; Unity copies serialized fields only
            // and points such references at the new copies.
            var clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } }

        /// <summary>
        /// As in Unity, the world pose stays.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Detach();
            Attach(newParent);
            position = worldPosition;
            rotation = worldRotation;
        }

        /// <summary>
        /// World position; a child's follows its parent's position and rotation.
        /// </summary>
        public Vector3 position
        {
            // Parents' localScale is left out here, unlike Unity, where a parent's scale stretches
            // its children's offsets; SetParent likewise leaves localScale as it was, where Unity
            // adjusts it to keep the world scale.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        /// <summary>
        /// Moves along the object's own axes.
        /// </summary>
        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }

        /// <summary>
        /// A direct child by name, or null.
        /// </summary>
        public Transform Find(string name)
        {
            // A path such as "a/b" matches nothing in this stub, unlike Unity, whose Find walks
            // such a path down the hierarchy.
            return children.FirstOrDefault(child => child.name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        internal void Attach(Transform newParent)
        {
            parentTransform = newParent;
            (newParent == null ? GameObject.roots : newParent.children).Add(this);
        }

        internal void Detach()
        {
            (parent == null ? GameObject.roots : parent.children).Remove(this);
            parentTransform = null;
        }

        internal override Component CloneFor(GameObject owner)
        {
            var clone = (Transform)base.CloneFor(owner);
            clone.children = new List<Transform>();
            return clone;
        }
    }

    public class RectTransform : Transform
    {
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        List<KeyValuePair<IEnumerator, int>> coroutines = new List<KeyValuePair<IEnumerator, int>>();

        /// <summary>
        /// Runs the coroutine at once up to its first yield; Player resumes it on later frames.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Step(routine);
        }

        void Step(IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            var wait = routine.Current as WaitForSeconds;
            if (wait != null) wait.until = Time.time + wait.seconds;
            coroutines.Add(new KeyValuePair<IEnumerator, int>(routine, Player.frameCount));
        }

        internal void ResumeCoroutines()
        {
            var waiting = coroutines;
            coroutines = new List<KeyValuePair<IEnumerator, int>>();
            foreach (var entry in waiting)
            {
                object current = entry.Key.Current;
                // Any other yielded value, a nested IEnumerator included, waits just one frame in
                // this stub, unlike Unity, which runs a yielded IEnumerator to its end before
                // resuming.
                bool ready = entry.Value < Player.frameCount
                    && (!(current is WaitForSeconds) || Time.time >= ((WaitForSeconds)current).until)
                    && (!(current is WaitUntil) || ((WaitUntil)current).predicate());
                if (ready)
                    Step(entry.Key);
                else
                    coroutines.Add(entry);
            }
        }

        internal override Component CloneFor(GameObject owner)
        {
            var clone = (MonoBehaviour)base.CloneFor(owner);
            clone.started = false;
            clone.coroutines = new List<KeyValuePair<IEnumerator, int>>();
            return clone;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds, until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitUntil
    {
        internal Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }
}
