// Stand-in for the Unity engine: cameras and their projections, colliders, ray tests, rigidbodies.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The near plane is fixed at 0.3, which is Unity's default, and there is no nearClipPlane
        /// to change it. ScreenPointToRay starts its rays this far along the view.
        /// </summary>
        const float Near = 0.3f;

        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        /// Host side: orthographic instead of perspective projection.
        public bool orthographic;
        public Rect rect = new Rect(0, 0, 1, 1);

        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }

        /// <summary>
        /// Read-only here and always derived from the screen size and rect, giving 1 when the rect
        /// has no height; Unity also lets aspect be set.
        /// </summary>
        public float aspect
        {
            get
            {
                float h = Screen.height * rect.height;
                return h == 0 ? 1 : Screen.width * rect.width / h;
            }
        }

        /// The first live, enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Component c in Engine.Components())
                {
                    Camera cam = c as Camera;
                    if ((object)cam != null && Engine.IsLive(cam) && cam.owner.tag == "MainCamera") return cam;
                }
                return null;
            }
        }

        public static Camera mainCamera { get { return main; } }

        float TanHalf { get { return (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            float nx = 2 * (p.x / Screen.width - rect.x) / rect.width - 1;
            float ny = 2 * (p.y / Screen.height - rect.y) / rect.height - 1;
            Transform t = transform;
            Quaternion r = t.rotation;
            if (orthographic)
                return new Ray(t.position + r * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, Near), r * Vector3.forward);
            Vector3 d = new Vector3(nx * TanHalf * aspect, ny * TanHalf, 1);
            return new Ray(t.position + r * (d * Near), r * d);
        }

        /// x, y in 0..1 across the camera's rect; z the distance along the camera's forward.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (p - t.position);
            float sx, sy;
            if (orthographic) { sx = orthographicSize * aspect; sy = orthographicSize; }
            else { sy = l.z * TanHalf; sx = sy * aspect; }
            return new Vector3((sx == 0 ? 0 : l.x / sx) * 0.5f + 0.5f, (sy == 0 ? 0 : l.y / sy) * 0.5f + 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
        }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            base.CopyFrom(original, map);
            Camera o = (Camera)original;
            fieldOfView = o.fieldOfView; orthographicSize = o.orthographicSize; orthographic = o.orthographic; rect = o.rect;
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;

        public abstract Bounds bounds { get; }

        /// A real ray test; no hit when the ray starts inside the collider.
        public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);

        internal bool Hit(Ray ray, float t, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            if (t < 0 || t > maxDistance) return false;
            hit.distance = t;
            hit.point = ray.origin + ray.direction * t;
            hit.collider = this;
            return true;
        }

        internal override void CopyFrom(Component original, Func<object, object> map) { enabled = ((Collider)original).enabled; }
    }

    public sealed class BoxCollider : Collider
    {
        /// Host side: the box in the object's local space.
        public Vector3 center = Vector3.zero, size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = Vector3.zero - min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = center + Vector3.Mul(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 w = m.MultiplyPoint3x4(corner);
                    min = Vector3.Min(min, w); max = Vector3.Max(max, w);
                }
                return new Bounds(min, max);
            }
        }

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            Matrix4x4 inv = transform.worldToLocalMatrix;
            Vector3 o = inv.MultiplyPoint3x4(ray.origin) - center, d = inv.MultiplyVector(ray.direction), h = size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { h.x, h.y, h.z };
            for (int a = 0; a < 3; a++)
            {
                if (Math.Abs(ds[a]) < 1e-12f)
                {
                    if (os[a] < -hs[a] || os[a] > hs[a]) { hitInfo = new RaycastHit(); return false; }
                    continue;
                }
                float t1 = (-hs[a] - os[a]) / ds[a], t2 = (hs[a] - os[a]) / ds[a];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            if (enter > exit) { hitInfo = new RaycastHit(); return false; }
            return Hit(ray, enter, maxDistance, out hitInfo);
        }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            base.CopyFrom(original, map);
            BoxCollider o = (BoxCollider)original;
            center = o.center; size = o.size;
        }
    }

    public sealed class SphereCollider : Collider
    {
        /// Host side: the centre in the object's local space.
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        Vector3 WorldCenter { get { return transform.localToWorldMatrix.MultiplyPoint3x4(center); } }

        float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 c = WorldCenter, r = Vector3.one * WorldRadius;
                return new Bounds(c - r, c + r);
            }
        }

        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            Vector3 oc = ray.origin - WorldCenter;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), c = oc.sqrMagnitude - r * r;
            float disc = b * b - c;
            if (c <= 0 || disc < 0) { hitInfo = new RaycastHit(); return false; }
            return Hit(ray, -b - (float)Math.Sqrt(disc), maxDistance, out hitInfo);
        }

        internal override void CopyFrom(Component original, Func<object, object> map)
        {
            base.CopyFrom(original, map);
            SphereCollider o = (SphereCollider)original;
            center = o.center; radius = o.radius;
        }
    }

    /// Keeps what it is given; there is no simulation.
    public sealed class Rigidbody : Component
    {
        public bool useGravity = true;
        internal readonly List<Vector3> torques = new List<Vector3>();
        internal readonly List<KeyValuePair<Vector3, float>> explosions = new List<KeyValuePair<Vector3, float>>();

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            // explosionRadius is dropped and only the position and force are recorded, whereas
            // Unity uses the radius for the force's falloff with distance.
            explosions.Add(new KeyValuePair<Vector3, float>(explosionPosition, explosionForce));
        }

        public void AddTorque(Vector3 torque) { torques.Add(torque); }

        internal override void CopyFrom(Component original, Func<object, object> map) { useGravity = ((Rigidbody)original).useGravity; }
    }
}
