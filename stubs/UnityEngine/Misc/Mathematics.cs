// Stand-in for Unity.Mathematics (float2, float3, float4, quaternion, math): plain replacement so RogueGolf runs without the engine.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float3 : IEquatable<float3>
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = y = z = v; }
        public static readonly float3 zero = default;
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
        public static float3 operator *(float s, float3 a) => a * s;
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator /(float3 a, float s) => new float3(a.x / s, a.y / s, a.z / s);
        public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is float3 f && Equals(f);
        public override int GetHashCode() => ((Vector3)this).GetHashCode();
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }
    [Serializable]
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
        public static float2 operator +(float2 a, float2 b) => new float2(a.x + b.x, a.y + b.y);
        public static float2 operator -(float2 a, float2 b) => new float2(a.x - b.x, a.y - b.y);
        public static float2 operator *(float2 a, float s) => new float2(a.x * s, a.y * s);
    }
    [Serializable]
    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);
        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
    }
    [Serializable]
    public struct quaternion
    {
        public float4 value;
        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
    public static class math
    {
        public const float PI = (float)Math.PI;
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => Vector3.Cross(a, b);
        public static float length(float3 v) => (float)Math.Sqrt(dot(v, v));
        public static float lengthsq(float3 v) => dot(v, v);
        public static float distance(float3 a, float3 b) => length(a - b);
        public static float3 normalize(float3 v) => v / length(v);
        public static float3 normalizesafe(float3 v) { float l = length(v); return l > 1e-12f ? v / l : default; }
        public static float3 lerp(float3 a, float3 b, float t) => a + (b - a) * t;
        public static float lerp(float a, float b, float t) => a + (b - a) * t;
        public static float clamp(float v, float a, float b) => Math.Max(a, Math.Min(b, v));
        public static float saturate(float v) => clamp(v, 0, 1);
        public static float min(float a, float b) => Math.Min(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static float abs(float v) => Math.Abs(v);
        public static float sqrt(float v) => (float)Math.Sqrt(v);
        public static float sin(float v) => (float)Math.Sin(v);
        public static float cos(float v) => (float)Math.Cos(v);
        public static float radians(float d) => d * PI / 180f;
        public static float degrees(float r) => r * 180f / PI;
    }
}
