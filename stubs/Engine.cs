// Stands in for the Unity engine's objects and player loop: game objects with their components,
// transforms, the frame loop that sends the scripts' messages, and the serializer's field setter.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static implicit operator bool(Object o) => (object)o != null;

        /// <summary>Destroys a game object: each of its behaviours that woke gets OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            foreach (Component component in ((GameObject)obj).components)
                if (component is MonoBehaviour behaviour && !Engine.fresh.Remove(behaviour) && Engine.live.Remove(behaviour))
                    Engine.Send(behaviour, "OnDestroy");
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                Engine.fresh.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
                if (component is T found)
                    return found;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }
    public class Camera : Component { }

    /// <summary>Position and rotation in world space; no parents and no scale.</summary>
    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 right { get; private set; } = new Vector3(1, 0, 0);
        Vector3 up = Vector3.up;
        public Vector3 forward { get; private set; } = Vector3.forward;

        /// <summary>Degrees in [0, 360), applied z, x, then y; x is the pitch and grows looking down.</summary>
        public Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(-forward.y, -1, 1))), Degrees(MathF.Atan2(forward.x, forward.z)), Degrees(MathF.Atan2(right.y, up.y)));

        static float Degrees(float radians)
        {
            float degrees = radians * 180 / MathF.PI;
            return degrees < 0 ? degrees + 360 : degrees;
        }

        public Matrix4x4 localToWorldMatrix => new Matrix4x4(right, up, forward, position);

        /// <summary>Rotates about a world axis; positive angles turn clockwise looking along it.</summary>
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Vector3 k = axis.normalized;
            float c = MathF.Cos(angle * MathF.PI / 180), s = MathF.Sin(angle * MathF.PI / 180);
            Vector3 Turn(Vector3 v) => v * c + new Vector3(k.y * v.z - k.z * v.y, k.z * v.x - k.x * v.z, k.x * v.y - k.y * v.x) * s
                + k * ((k.x * v.x + k.y * v.y + k.z * v.z) * (1 - c));
            right = Turn(right);
            up = Turn(up);
            forward = Turn(forward);
        }

        public void Translate(Vector3 translation, Space relativeTo) => position += translation;
    }

    /// <summary>
    /// The host's side of the engine: the frame loop, the editor's gizmo pass and the serializer's
    /// field setter. The scripts' private message methods are found by name, as Unity does.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> fresh = new List<MonoBehaviour>(), live = new List<MonoBehaviour>();

        /// <summary>
        /// Advances time by deltaTime; wakes and starts new behaviours; then sends FixedUpdate for each
        /// fixed step that is due, Update, LateUpdate and OnGUI.
        /// </summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.time += deltaTime;
            List<MonoBehaviour> starting = new List<MonoBehaviour>(fresh);
            fresh.Clear();
            live.AddRange(starting);
            starting.ForEach(b => Send(b, "Awake"));
            starting.ForEach(b => Send(b, "Start"));
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendAll("FixedUpdate");
            }
            Time.deltaTime = deltaTime;
            SendAll("Update");
            SendAll("LateUpdate");
            GUI.labels.Clear();
            SendAll("OnGUI");
            Input.down.Clear();
        }

        /// <summary>The editor's gizmo pass over every behaviour, recorded afresh.</summary>
        public static void DrawGizmos()
        {
            Gizmos.records.Clear();
            Gizmos.matrix = Matrix4x4.identity;
            Gizmos.color = Color.white;
            live.ForEach(b => Send(b, "OnDrawGizmos"));
            fresh.ForEach(b => Send(b, "OnDrawGizmos"));
        }

        /// <summary>Sets a public or [SerializeField] field, as the serializer does from a scene.</summary>
        public static void SetField(Object target, string fieldName, object value)
        {
            FieldInfo field = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null || !field.IsPublic && !field.IsDefined(typeof(SerializeField)))
                throw new ArgumentException($"{target.GetType().Name} has no serialized field {fieldName}");
            field.SetValue(target, value);
        }

        /// <summary>Forgets every object, the time, the input and what was drawn, shown and logged.</summary>
        public static void Reset()
        {
            fresh.Clear();
            live.Clear();
            Time.time = Time.fixedTime = Time.deltaTime = 0;
            Time.fixedDeltaTime = 0.02f;
            Input.Clear();
            GUI.dragTo = null;
            GUI.labels.Clear();
            Debug.messages.Clear();
        }

        static void SendAll(string message) => new List<MonoBehaviour>(live).ForEach(b => Send(b, message));

        /// <summary>Calls the message method if the script has one; an exception is logged, as Unity does.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            try
            {
                behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
