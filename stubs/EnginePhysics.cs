// Stand-in for the Unity engine's physics (UnityEngine): rigidbodies that move by their velocity,
// with gravity and drag, and world-space box and sphere colliders that send trigger and collision
// messages on contact. Plain; not the real physics engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic }

    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }

    public class PhysicMaterial : Object
    {
        public float bounciness, dynamicFriction, staticFriction;
        public PhysicMaterialCombine frictionCombine, bounceCombine;

        public PhysicMaterial(string name) => this.name = name;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
        public float drag, angularDrag;
        public CollisionDetectionMode collisionDetectionMode;
    }

    public class Collision
    {
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public PhysicMaterial material;
        public Vector3 center;

        internal Vector3 Center => transform.position + Vector3.Scale(transform.lossyScale, center);

        /// <summary>The point of this collider nearest to p.</summary>
        internal virtual Vector3 Closest(Vector3 p) => p;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal Vector3 Half
        {
            get
            {
                Vector3 s = Vector3.Scale(transform.lossyScale, size) * 0.5f;
                return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = Center, h = Half;
            return new Vector3(Math.Clamp(p.x, c.x - h.x, c.x + h.x), Math.Clamp(p.y, c.y - h.y, c.y + h.y), Math.Clamp(p.z, c.z - h.z, c.z + h.z));
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float Radius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 d = p - Center;
            return d.magnitude <= Radius ? p : Center + d.normalized * Radius;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        private static HashSet<(int, int)> touching = new HashSet<(int, int)>();

        private static (int, int) Pair(Collider a, Collider b) => a.id < b.id ? (a.id, b.id) : (b.id, a.id);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) ignored.Add(Pair(a, b));
            else ignored.Remove(Pair(a, b));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Colliders().Where(c => (c.Closest(position) - position).magnitude <= radius).ToArray();
        }

        private static List<Collider> Colliders() => EngineLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Collider>()).ToList();

        /// <summary>
        /// How deep a overlaps b, along n (pointing from b to a); negative when apart.
        /// </summary>
        private static float Depth(Collider a, Collider b, out Vector3 n)
        {
            if (a is BoxCollider ba && b is BoxCollider bb)
            {
                Vector3 d = ba.Center - bb.Center, h = ba.Half + bb.Half;
                Vector3 over = new Vector3(h.x - Math.Abs(d.x), h.y - Math.Abs(d.y), h.z - Math.Abs(d.z));
                float depth = Math.Min(over.x, Math.Min(over.y, over.z));
                n = depth == over.x ? new Vector3(Math.Sign(d.x), 0f, 0f) : depth == over.y ? new Vector3(0f, Math.Sign(d.y), 0f) : new Vector3(0f, 0f, Math.Sign(d.z));
                return depth;
            }
            if (a is BoxCollider)
            {
                float depth = Depth(b, a, out n);
                n = -n;
                return depth;
            }
            SphereCollider s = (SphereCollider)a;
            Vector3 toCenter = s.Center - b.Closest(s.Center);
            // A center inside b is pushed out the way it came from b's center.
            n = toCenter.magnitude > 1e-5f ? toCenter.normalized : (s.Center - b.Center).normalized;
            return s.Radius - toCenter.magnitude;
        }

        /// <summary>
        /// One 0.02 s step: each rigidbody moves in short moves so that it cannot pass through a
        /// collider; a solid contact stops motion into it. New contacts send OnTriggerEnter (either
        /// is a trigger) or OnCollisionEnter (both solid).
        /// </summary>
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            List<Collider> all = Colliders();
            HashSet<(int, int)> now = new HashSet<(int, int)>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            foreach (IGrouping<Rigidbody, Collider> body in all.GroupBy(c => c.GetComponentInParent<Rigidbody>()).Where(g => g.Key != null).ToList())
            {
                Rigidbody rb = body.Key;
                List<Collider> own = body.ToList();
                Vector3 move = Vector3.zero;
                if (!rb.isKinematic)
                {
                    if (rb.useGravity) rb.velocity += gravity * dt;
                    rb.velocity *= Math.Max(0f, 1f - rb.drag * dt);
                    move = rb.velocity * dt;
                }
                int parts = Math.Max(1, (int)Math.Ceiling(move.magnitude / 0.1f));
                for (int i = 0; i < parts; i++)
                {
                    rb.transform.position += move / parts;
                    foreach (Collider a in own)
                    {
                        foreach (Collider b in all)
                        {
                            if (own.Contains(b) || ignored.Contains(Pair(a, b))) continue;
                            float depth = Depth(a, b, out Vector3 n);
                            if (depth < -0.001f) continue;
                            if (now.Add(Pair(a, b)) && !touching.Contains(Pair(a, b))) entered.Add((a, b));
                            if (a.isTrigger || b.isTrigger || rb.isKinematic) continue;
                            if (depth > 0f) rb.transform.position += n * depth;
                            float into = Vector3.Dot(rb.velocity, n), moveInto = Vector3.Dot(move, n);
                            if (into < 0f) rb.velocity -= n * into;
                            if (moveInto < 0f) move -= n * moveInto;
                        }
                    }
                }
            }
            touching = now;
            foreach ((Collider a, Collider b) in entered)
            {
                Contact(a, b);
                Contact(b, a);
            }
        }

        private static void Contact(Collider self, Collider other)
        {
            if (!self || !other || !self.gameObject.activeInHierarchy) return;
            foreach (MonoBehaviour m in self.gameObject.GetComponents<MonoBehaviour>())
            {
                if (!m.enabled) continue;
                if (self.isTrigger || other.isTrigger) EngineLoop.Send(m, "OnTriggerEnter", other);
                else EngineLoop.Send(m, "OnCollisionEnter", new Collision { collider = other });
            }
        }
    }
}
