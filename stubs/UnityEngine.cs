// Stands in for the Unity engine's UnityEngine values, resources and services: only what src/
// calls. The renderer is not rebuilt: what would be drawn and shown is kept so that it can be read.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        /// <summary>Unit length, or zero when the length is near zero.</summary>
        public Vector3 normalized
        {
            get
            {
                float magnitude = MathF.Sqrt(x * x + y * y + z * z);
                return magnitude > 1e-5f ? this / magnitude : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>Rotation and translation only: its three axis columns and its position.</summary>
    public struct Matrix4x4
    {
        Vector3 right, up, forward, position;

        internal Matrix4x4(Vector3 right, Vector3 up, Vector3 forward, Vector3 position)
        {
            this.right = right; this.up = up; this.forward = forward; this.position = position;
        }

        public static Matrix4x4 identity => new Matrix4x4(new Vector3(1, 0, 0), Vector3.up, Vector3.forward, Vector3.zero);

        public Vector3 MultiplyPoint(Vector3 point) => right * point.x + up * point.y + forward * point.z + position;
    }

    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5f;
            center = min + extents;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);

        public static Color HSVToRGB(float H, float S, float V)
        {
            float h = (H - MathF.Floor(H)) * 6, f = h - MathF.Floor(h);
            float p = V * (1 - S), q = V * (1 - S * f), t = V * (1 - S * (1 - f));
            switch ((int)h % 6)
            {
                case 0: return new Color(V, t, p);
                case 1: return new Color(q, V, p);
                case 2: return new Color(p, V, t);
                case 3: return new Color(p, q, V);
                case 4: return new Color(t, p, V);
                default: return new Color(V, p, q);
            }
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public static implicit operator Color32(Color c) => new Color32 { r = ToByte(c.r), g = ToByte(c.g), b = ToByte(c.b), a = ToByte(c.a) };
        static byte ToByte(float f) => (byte)MathF.Round(Math.Clamp(f, 0, 1) * 255);

        public static Color32 Lerp(Color32 a, Color32 b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            return new Color32 { r = (byte)(a.r + (b.r - a.r) * t), g = (byte)(a.g + (b.g - a.g) * t), b = (byte)(a.b + (b.b - a.b) * t), a = (byte)(a.a + (b.a - a.a) * t) };
        }

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    /// <summary>A place on the screen; nothing is laid out, so it keeps nothing.</summary>
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    /// <summary>The host fills vertices, and triangle indices for a mesh that is drawn.</summary>
    public class Mesh : Object
    {
        public Vector3[] vertices = Array.Empty<Vector3>();
        public int[] triangles = Array.Empty<int>();

        public int vertexCount => vertices.Length;

        /// <summary>Replaces the list's contents with the vertices.</summary>
        public void GetVertices(List<Vector3> vertices)
        {
            vertices.Clear();
            vertices.AddRange(this.vertices);
        }

        // One submesh, the whole index list, starting at vertex 0.
        public uint GetIndexCount(int submesh) => (uint)triangles.Length;
        public uint GetIndexStart(int submesh) => 0;
        public uint GetBaseVertex(int submesh) => 0;
    }

    /// <summary>Keeps the values set on it, by name, so that they can be read back.</summary>
    public class Material : Object
    {
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetBuffer(string name, ComputeBuffer value) => values[name] = value;
    }

    public enum ComputeBufferType { Default, IndirectArguments }

    /// <summary>Keeps a copy of the data set on it, in place of GPU memory.</summary>
    public class ComputeBuffer : IDisposable
    {
        byte[] data;
        public int count { get; }

        public ComputeBuffer(int count, int stride, ComputeBufferType type = ComputeBufferType.Default)
        {
            this.count = count;
            data = new byte[count * stride];
        }

        public void SetData<T>(T[] data) where T : unmanaged => MemoryMarshal.AsBytes(data.AsSpan()).CopyTo(this.data);
        public unsafe void SetData<T>(NativeArray<T> data) where T : unmanaged => new ReadOnlySpan<byte>(data.buffer, data.Length * sizeof(T)).CopyTo(this.data);
        public unsafe void GetData<T>(T[] data) where T : unmanaged => this.data.AsSpan(0, data.Length * sizeof(T)).CopyTo(MemoryMarshal.AsBytes(data.AsSpan()));

        public bool IsValid() => data != null;
        public void Release() => data = null;
        public void Dispose() => Release();
    }

    /// <summary>Keeps the last draw call's mesh, material and arguments, in place of drawing.</summary>
    public static class Graphics
    {
        public static Mesh drawnMesh;
        public static Material drawnMaterial;
        public static ComputeBuffer drawnArgs;

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset)
        {
            drawnMesh = mesh;
            drawnMaterial = material;
            drawnArgs = bufferWithArgs;
        }
    }

    /// <summary>A gizmo as drawn: a sphere (centre, radius in x), a cube (centre, size) or a line (from, to).</summary>
    public record struct GizmoRecord(string shape, Vector3 a, Vector3 b, Color color);

    /// <summary>Keeps each call as a record placed in world space through the matrix.</summary>
    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static readonly List<GizmoRecord> records = new List<GizmoRecord>();

        public static void DrawSphere(Vector3 center, float radius) => records.Add(new GizmoRecord("sphere", matrix.MultiplyPoint(center), new Vector3(radius, 0, 0), color));
        public static void DrawCube(Vector3 center, Vector3 size) => records.Add(new GizmoRecord("cube", matrix.MultiplyPoint(center), size, color));
        public static void DrawWireCube(Vector3 center, Vector3 size) => records.Add(new GizmoRecord("wirecube", matrix.MultiplyPoint(center), size, color));
        public static void DrawLine(Vector3 from, Vector3 to) => records.Add(new GizmoRecord("line", matrix.MultiplyPoint(from), matrix.MultiplyPoint(to), color));
    }

    public static class GUI
    {
        /// <summary>Where the user dragged the slider to, taken by the next HorizontalSlider call.</summary>
        public static float? dragTo;
        /// <summary>The labels shown by the last OnGUI pass.</summary>
        public static readonly List<string> labels = new List<string>();

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (dragTo is float dragged)
            {
                dragTo = null;
                return Math.Clamp(dragged, leftValue, rightValue);
            }
            return value;
        }

        public static void Label(Rect position, string text) => labels.Add(text);
    }

    public enum KeyCode { Mouse0, Mouse1, Mouse2, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, P, R }
    public enum Space { World }

    /// <summary>The host presses and releases keys and sets axes between frames.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void Press(KeyCode key) { held.Add(key); down.Add(key); }
        public static void Release(KeyCode key) => held.Remove(key);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        internal static void Clear() { held.Clear(); down.Clear(); axes.Clear(); }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>True only in the frame in which the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>The frame's time step, or fixedDeltaTime inside FixedUpdate.</summary>
        public static float deltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    /// <summary>Writes to the console and keeps each message so that it can be read.</summary>
    public static class Debug
    {
        public static readonly List<string> messages = new List<string>();

        public static void Log(object message) => Write(message.ToString(), Console.Out);
        public static void LogError(object message) => Write(message.ToString(), Console.Error);
        public static void LogException(Exception exception) => Write(exception.ToString(), Console.Error);

        static void Write(string message, System.IO.TextWriter writer)
        {
            messages.Add(message);
            writer.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    // The inspector's slider ranges and headers; nothing here reads them.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
