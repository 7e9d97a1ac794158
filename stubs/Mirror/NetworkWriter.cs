// Stand-in for the Mirror networking library (NetworkWriter, NetworkReader, Writer<T>, Reader<T>): plain replacement so RogueGolf runs without Mirror; values go to and from a byte buffer.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace Mirror
{
    /// <summary>Serializer of T used by NetworkWriter.Write&lt;T&gt;; primitives are set here, a message type may set its own.</summary>
    public static class Writer<T>
    {
        public static Action<NetworkWriter, T> write;
        static Writer() => Builtins.Ensure();
    }

    /// <summary>Deserializer of T used by NetworkReader.Read&lt;T&gt;.</summary>
    public static class Reader<T>
    {
        public static Func<NetworkReader, T> read;
        static Reader() => Builtins.Ensure();
    }

    public class NetworkWriter
    {
        byte[] buffer = new byte[256];
        public int Position;
        public byte[] ToArray() { var a = new byte[Position]; Buffer.BlockCopy(buffer, 0, a, 0, Position); return a; }

        void Ensure(int more)
        {
            if (Position + more <= buffer.Length) return;
            Array.Resize(ref buffer, Math.Max(buffer.Length * 2, Position + more));
        }
        void Raw<T>(T value) where T : struct
        {
            int size = Marshal.SizeOf<T>();
            Ensure(size);
            MemoryMarshal.Write(new Span<byte>(buffer, Position, size), ref value);
            Position += size;
        }

        public void WriteByte(byte value) => Raw(value);
        public void WriteSByte(sbyte value) => Raw(value);
        public void WriteBool(bool value) => Raw((byte)(value ? 1 : 0));
        public void WriteShort(short value) => Raw(value);
        public void WriteUShort(ushort value) => Raw(value);
        public void WriteInt(int value) => Raw(value);
        public void WriteUInt(uint value) => Raw(value);
        public void WriteLong(long value) => Raw(value);
        public void WriteULong(ulong value) => Raw(value);
        public void WriteFloat(float value) => Raw(value);
        public void WriteDouble(double value) => Raw(value);
        public void WriteChar(char value) => Raw((ushort)value);
        public void WriteBytes(byte[] array, int offset, int count)
        {
            if (count == 0) return;
            Ensure(count);
            Buffer.BlockCopy(array, offset, buffer, Position, count);
            Position += count;
        }
        /// <summary>Length (uint, 0 = null, else count + 1) then the bytes.</summary>
        public void WriteBytesAndSize(byte[] array)
        {
            if (array == null) { WriteUInt(0); return; }
            WriteUInt(checked((uint)array.Length + 1)); WriteBytes(array, 0, array.Length);
        }
        /// <summary>UTF-8 bytes with the same length prefix as WriteBytesAndSize (null kept).</summary>
        public void WriteString(string value) => WriteBytesAndSize(value == null ? null : Encoding.UTF8.GetBytes(value));
        public void WriteVector2(Vector2 v) { WriteFloat(v.x); WriteFloat(v.y); }
        public void WriteVector3(Vector3 v) { WriteFloat(v.x); WriteFloat(v.y); WriteFloat(v.z); }
        public void WriteQuaternion(Quaternion q) { WriteFloat(q.x); WriteFloat(q.y); WriteFloat(q.z); WriteFloat(q.w); }

        /// <summary>
        /// When T has no writer, one is built by reflection and kept in Writer&lt;T&gt;.write, so
        /// the fallback is built once per T; Mirror instead logs that no writer was found for T and
        /// writes nothing.
        /// </summary>
        public void Write<T>(T value) => (Writer<T>.write ??= Builtins.FieldWriter<T>())(this, value);
        public override string ToString() => BitConverter.ToString(buffer, 0, Position);
    }

    public class NetworkReader
    {
        byte[] buffer; int end;
        public int Position;
        public NetworkReader(byte[] bytes) : this(new ArraySegment<byte>(bytes)) { }
        public NetworkReader(ArraySegment<byte> segment) { SetBuffer(segment); }
        public void SetBuffer(ArraySegment<byte> segment) { buffer = segment.Array; Position = segment.Offset; end = segment.Offset + segment.Count; }
        public int Remaining => end - Position;

        void Need(int count) { if (count < 0 || Position + count > end) throw new EndOfStreamException($"ReadBlittable: not enough data in buffer to read {count} bytes: {Remaining} left"); }
        T Raw<T>() where T : struct
        {
            int size = Marshal.SizeOf<T>();
            Need(size);
            var value = MemoryMarshal.Read<T>(new ReadOnlySpan<byte>(buffer, Position, size));
            Position += size;
            return value;
        }

        public byte ReadByte() => Raw<byte>();
        public sbyte ReadSByte() => Raw<sbyte>();
        public bool ReadBool() => Raw<byte>() != 0;
        public short ReadShort() => Raw<short>();
        public ushort ReadUShort() => Raw<ushort>();
        public int ReadInt() => Raw<int>();
        public uint ReadUInt() => Raw<uint>();
        public long ReadLong() => Raw<long>();
        public ulong ReadULong() => Raw<ulong>();
        public float ReadFloat() => Raw<float>();
        public double ReadDouble() => Raw<double>();
        public char ReadChar() => (char)Raw<ushort>();
        public byte[] ReadBytes(int count)
        {
            Need(count);
            var bytes = new byte[count];
            Buffer.BlockCopy(buffer, Position, bytes, 0, count);
            Position += count;
            return bytes;
        }
        public byte[] ReadBytesAndSize() { uint n = ReadUInt(); return n == 0 ? null : ReadBytes(checked((int)(n - 1))); }
        public string ReadString() { var b = ReadBytesAndSize(); return b == null ? null : Encoding.UTF8.GetString(b); }
        public Vector2 ReadVector2() => new Vector2(ReadFloat(), ReadFloat());
        public Vector3 ReadVector3() => new Vector3(ReadFloat(), ReadFloat(), ReadFloat());
        public Quaternion ReadQuaternion() => new Quaternion(ReadFloat(), ReadFloat(), ReadFloat(), ReadFloat());

        /// <summary>
        /// When T has no reader, one is built the same way by FieldReader and kept in
        /// Reader&lt;T&gt;.read; Mirror instead logs that no reader was found for T and returns the
        /// default value.
        /// </summary>
        public T Read<T>() => (Reader<T>.read ??= Builtins.FieldReader<T>())(this);
    }

    static class Builtins
    {
        static bool done;
        internal static void Ensure()
        {
            if (done) return;
            done = true;
            Set<byte>((w, v) => w.WriteByte(v), r => r.ReadByte());
            Set<sbyte>((w, v) => w.WriteSByte(v), r => r.ReadSByte());
            Set<bool>((w, v) => w.WriteBool(v), r => r.ReadBool());
            Set<short>((w, v) => w.WriteShort(v), r => r.ReadShort());
            Set<ushort>((w, v) => w.WriteUShort(v), r => r.ReadUShort());
            Set<int>((w, v) => w.WriteInt(v), r => r.ReadInt());
            Set<uint>((w, v) => w.WriteUInt(v), r => r.ReadUInt());
            Set<long>((w, v) => w.WriteLong(v), r => r.ReadLong());
            Set<ulong>((w, v) => w.WriteULong(v), r => r.ReadULong());
            Set<float>((w, v) => w.WriteFloat(v), r => r.ReadFloat());
            Set<double>((w, v) => w.WriteDouble(v), r => r.ReadDouble());
            Set<char>((w, v) => w.WriteChar(v), r => r.ReadChar());
            Set<string>((w, v) => w.WriteString(v), r => r.ReadString());
            Set<byte[]>((w, v) => w.WriteBytesAndSize(v), r => r.ReadBytesAndSize());
            Set<Vector2>((w, v) => w.WriteVector2(v), r => r.ReadVector2());
            Set<Vector3>((w, v) => w.WriteVector3(v), r => r.ReadVector3());
            Set<Quaternion>((w, v) => w.WriteQuaternion(v), r => r.ReadQuaternion());
        }
        static void Set<T>(Action<NetworkWriter, T> write, Func<NetworkReader, T> read) { Writer<T>.write = write; Reader<T>.read = read; }

        // Stands in for Mirror's generated serializers: a type with no registered Writer/Reader is written field by field
        // (public instance fields in declaration order; enums as their underlying integer; arrays as count + items).
        static readonly MethodInfo WriteOne = typeof(NetworkWriter).GetMethod(nameof(NetworkWriter.Write));
        static readonly MethodInfo ReadOne = typeof(NetworkReader).GetMethod(nameof(NetworkReader.Read));

        internal static Action<NetworkWriter, T> FieldWriter<T>()
        {
            var t = typeof(T);
            if (t.IsEnum)
            {
                var under = Enum.GetUnderlyingType(t); var m = WriteOne.MakeGenericMethod(under);
                return (w, v) => m.Invoke(w, new[] { Convert.ChangeType(v, under) });
            }
            if (t.IsArray)
            {
                var m = WriteOne.MakeGenericMethod(t.GetElementType());
                return (w, v) => { var a = (Array)(object)v; if (a == null) { w.WriteInt(-1); return; } w.WriteInt(a.Length); foreach (var x in a) m.Invoke(w, new[] { x }); };
            }
            var fields = Fields(t);
            var writers = fields.Select(f => WriteOne.MakeGenericMethod(f.FieldType)).ToArray();
            return (w, v) => { for (int i = 0; i < fields.Length; i++) writers[i].Invoke(w, new[] { fields[i].GetValue(v) }); };
        }

        internal static Func<NetworkReader, T> FieldReader<T>()
        {
            var t = typeof(T);
            if (t.IsEnum)
            {
                var m = ReadOne.MakeGenericMethod(Enum.GetUnderlyingType(t));
                return r => (T)Enum.ToObject(t, m.Invoke(r, null));
            }
            if (t.IsArray)
            {
                var e = t.GetElementType(); var m = ReadOne.MakeGenericMethod(e);
                return r => { int n = r.ReadInt(); if (n < 0) return default; if (n > r.Remaining) throw new EndOfStreamException("Array count " + n + " exceeds the message"); var a = Array.CreateInstance(e, n); for (int i = 0; i < n; i++) a.SetValue(m.Invoke(r, null), i); return (T)(object)a; };
            }
            // A reference type with no registered reader and no parameterless constructor fails
            // here at run time, on its first Read; Mirror's weaver reports such a type when the
            // project is built.
            if (!t.IsValueType && t.GetConstructor(Type.EmptyTypes) == null) throw new InvalidOperationException("No Reader<" + t.Name + ">.read and no parameterless constructor");
            var fields = Fields(t);
            var readers = fields.Select(f => ReadOne.MakeGenericMethod(f.FieldType)).ToArray();
            return r =>
            {
                object boxed = Activator.CreateInstance(t);
                for (int i = 0; i < fields.Length; i++) fields[i].SetValue(boxed, readers[i].Invoke(r, null));
                return (T)boxed;
            };
        }

        static FieldInfo[] Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(f => f.MetadataToken).ToArray();
    }
}
