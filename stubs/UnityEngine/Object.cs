// Stand-in for Unity: objects, components and MonoBehaviour with the calls Unity makes into them.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsGone(a) && IsGone(b));

        public static bool operator !=(Object a, Object b) => !(a == b);

        static bool IsGone(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();

        // The clone copies no components.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clone = new GameObject();
            clone.transform.parent = parent;
            return clone;
        }

        /// <summary>
        /// Destroy acts at once here, while Unity waits for the end of the frame; this stub calls
        /// OnDisable but not OnDestroy and leaves child objects alive, while Unity calls OnDestroy
        /// and destroys the children too.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.components) Destroy(component);
                FrameLoop.objects.Remove(gameObject);
            }
            else if (obj is MonoBehaviour behaviour)
            {
                behaviour.Call("OnDisable");
                behaviour.StopAllCoroutines();
            }
            obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject()
        {
            transform = AddComponent<Transform>();
            FrameLoop.objects.Add(this);
        }

        public Transform transform { get; }

        // Like Unity's serializer, leaves serialized fields not null, then calls Awake and OnEnable.
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Serializer.Fill(component, 0);
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Call("Awake");
                behaviour.Call("OnEnable");
                FrameLoop.toStart.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class CanvasGroup : Component
    {
        float value = 1;

        public float alpha { get => value; set => this.value = Math.Clamp(value, 0, 1); }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            FrameLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        // A coroutine that is running now goes on to its next yield.
        public void StopAllCoroutines()
        {
            foreach (var coroutine in FrameLoop.coroutines.Where(c => ReferenceEquals(c.owner, this))) coroutine.finished = true;
        }

        // Unity finds these messages by name at any access level; an exception is logged, as Unity does.
        internal void Call(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method == null) continue;
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.Log(e.InnerException);
                }
                return;
            }
        }
    }

    static class Serializer
    {
        internal static void Fill(object target, int depth)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity leaves readonly and [NonSerialized] public fields alone, but this stub
                    // fills them as well.
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(target) == null)
                    {
                        field.SetValue(target, New(field.FieldType, depth));
                    }
                }
            }
        }

        static object New(Type type, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (depth < 10 && type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type))
            {
                object value = Activator.CreateInstance(type, true);
                Fill(value, depth + 1);
                return value;
            }
            return null;
        }
    }
}
