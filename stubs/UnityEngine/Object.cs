// Engine stand-in (UnityEngine): objects with Instantiate and Destroy, ScriptableObject, GameObjects with their
// components and messages, the transform hierarchy and Debug output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private string m_name;
        public virtual string name { get => m_name; set => m_name = value; }
        internal bool m_destroyed;

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object lhs, Object rhs)
        {
            bool lhsNull = lhs is null || lhs.m_destroyed, rhsNull = rhs is null || rhs.m_destroyed;
            return lhsNull || rhsNull ? lhsNull && rhsNull : ReferenceEquals(lhs, rhs);
        }

        public static bool operator !=(Object lhs, Object rhs) => !(lhs == rhs);
        public static implicit operator bool(Object obj) => obj != null;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.m_destroyed)
                return;
            if (delay > 0f)
            {
                SceneManager.DestroyLater(obj, delay);
                return;
            }
            // With no delay the object goes at once, as DestroyImmediate does in Unity; Unity's
            // Destroy waits until the end of the frame.
            if (obj is GameObject gameObject)
                gameObject.DestroyNow();
            else if (obj is Component component)
                component.DestroyNow();
            else
                obj.m_destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, position, rotation, null);

        private static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            // Only a GameObject or a Component can be copied: any other Object, such as a Material
            // or a ScriptableObject, fails this cast, while Unity clones any Object.
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = GameObject.CopyHierarchy(source, parent);
            if (position.HasValue)
                copy.transform.position = position.Value;
            if (rotation.HasValue)
                copy.transform.rotation = rotation.Value;
            copy.name = source.name + "(Clone)";
            copy.Activate();
            if (original is GameObject)
                return copy;
            return copy.GetComponents<Component>().First(c => c.GetType() == original.GetType());
        }

        public override string ToString() => name;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        /// <summary>In the scene: components get their messages. Prefabs and bundle assets are not.</summary>
        internal bool m_inScene;
        public Transform transform { get; }
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            m_components.Add(transform);
            m_inScene = true;
            SceneManager.Add(this);
        }

        /// <summary>An object that lives outside the scene, as a prefab or an asset does.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.m_inScene = false;
            SceneManager.Remove(prefab);
            return prefab;
        }

        /// <summary>A copy of the hierarchy that stays out of the scene, as a prefab.</summary>
        public static GameObject CopyPrefab(GameObject source) => CopyHierarchy(source, null);

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.Attach(this);
            m_components.Add(component);
            // Only the object's own flag is checked, so a child of an inactive parent still gets
            // Awake; Unity checks activeInHierarchy and also sends OnEnable.
            if (m_inScene && activeSelf)
                component.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        /// <summary>
        /// Only sets the flag: no OnEnable, OnDisable or first Awake runs, as they do in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        internal void DestroyNow()
        {
            foreach (Transform child in transform.Children.ToArray())
                child.gameObject.DestroyNow();
            foreach (Component component in m_components.ToArray())
                component.DestroyNow();
            transform.SetParent(null);
            m_destroyed = true;
            SceneManager.Remove(this);
        }

        /// <summary>Puts a copied hierarchy into the scene and wakes its components.</summary>
        internal void Activate()
        {
            foreach (GameObject node in transform.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject))
            {
                node.m_inScene = true;
                SceneManager.Add(node);
            }
            // Every copied component gets Awake, inactive objects included, and none gets OnEnable
            // here; Unity wakes only components of objects active in the hierarchy.
            foreach (Component component in transform.GetComponentsInChildren<Component>(true).ToArray())
                component.SendMessage("Awake");
        }

        /// <summary>Copies the hierarchy, each component with its field values; references inside it point at the copies.</summary>
        internal static GameObject CopyHierarchy(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyNode(source, parent, map);
            foreach (Object copied in map.Values)
            {
                if (!(copied is Component component) || component is Transform)
                    continue;
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(component);
                        if (value is Object target && map.TryGetValue(target, out Object mapped))
                        {
                            field.SetValue(component, mapped);
                        }
                        else if (value is Object[] array)
                        {
                            for (int i = 0; i < array.Length; i++)
                            {
                                if (array[i] != null && map.TryGetValue(array[i], out Object mappedElement))
                                    array[i] = mappedElement;
                            }
                        }
                    }
                }
            }
            return copy;
        }

        private static GameObject CopyNode(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = CreatePrefab(source.name);
            copy.layer = source.layer;
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.m_components)
            {
                if (component is Transform)
                    continue;
                Component componentCopy = component.Copy();
                componentCopy.Attach(copy);
                copy.m_components.Add(componentCopy);
                map[component] = componentCopy;
            }
            foreach (Transform child in source.transform.Children)
                CopyNode(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    public class Component : Object
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;
        internal bool m_started;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void Attach(GameObject owner) => gameObject = owner;

        /// <summary>A new component with the serialized fields copied: public ones and those marked [SerializeField].
        /// Other fields keep their initial values, as in the engine.</summary>
        internal Component Copy()
        {
            var copy = (Component)Activator.CreateInstance(GetType());
            for (Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                        continue;
                    object value = field.GetValue(this);
                    // Arrays and generic lists get a shallow copy; any other reference, such as a
                    // Dictionary or a plain class, is shared with the original, while Unity
                    // deep-copies serializable classes and does not copy dictionaries.
                    if (value is Array array)
                        value = array.Clone();
                    else if (value is System.Collections.IList list && value.GetType().IsGenericType)
                        value = Activator.CreateInstance(value.GetType(), list);
                    field.SetValue(copy, value);
                }
            }
            return copy;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);

        /// <summary>Runs the engine message of that name, as the most derived class declares it.</summary>
        public void SendMessage(string methodName)
        {
            // Runs the method on this component only, and silently when it is missing; Unity's
            // SendMessage calls it on every MonoBehaviour of the GameObject and by default logs an
            // error when none receives it.
            var key = (GetType(), methodName);
            if (!s_messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = GetType(); method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[key] = method;
            }
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException);
            }
        }

        internal void DestroyNow()
        {
            if (m_destroyed)
                return;
            if (gameObject.m_inScene)
                SendMessage("OnDestroy");
            gameObject.m_components.Remove(this);
            m_destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: setting it sends no OnEnable or OnDisable, unlike Unity's property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        internal IEnumerable<Transform> Children => m_children;
        public Transform parent => m_parent;
        public Transform root => m_parent == null ? this : m_parent.root;

        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.lossyScale, localPosition);
            set
            {
                if (m_parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
                Vector3 parentScale = m_parent.lossyScale;
                localPosition = new Vector3(local.x / parentScale.x, local.y / parentScale.y, local.z / parentScale.z);
            }
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        /// <summary>
        /// Matches direct children only; Unity's Find also follows paths such as a/b.
        /// </summary>
        public Transform Find(string childName) => m_children.FirstOrDefault(c => c.name == childName && !c.m_destroyed);

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf)
                return;
            found.AddRange(gameObject.m_components.OfType<T>());
            foreach (Transform child in m_children)
                child.Collect(found, includeInactive);
        }
    }

    /// <summary>Every event line of the game goes through here; the host prints them.</summary>
    public static class Debug
    {
        public static event Action<string> logMessageReceived;
        public static void Log(object message)
        {
            string line = message?.ToString();
            if (logMessageReceived != null)
                logMessageReceived(line);
            else
                Console.WriteLine(line);
        }
        /// <summary>
        /// Errors and exceptions reach listeners as plain lines with a prefix, while Unity passes a
        /// log type and stack trace with each message.
        /// </summary>
        public static void LogError(object message) => Log("error: " + message);
        public static void LogException(Exception e) => Log("exception: " + e);
    }
}
