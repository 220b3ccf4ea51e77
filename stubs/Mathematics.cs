// Stands in for the Unity engine's Unity.Mathematics package: only the types, operators and
// functions that src/ calls, computed for real.
using System;

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }

        public static float2 operator *(float2 a, float b) => new float2(a.x * b, a.y * b);
    }

    public struct float3
    {
        public float x, y, z;
        public static readonly float3 zero;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
        public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => b * a;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

        public static implicit operator float3(float v) => new float3(v, v, v);
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
    }

    public struct int3
    {
        public int x, y, z;
        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static int3 operator -(int3 a, int b) => new int3(a.x - b, a.y - b, a.z - b);
        public static float3 operator *(int3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);
    }

    public struct uint2
    {
        public uint x, y;
        public uint2(uint x, uint y) { this.x = x; this.y = y; }

        public static uint2 operator -(uint2 a, int b) => new uint2((uint)(a.x - b), (uint)(a.y - b));
        public static float2 operator *(uint2 a, float b) => new float2(a.x * b, a.y * b);
    }

    public static class math
    {
        public const float PI = MathF.PI;

        // Unchecked, so int.MinValue comes back unchanged instead of throwing.
        public static int abs(int x) => x < 0 ? -x : x;
        public static float abs(float x) => MathF.Abs(x);
        public static float3 abs(float3 v) => new float3(abs(v.x), abs(v.y), abs(v.z));
        public static int min(int a, int b) => a < b ? a : b;
        public static float min(float a, float b) => MathF.Min(a, b);
        public static float3 min(float3 a, float3 b) => new float3(min(a.x, b.x), min(a.y, b.y), min(a.z, b.z));
        public static int max(int a, int b) => a > b ? a : b;
        public static float max(float a, float b) => MathF.Max(a, b);
        public static float3 max(float3 a, float3 b) => new float3(max(a.x, b.x), max(a.y, b.y), max(a.z, b.z));
        public static float3 sign(float3 v) => new float3(sign(v.x), sign(v.y), sign(v.z));
        static float sign(float x) => x > 0 ? 1 : x < 0 ? -1 : 0;
        public static float3 floor(float3 v) => new float3(MathF.Floor(v.x), MathF.Floor(v.y), MathF.Floor(v.z));
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static float3 normalize(float3 v) => v / length(v);
        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float step(float y, float x) => x >= y ? 1 : 0;
    }

    /// <summary>A xorshift generator: one seed always gives the same numbers.</summary>
    public struct Random
    {
        uint state;

        public Random(uint seed)
        {
            if (seed == 0)
                throw new ArgumentException("Seed must be non-zero", nameof(seed));
            state = seed;
        }

        /// <summary>
        /// Unity.Mathematics returns the state held before the three shift steps, with no multiply.
        /// This stub returns the new state times a constant, so a seed gives different numbers here
        /// than in Unity.
        /// </summary>
        uint NextState()
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            // The multiply spreads the first numbers of small seeds over the whole range.
            return state * 0x9E3779B9u;
        }

        public int NextInt(int max) => (int)((ulong)NextState() * (uint)max >> 32);

        float NextFloat() => NextState() * (1.0f / 4294967296.0f);

        /// <summary>A unit vector spread evenly over the sphere.</summary>
        public float3 NextFloat3Direction()
        {
            float z = NextFloat() * 2 - 1, angle = NextFloat() * 2 * math.PI, r = MathF.Sqrt(MathF.Max(0, 1 - z * z));
            return new float3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
        }
    }
}
