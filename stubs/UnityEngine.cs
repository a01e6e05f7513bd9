// Stand-in for the Unity engine (UnityEngine): not the engine, only the members that src/ and the
// example call. A scene of GameObjects with components, transforms by position alone (nothing is
// rotated or scaled), Instantiate and a deferred Destroy, and PlayerLoop.RunFrame for one frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_Name;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        /// <summary>
        /// Copies the whole hierarchy with every component and its field values; references into the
        /// original's hierarchy point to the copy's counterparts and each Renderer gets its own material.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, map);
            foreach (Object counterpart in map.Values)
            {
                if (counterpart is Component component && !(component is Transform))
                {
                    Relink(component, map);
                }
            }

            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.m_Components)
            {
                if (component is Transform) continue;
                var clone = (Component)component.MemberwiseClone();
                copy.m_Components.Add(clone);
                map[component] = clone;
            }

            for (int i = 0; i < original.transform.childCount; i++)
            {
                Copy(original.transform.GetChild(i).gameObject, map).transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        static void Relink(Component component, Dictionary<Object, Object> map)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                           BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    if (value is Object reference && map.TryGetValue(reference, out Object counterpart))
                    {
                        field.SetValue(component, counterpart);
                    }
                    else if (value is Material material)
                    {
                        field.SetValue(component, new Material(material));
                    }
                }
            }
        }

        /// <summary>
        /// The object stays in the scene, and its parent's child, until the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Only a GameObject can be passed here; any other Object fails the cast and throws,
            // while Unity also destroys single components.
            PlayerLoop.s_Destroyed.Add((GameObject)obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Scene = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        bool m_Active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            s_Scene.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => m_Active;

        public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            m_Active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.m_GameObject = this;
            m_Components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T found) return found;
            }

            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject.transform;

        public override string name
        {
            get => m_GameObject.name;
            set => m_GameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        Transform m_Parent;
        readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.position + localPosition;
            set => localPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        public Transform parent => m_Parent;

        public int childCount => m_Children.Count;

        public Vector3 forward => new Vector3(0, 0, 1);

        public Vector3 right => new Vector3(1, 0, 0);

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            m_Parent?.m_Children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            // Only a direct child with exactly that name is found, whereas Unity's Find also
            // follows a path such as "a/b" into deeper children.
            return m_Children.Find(child => child.name == n);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return direction;
        }
    }

    /// <summary>
    /// Runs the scene one frame a call: FixedUpdate, Start once, Update, then the deferred destroys.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> s_Destroyed = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> s_Started = new HashSet<MonoBehaviour>();

        public static void RunFrame()
        {
            Time.frameCount++;
            // FixedUpdate runs exactly once a frame, and for a behaviour new to the scene it runs
            // before Start. Unity calls Start first and runs FixedUpdate as many times as fixed
            // steps fit in the frame. No Awake, OnEnable, LateUpdate or OnDestroy is ever sent.
            foreach (MonoBehaviour behaviour in ActiveBehaviours()) Send(behaviour, "FixedUpdate");

            List<MonoBehaviour> behaviours = ActiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (s_Started.Add(behaviour)) Send(behaviour, "Start");
            }

            foreach (MonoBehaviour behaviour in behaviours) Send(behaviour, "Update");

            foreach (GameObject destroyed in s_Destroyed)
            {
                destroyed.transform.SetParent(null, false);
                Remove(destroyed);
            }

            s_Destroyed.Clear();
        }

        /// <summary>
        /// Empties the scene and lets go of every held key.
        /// </summary>
        public static void Clear()
        {
            GameObject.s_Scene.Clear();
            s_Destroyed.Clear();
            s_Started.Clear();
            Input.s_Held.Clear();
        }

        static void Remove(GameObject gameObject)
        {
            GameObject.s_Scene.Remove(gameObject);
            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                Remove(gameObject.transform.GetChild(i).gameObject);
            }
        }

        static List<MonoBehaviour> ActiveBehaviours()
        {
            var behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in GameObject.s_Scene)
            {
                if (!gameObject.activeInHierarchy) continue;
                foreach (Component component in gameObject.m_Components)
                {
                    if (component is MonoBehaviour behaviour) behaviours.Add(behaviour);
                }
            }

            return behaviours;
        }

        static void Send(MonoBehaviour behaviour, string message)
        {
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                            BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
    }

    public class CharacterController : Component
    {
        public Vector3 center { get; set; }

        /// <summary>
        /// There are no colliders, so the object moves by the whole motion.
        /// </summary>
        public void Move(Vector3 motion)
        {
            transform.position += motion;
        }
    }

    public class Renderer : Component
    {
        Material m_Material;

        public Material material
        {
            get => m_Material ??= new Material();
            set => m_Material = value;
        }
    }

    public class Material
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }

        public Color GetColor(string name)
        {
            m_Colors.TryGetValue(name, out Color value);
            return value;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color yellow => new Color(1f, 0.92f, 0.016f, 1f);

        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        /// <summary>
        /// Equality is exact here, while Unity's == also counts vectors less than about 1e-5 apart
        /// as equal.
        /// </summary>
        public static bool operator ==(Vector3 lhs, Vector3 rhs) => lhs.Equals(rhs);

        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !lhs.Equals(rhs);

        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;

        public override bool Equals(object other) => other is Vector3 v && Equals(v);

        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            // A seed gives System.Random's sequence, so seeded draws differ from those of Unity's
            // own generator.
            s_Random = new System.Random(seed);
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return s_Random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public enum KeyCode
    {
        Space = 32,
        A = 97,
        D = 100,
        F = 102,
        S = 115,
        W = 119
    }

    /// <summary>
    /// Keys are held down and let go with SetKey, by the example's keyboard or a test.
    /// </summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) s_Held.Add(key);
            else s_Held.Remove(key);
        }
    }
}
