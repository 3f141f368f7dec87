// Stand-in for the Unity engine: transforms (hierarchy, local and world pose).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value.Normalized(); } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        /// Setting the parent keeps the world position and rotation (scale approximately).
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if ((object)value == parentTransform) return;
                for (Transform t = value; (object)t != null; t = t.parentTransform) if (t == this) return;
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                SetParentRaw(value);
                position = p;
                rotation = r;
                Vector3 ps = (object)value == null ? Vector3.one : value.lossyScale;
                localScl = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
            }
        }

        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        internal void SetParentRaw(Transform p)
        {
            if ((object)parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = p;
            if ((object)p != null) p.children.Add(this);
        }

        /// <summary>
        /// root, lossyScale, TransformPoint and InverseTransformPoint are internal in this stub,
        /// while Unity makes them public.
        /// </summary>
        internal Transform root
        {
            get { Transform t = this; while ((object)t.parentTransform != null) t = t.parentTransform; return t; }
        }

        internal Vector3 lossyScale
        {
            get { return parentTransform == null ? localScl : Vector3.Mul(parentTransform.lossyScale, localScl); }
        }

        internal Vector3 TransformPoint(Vector3 p)
        {
            for (Transform t = this; (object)t != null; t = t.parentTransform)
                p = t.localPos + t.localRot * Vector3.Mul(t.localScl, p);
            return p;
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(q.x, localScl.x), Div(q.y, localScl.y), Div(q.z, localScl.z));
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value, Vector3.up); }
        }

        /// <summary>
        /// right can only be read in this stub; Unity also lets it be set.
        /// </summary>
        public Vector3 right { get { return rotation * Vector3.right; } }

        public int childCount { get { return children.Count; } }
        public int GetChildCount() { return children.Count; }
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws its own UnityException.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        /// Follows a "a/b" path of child names.
        public Transform FindChild(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if ((object)next == null) return null;
                t = next;
            }
            return t;
        }

        public void LookAt(Transform target) { LookAt(target.position); }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        /// Rotates by Euler angles in local space.
        public void Rotate(Vector3 eulerAngles) { localRotation = localRot * Quaternion.Euler(eulerAngles); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentTransform == null ? m : Matrix4x4.Mul(parentTransform.localToWorldMatrix, m);
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.InverseTRS(localPos, localRot, localScl);
                return parentTransform == null ? m : Matrix4x4.Mul(m, parentTransform.worldToLocalMatrix);
            }
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            Transform o = (Transform)original;
            localPos = o.localPos; localRot = o.localRot; localScl = o.localScl;
        }
    }
}
