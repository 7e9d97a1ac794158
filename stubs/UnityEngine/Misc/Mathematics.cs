// Stand-in for Unity.Mathematics (float3, float4, quaternion): plain replacement so RogueGolf runs without the engine.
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
        /// <summary>
        /// This stub reuses Vector3's hash, so the values differ from Unity.Mathematics, which
        /// hashes a float3 with math.hash.
        /// </summary>
        public override int GetHashCode() => ((Vector3)this).GetHashCode();
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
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
}
