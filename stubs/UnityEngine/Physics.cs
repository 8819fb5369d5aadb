// Stands in for Unity 4's physics (PhysX): rigidbodies, colliders, trigger/collision messages and the physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f, drag = 0f, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool isKinematic, useGravity = true;
        internal Vector3 _force, _torque, _dv, _dw; // pending until the next step, as in Unity

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: _force += force; break;
                case ForceMode.Acceleration: _force += force * mass; break;
                case ForceMode.Impulse: _dv += force / mass; break;
                default: _dv += force; break;
            }
        }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            // a unit inertia per unit mass: torque / mass is the angular acceleration
            switch (mode)
            {
                case ForceMode.Force: _torque += torque; break;
                case ForceMode.Acceleration: _torque += torque * mass; break;
                case ForceMode.Impulse: _dw += torque / mass; break;
                default: _dw += torque; break;
            }
        }
        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            AddForce(force);
            AddTorque(Vector3.Cross(position - transform.position, force));
        }
        /// <summary>Falls off linearly to the radius; a radius of 0 reaches everywhere at full force.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 1e-5f ? d / dist : Vector3.up) * explosionForce * falloff);
        }
        public void Sleep() { velocity = angularVelocity = _force = _torque = _dv = _dw = Vector3.zero; }

        internal float InvMass { get { return isKinematic || mass <= 0f ? 0f : 1f / mass; } }

        internal void Integrate(float dt)
        {
            if (isKinematic) { _force = _torque = _dv = _dw = Vector3.zero; return; }
            velocity += _dv + (_force / mass + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            angularVelocity += _dw + _torque / mass * dt;
            _force = _torque = _dv = _dw = Vector3.zero;
            velocity *= Mathf.Max(0f, 1f - drag * dt);
            angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
        }
    }

    public class ConstantForce : Behaviour
    {
        public Vector3 force, relativeForce, torque, relativeTorque;
    }

    /// <summary>World-space shape: a capsule (segment a-b, radius; a sphere when a == b) or an oriented box.</summary>
    internal struct Shape
    {
        public bool box; public Vector3 a, b; public float r; public Vector3 c, half; public Quaternion rot;
        public Vector3 Closest(Vector3 p)
        {
            if (!box) return Physics.ClosestOnSegment(a, b, p);
            Vector3 l = Quaternion.Inverse(rot) * (p - c);
            l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
            return c + rot * l;
        }
        public Vector3 Center { get { return box ? c : (a + b) * 0.5f; } }
        public Bounds Bounds()
        {
            if (!box)
            {
                Vector3 lo = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z)), hi = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
                return new Bounds((lo + hi) * 0.5f, hi - lo + Vector3.one * 2f * r);
            }
            Vector3 x = rot * new Vector3(half.x, 0, 0), y = rot * new Vector3(0, half.y, 0), z = rot * new Vector3(0, 0, half.z);
            return new Bounds(c, 2f * new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x), Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z)));
        }
    }

    public abstract class Collider : Component
    {
        private bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool isTrigger;
        public Rigidbody attachedRigidbody
        {
            get { for (Transform t = transform; t != null; t = t.parent) { var rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; } return null; }
        }
        public Bounds bounds { get { return GetShape().Bounds(); } }
        internal abstract Shape GetShape();
        internal static float MaxAbs(Vector3 v) { return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z))); }
        internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
        internal Shape BoxShape(Vector3 center, Vector3 size)
        {
            Vector3 s = Abs(transform.lossyScale);
            return new Shape { box = true, c = transform.TransformPoint(center), rot = transform.rotation, half = new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) * 0.5f };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center; public float radius = 0.5f;
        internal override Shape GetShape()
        {
            Vector3 c = transform.TransformPoint(center);
            return new Shape { a = c, b = c, r = radius * MaxAbs(transform.lossyScale) };
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Shape GetShape() { return BoxShape(center, size); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center; public float radius = 0.5f, height = 2f; public int direction = 1;
        internal override Shape GetShape()
        {
            Vector3 s = Abs(transform.lossyScale);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
            float r = radius * (direction == 0 ? Mathf.Max(s.y, s.z) : direction == 2 ? Mathf.Max(s.x, s.y) : Mathf.Max(s.x, s.z));
            float halfSeg = Mathf.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = transform.TransformPoint(center), d = transform.rotation * axis * halfSeg;
            return new Shape { a = c - d, b = c + d, r = r };
        }
    }

    /// <summary>
    /// A contact here holds only a position, whereas Unity's ContactPoint also gives the normal and
    /// the two colliders involved.
    /// </summary>
    public struct ContactPoint
    {
        public Vector3 point;
    }

    /// <summary>
    /// Only the collider, rigidbody and contacts are filled in, whereas Unity's Collision also
    /// reports relativeVelocity.
    /// </summary>
    public class Collision
    {
        public Collider collider; public Rigidbody rigidbody; public ContactPoint[] contacts;
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public GameObject gameObject { get { return transform.gameObject; } }
    }

    /// <summary>
    /// A hit here holds only point, distance and collider, whereas Unity's RaycastHit also exposes
    /// the surface normal, rigidbody and more.
    /// </summary>
    public struct RaycastHit
    {
        private Transform _transform;
        public Vector3 point; public float distance; public Collider collider;
        public Transform transform
        {
            get { if (_transform != null) return _transform; if (collider == null) return null; var rb = collider.attachedRigidbody; return rb != null ? rb.transform : collider.transform; }
            set { _transform = value; }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        private const float ContactOffset = 0.01f;
        private static HashSet<(Collider, Collider)> _triggers = new HashSet<(Collider, Collider)>(), _touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() { _triggers.Clear(); _touching.Clear(); gravity = new Vector3(0f, -9.81f, 0f); }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a; float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        /// <summary>Gap between two shapes (negative when they overlap), the normal from a to b and a contact point.</summary>
        internal static float Distance(Shape sa, Shape sb, out Vector3 normal, out Vector3 point)
        {
            if (sa.box && sb.box) return BoxBox(sa, sb, out normal, out point);
            if (sa.box) { float d = Distance(sb, sa, out normal, out point); normal = -normal; return d; }
            // a is a capsule: alternate projections between the segment and the other convex shape
            Vector3 p = ClosestOnSegment(sa.a, sa.b, sb.Center), q = sb.Closest(p);
            for (int i = 0; i < 4; i++) { p = ClosestOnSegment(sa.a, sa.b, q); q = sb.Closest(p); }
            Vector3 pq = q - p; float len = pq.magnitude;
            float inner = sb.box ? 0f : sb.r;
            if (len < 1e-6f) // the segment passes through b's core
            {
                normal = sb.Center - sa.Center; normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : Vector3.up;
                point = p; return -(sa.r + inner);
            }
            normal = pq / len;
            point = p + normal * (sa.r + (len - sa.r - inner) * 0.5f);
            return len - sa.r - inner;
        }

        private static float BoxBox(Shape a, Shape b, out Vector3 normal, out Vector3 point)
        {
            Vector3[] ax = { a.rot * Vector3.right, a.rot * Vector3.up, a.rot * Vector3.forward, b.rot * Vector3.right, b.rot * Vector3.up, b.rot * Vector3.forward };
            Vector3 d = b.c - a.c; float best = float.MaxValue; normal = Vector3.up;
            for (int i = 0; i < 15; i++)
            {
                Vector3 n = i < 6 ? ax[i] : Vector3.Cross(ax[(i - 6) / 3], ax[3 + (i - 6) % 3]);
                if (n.sqrMagnitude < 1e-8f) continue;
                n = n.normalized;
                float ra = Mathf.Abs(Vector3.Dot(ax[0], n)) * a.half.x + Mathf.Abs(Vector3.Dot(ax[1], n)) * a.half.y + Mathf.Abs(Vector3.Dot(ax[2], n)) * a.half.z;
                float rb = Mathf.Abs(Vector3.Dot(ax[3], n)) * b.half.x + Mathf.Abs(Vector3.Dot(ax[4], n)) * b.half.y + Mathf.Abs(Vector3.Dot(ax[5], n)) * b.half.z;
                float dn = Vector3.Dot(d, n), sep = Mathf.Abs(dn) - ra - rb;
                if (sep > 0f) { normal = dn < 0 ? -n : n; point = (a.Closest(b.c) + b.Closest(a.c)) * 0.5f; return sep; }
                if (-sep < best) { best = -sep; normal = dn < 0 ? -n : n; }
            }
            point = (a.Closest(b.c) + b.Closest(a.c)) * 0.5f;
            return -best;
        }

        private static List<Collider> AllColliders()
        {
            var list = new List<Collider>();
            foreach (var go in EngineLoop.AllGameObjects)
                if (go.activeInHierarchy)
                    foreach (var c in go.GetComponents<Collider>())
                        if (c.enabled) list.Add(c);
            return list;
        }

        private static void Send(Collider self, string message, object arg)
        {
            self.gameObject.SendMessageInternal(message, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) rb.gameObject.SendMessageInternal(message, arg);
        }

        private static Collision MakeCollision(Collider other, Rigidbody otherRb, Vector3 point)
        {
            return new Collision { collider = other, rigidbody = otherRb,
                contacts = new[] { new ContactPoint { point = point } } };
        }

        /// <summary>One fixed step: integrate the bodies, then find overlaps, push solid pairs apart and send the messages.</summary>
        internal static void Step(float dt)
        {
            foreach (var go in EngineLoop.AllGameObjects)
            {
                if (!go.activeInHierarchy) continue;
                var rb = go.GetComponent<Rigidbody>();
                if (rb == null) continue;
                var cf = go.GetComponent<ConstantForce>();
                if (cf != null && cf.enabled)
                {
                    rb.AddForce(cf.force + go.transform.rotation * cf.relativeForce);
                    rb.AddTorque(cf.torque + go.transform.rotation * cf.relativeTorque);
                }
                rb.Integrate(dt);
            }

            var all = AllColliders();
            var bodies = new Rigidbody[all.Count];
            var shapes = new Shape[all.Count];
            var box = new float[all.Count * 6]; // min xyz, max xyz, widened by the contact offset
            for (int i = 0; i < all.Count; i++)
            {
                bodies[i] = all[i].attachedRigidbody; shapes[i] = all[i].GetShape();
                Bounds b = shapes[i].Bounds(); Vector3 lo = b.min, hi = b.max;
                box[i * 6] = lo.x - ContactOffset; box[i * 6 + 1] = lo.y - ContactOffset; box[i * 6 + 2] = lo.z - ContactOffset;
                box[i * 6 + 3] = hi.x + ContactOffset; box[i * 6 + 4] = hi.y + ContactOffset; box[i * 6 + 5] = hi.z + ContactOffset;
            }
            var triggers = new HashSet<(Collider, Collider)>();
            var touching = new HashSet<(Collider, Collider)>();
            var events = new List<Action>();
            for (int i = 0; i < all.Count; i++)
            {
                if (ReferenceEquals(bodies[i], null)) continue;
                int bi = i * 6;
                for (int j = 0; j < all.Count; j++)
                {
                    int bj = j * 6;
                    if (box[bi] > box[bj + 3] || box[bj] > box[bi + 3] || box[bi + 1] > box[bj + 4] || box[bj + 1] > box[bi + 4] || box[bi + 2] > box[bj + 5] || box[bj + 2] > box[bi + 5]) continue;
                    if (j == i || (!ReferenceEquals(bodies[j], null) && j < i) || ReferenceEquals(bodies[i], bodies[j])) continue;
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && ra.isKinematic && (rb == null || rb.isKinematic)) continue;
                    Vector3 n, p;
                    float dist = Distance(shapes[i], shapes[j], out n, out p);
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    if (trigger)
                    {
                        if (dist >= 0f) continue;
                        triggers.Add(key);
                        string msg = _triggers.Contains(key) ? "OnTriggerStay" : "OnTriggerEnter";
                        events.Add(() => { Send(a, msg, b); Send(b, msg, a); });
                        continue;
                    }
                    bool was = _touching.Contains(key);
                    if (dist >= (was ? ContactOffset : 0f)) continue;
                    touching.Add(key);
                    // OnCollisionEnter is the only collision message sent; unlike Unity, no
                    // OnCollisionStay is sent while a pair keeps touching, and no OnCollisionExit
                    // is sent when it separates.
                    if (!was)
                    {
                        Collision ca = MakeCollision(b, rb, p), cb = MakeCollision(a, ra, p);
                        events.Add(() => { Send(a, "OnCollisionEnter", ca); Send(b, "OnCollisionEnter", cb); });
                    }
                    if (dist < 0f) Respond(ra, rb, n, -dist);
                }
            }
            foreach (var key in _triggers)
                if (!triggers.Contains(key) && Present(key.Item1) && Present(key.Item2) && (key.Item1.isTrigger || key.Item2.isTrigger))
                { var k = key; events.Add(() => { Send(k.Item1, "OnTriggerExit", k.Item2); Send(k.Item2, "OnTriggerExit", k.Item1); }); }
            _triggers = triggers; _touching = touching;
            foreach (var e in events) e();
        }

        private static float At(Vector3 v, int k) { return k == 0 ? v.x : k == 1 ? v.y : v.z; }

        private static bool Present(Collider c) { return c != null && c.enabled && c.gameObject.activeInHierarchy; }

        /// <summary>Inelastic response along n (from a to b): remove the approaching speed, push apart by the depth.</summary>
        private static void Respond(Rigidbody a, Rigidbody b, Vector3 n, float depth)
        {
            // The response changes only linear velocity and position, with no friction and no spin
            // from an off-center contact, whereas Unity's solver applies friction from its physic
            // materials and torque at the contact point.
            float ia = a.InvMass, ib = b != null ? b.InvMass : 0f, sum = ia + ib;
            if (sum <= 0f) return;
            Vector3 va = a.velocity, vb = b != null ? b.velocity : Vector3.zero;
            float approach = Vector3.Dot(va - vb, n);
            if (approach > 0f)
            {
                float j = approach / sum;
                a.velocity -= n * (j * ia);
                if (b != null) b.velocity += n * (j * ib);
            }
            a.transform.position -= n * (depth * ia / sum);
            if (b != null) b.transform.position += n * (depth * ib / sum);
        }

        private static bool InMask(Collider c, int mask) { return ((1 << c.gameObject.layer) & mask) != 0; }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            var s = new Shape { a = position, b = position, r = radius };
            var result = new List<Collider>();
            Vector3 n, p;
            foreach (var c in AllColliders())
                if (InMask(c, layerMask) && Distance(s, c.GetShape(), out n, out p) < 0f) result.Add(c);
            return result.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            var hits = RaycastAll(ray, distance, layerMask);
            hitInfo = default(RaycastHit);
            if (hits.Length == 0) return false;
            hitInfo = hits[0];
            foreach (var h in hits) if (h.distance < hitInfo.distance) hitInfo = h;
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            var result = new List<RaycastHit>();
            Vector3 o = ray.origin, d = ray.direction.normalized;
            foreach (var c in AllColliders())
            {
                if (!InMask(c, layerMask)) continue;
                float t; Vector3 n;
                if (RayShape(o, d, c.GetShape(), out t, out n) && t <= distance)
                    result.Add(new RaycastHit { collider = c, distance = t, point = o + d * t });
            }
            return result.ToArray();
        }

        private static bool RayShape(Vector3 o, Vector3 d, Shape s, out float t, out Vector3 n)
        {
            t = 0f; n = -d;
            if (s.box)
            {
                Quaternion inv = Quaternion.Inverse(s.rot);
                Vector3 lo = inv * (o - s.c), ld = inv * d;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0;
                for (int k = 0; k < 3; k++)
                {
                    float oo = At(lo, k), dd = At(ld, k), h = At(s.half, k);
                    if (Mathf.Abs(dd) < 1e-9f) { if (oo < -h || oo > h) return false; continue; }
                    float t1 = (-h - oo) / dd, t2 = (h - oo) / dd;
                    if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                    if (t1 > tmin) { tmin = t1; axis = k; }
                    tmax = Mathf.Min(tmax, t2);
                    if (tmin > tmax) return false;
                }
                if (tmax < 0f) return false;
                // A ray whose origin is inside the box gets a hit at distance 0, whereas Unity's
                // raycasts do not detect colliders that contain the ray origin.
                t = Mathf.Max(0f, tmin);
                float sign = At(ld, axis) > 0 ? -1f : 1f;
                Vector3 ln = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
                n = s.rot * ln; return true;
            }
            // capsule: the closest segment point to the ray, then a ray-sphere test there
            Vector3 q = ClosestOnSegment(s.a, s.b, o + d * Mathf.Max(0f, Vector3.Dot(s.Center - o, d)));
            for (int i = 0; i < 3; i++) q = ClosestOnSegment(s.a, s.b, o + d * Mathf.Max(0f, Vector3.Dot(q - o, d)));
            Vector3 oc = o - q; float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - s.r * s.r, disc = b * b - cc;
            if (disc < 0f) return false;
            float sq = Mathf.Sqrt(disc), t0 = -b - sq;
            if (-b + sq < 0f) return false;
            // In the same way, an origin inside the capsule gives a hit at distance 0, which Unity
            // would not report.
            t = Mathf.Max(0f, t0); n = (o + d * t - q).normalized; return true;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) { return CastAll(origin, origin, radius, direction, distance, layerMask); }
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction) { return CastAll(point1, point2, radius, direction, Mathf.Infinity, DefaultRaycastLayers); }
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance) { return CastAll(point1, point2, radius, direction, distance, DefaultRaycastLayers); }

        /// <summary>A swept capsule: each collider is tested with the capsule moved along the direction to its nearest place.</summary>
        private static RaycastHit[] CastAll(Vector3 p1, Vector3 p2, float radius, Vector3 direction, float distance, int layerMask)
        {
            var result = new List<RaycastHit>();
            Vector3 d = direction.normalized, mid = (p1 + p2) * 0.5f;
            foreach (var c in AllColliders())
            {
                if (!InMask(c, layerMask)) continue;
                Shape s = c.GetShape();
                float t = Mathf.Clamp(Vector3.Dot(s.Center - mid, d), 0f, distance);
                for (int i = 0; i < 3; i++)
                {
                    Vector3 near = s.Closest(mid + d * t);
                    t = Mathf.Clamp(Vector3.Dot(near - mid, d), 0f, distance);
                }
                // back off to the first touching place along the sweep
                var cap = new Shape { a = p1 + d * t, b = p2 + d * t, r = radius };
                Vector3 n, p;
                float gap = Distance(cap, s, out n, out p);
                if (gap > 0f) continue;
                // A collider that already overlaps the capsule at the start of the sweep is
                // reported at distance 0, whereas Unity's sphere and capsule casts skip colliders
                // they overlap at the start.
                float t0 = Mathf.Max(0f, t + gap);
                result.Add(new RaycastHit { collider = c, distance = t0, point = p });
            }
            return result.ToArray();
        }
    }
}
