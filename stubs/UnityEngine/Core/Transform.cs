// Stand-in for the Unity engine (UnityEngine.Transform): plain replacement so RogueGolf runs without the engine; nothing is rendered.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPos; Quaternion localRot = Quaternion.identity; Vector3 localScl = Vector3.one;
        public bool hasChanged { get; set; }

        internal override void OnCloned() { children = new List<Transform>(); parentField = null; }
        internal void CopyFrom(Transform t)
        {
            parentField = t.parentField; children = t.children; localPos = t.localPos; localRot = t.localRot; localScl = t.localScl;
            if (parentField != null) parentField.children[parentField.children.IndexOf(t)] = this;
            foreach (var c in children) c.parentField = this;
        }

        public Vector3 localPosition { get => LocalPosRead; set { WriteLocalPos(value); hasChanged = true; } }
        internal virtual Vector3 LocalPosRead => localPos;
        internal virtual void WriteLocalPos(Vector3 v) => localPos = v;
        internal virtual Vector3 LocalScaleRead => localScl;
        public Quaternion localRotation { get => localRot; set { localRot = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => LocalScaleRead; set { localScl = value; hasChanged = true; } }
        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentField == null ? localRot : parentField.rotation * localRot;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }
        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Matrix4x4 localToWorldMatrix => parentField == null ? Matrix4x4.TRS(localPosition, localRot, localScale) : parentField.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRot, localScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentField != null) t = t.parentField; return t; } }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            for (var a = p; a != null; a = a.parentField) if (a == this) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0);
            }
            if (p != null) go.sceneField = p.go.sceneField;
            OnParentChanged();
            go.RefreshTree();
        }
        internal virtual void OnParentChanged() { }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentField) if (t == p) return true; return false; }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPosition + localRot * Vector3.Scale(localScale, p);
            return parentField == null ? local : parentField.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentField == null ? p : parentField.InverseTransformPoint(p);
            return Vector3.Scale(Quaternion.Inverse(localRot) * (local - localPosition), Inv(localScale));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        static Vector3 Inv(Vector3 s) => new Vector3(s.x != 0 ? 1 / s.x : 0, s.y != 0 ? 1 / s.y : 0, s.z != 0 ? 1 / s.z : 0);

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
    }
}
