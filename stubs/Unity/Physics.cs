// Stand-in for Unity's 2D and 3D physics (Collider2D, BoxCollider2D, CircleCollider2D, Rigidbody2D,
// Physics2D queries and trigger messages; Collider, BoxCollider, Rigidbody, Physics.Raycast), written
// for this project. A plain stand-in: bodies move by their velocity each fixed step, with no gravity
// and no collision response; queries and triggers work on the colliders' world boxes and circles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Physics2D.FixedStep runs each fixed step: it moves the live 2D bodies, then calls
    /// Physics.FixedStep for the 3D bodies, and then diffs the trigger overlaps against those of
    /// the previous step to send exit, enter and stay messages. Colliders and bodies add themselves
    /// to static registries in their constructors. Destroyed entries and prefab assets are pruned
    /// from a registry only when a step or query walks it. Forces and MovePosition calls are stored
    /// on the body and take effect at the next step.
    /// </summary>
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    // A collider's shape in world space: an axis-aligned box (half size in extents) or a circle.
    internal struct Shape2D
    {
        public Vector2 center, extents;
        public float radius, z;
        public bool isCircle;

        public bool Contains(Vector2 p)
        {
            if (isCircle)
                return (p - center).sqrMagnitude <= radius * radius;
            return Math.Abs(p.x - center.x) <= extents.x && Math.Abs(p.y - center.y) <= extents.y;
        }

        // Distance from a point to the shape (0 inside).
        public float DistanceTo(Vector2 p)
        {
            if (isCircle)
                return Math.Max(0f, (p - center).magnitude - radius);
            float dx = Math.Max(0f, Math.Abs(p.x - center.x) - extents.x), dy = Math.Max(0f, Math.Abs(p.y - center.y) - extents.y);
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        // Distance between the two shapes (0 or less when they overlap).
        public static float Gap(Shape2D a, Shape2D b)
        {
            if (a.isCircle && b.isCircle)
                return (a.center - b.center).magnitude - a.radius - b.radius;
            if (a.isCircle || b.isCircle)
            {
                Shape2D circle = a.isCircle ? a : b, box = a.isCircle ? b : a;
                float dx = Math.Abs(circle.center.x - box.center.x) - box.extents.x, dy = Math.Abs(circle.center.y - box.center.y) - box.extents.y;
                if (dx <= 0f && dy <= 0f)
                    return Math.Max(dx, dy) - circle.radius;
                return (float)Math.Sqrt(Math.Max(dx, 0f) * Math.Max(dx, 0f) + Math.Max(dy, 0f) * Math.Max(dy, 0f)) - circle.radius;
            }
            float gx = Math.Abs(a.center.x - b.center.x) - a.extents.x - b.extents.x, gy = Math.Abs(a.center.y - b.center.y) - a.extents.y - b.extents.y;
            if (gx <= 0f && gy <= 0f)
                return Math.Max(gx, gy);
            return (float)Math.Sqrt(Math.Max(gx, 0f) * Math.Max(gx, 0f) + Math.Max(gy, 0f) * Math.Max(gy, 0f));
        }

        // Where a ray from outside the shape (dir normalized) enters it: distance, point and normal.
        public bool Ray(Vector2 o, Vector2 d, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f;
            point = normal = Vector2.zero;
            if (isCircle)
            {
                Vector2 f = o - center;
                float b = f.x * d.x + f.y * d.y, disc = b * b - (f.sqrMagnitude - radius * radius);
                if (disc < 0f)
                    return false;
                t = -b - (float)Math.Sqrt(disc);
                if (t < 0f)
                    return false;
                point = o + d * t;
                normal = (point - center).normalized;
                return true;
            }
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y;
                float lo = (i == 0 ? center.x : center.y) - (i == 0 ? extents.x : extents.y);
                float hi = (i == 0 ? center.x : center.y) + (i == 0 ? extents.x : extents.y);
                if (di == 0f)
                {
                    if (oi < lo || oi > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > enter) { enter = t1; axis = i; }
                exit = Math.Min(exit, t2);
            }
            if (axis < 0 || enter > exit || enter < 0f)
                return false;
            t = enter;
            point = o + d * t;
            // The entry coordinate is the face itself.
            if (axis == 0)
            {
                normal = new Vector2(d.x > 0f ? -1f : 1f, 0f);
                point.x = d.x > 0f ? center.x - extents.x : center.x + extents.x;
            }
            else
            {
                normal = new Vector2(0f, d.y > 0f ? -1f : 1f);
                point.y = d.y > 0f ? center.y - extents.y : center.y + extents.y;
            }
            return true;
        }
    }

    public class Collider2D : Behaviour
    {
        internal readonly int order;

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Collider2D()
        {
            order = Physics2D.Register(this);
        }

        internal bool Participates
        {
            get { return !destroyed && enabled && gameObjectInternal != null && gameObjectInternal.activeInHierarchy; }
        }

        /// <summary>The nearest Rigidbody2D on this object or above it.</summary>
        public Rigidbody2D attachedRigidbody { get { return Physics2D.FindUp<Rigidbody2D>(transform); } }

        /// <summary>World bounds; empty when the collider takes no part (disabled or inactive), as Unity's.</summary>
        public Bounds bounds
        {
            get
            {
                if (!Participates)
                    return new Bounds(Vector3.zero, Vector3.zero);
                Shape2D s = WorldShape();
                return new Bounds(new Vector3(s.center.x, s.center.y, s.z), new Vector3(s.extents.x * 2f, s.extents.y * 2f, 0f));
            }
        }

        // The shape in world space, from one walk up the hierarchy: the offset's world position (the
        // centre), the transform's position (its z is the depth), rotation and lossy scale.
        internal Shape2D WorldShape()
        {
            Vector3 c = offset, o = Vector3.zero, s = Vector3.one;
            Quaternion r = Quaternion.identity;
            for (Transform t = transform; t != null; t = t.parentInternal)
            {
                c = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, c);
                o = t.localPosition + t.localRotation * Vector3.Scale(t.localScale, o);
                r = t.localRotation * r;
                s = Vector3.Scale(t.localScale, s);
            }
            Shape2D shape = new Shape2D { center = c, z = o.z };
            Extents(ref shape, r, s);
            return shape;
        }

        internal virtual void Extents(ref Shape2D shape, Quaternion rotation, Vector3 scale)
        {
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        // The box around the rotated, scaled box: exact for turns by multiples of 90 degrees.
        internal override void Extents(ref Shape2D shape, Quaternion rotation, Vector3 scale)
        {
            Vector3 right = rotation * Vector3.right, up = rotation * Vector3.up;
            float ex = Math.Abs(scale.x) * size.x * 0.5f, ey = Math.Abs(scale.y) * size.y * 0.5f;
            // Queries and triggers test this enclosing axis-aligned box, so a box turned by 45
            // degrees is hit in the empty space near its corners. Unity instead tests the turned
            // box itself.
            shape.extents = new Vector2(Snap(right.x) * ex + Snap(up.x) * ey, Snap(right.y) * ex + Snap(up.y) * ey);
        }

        // |c| with the rounding noise of quarter turns removed.
        static float Snap(float c)
        {
            c = Math.Abs(c);
            return c < 1e-5f ? 0f : c > 1f - 1e-5f ? 1f : c;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void Extents(ref Shape2D shape, Quaternion rotation, Vector3 scale)
        {
            shape.radius = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            shape.extents = new Vector2(shape.radius, shape.radius);
            shape.isCircle = true;
        }
    }

    public class Rigidbody2D : Component
    {
        internal Vector2 force;
        internal bool hasMove;
        internal Vector2 moveTarget;

        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public float gravityScale { get; set; } = 1f;
        public bool freezeRotation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        public Rigidbody2D()
        {
            Physics2D.bodies.Add(this);
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>Moves the body to the position at the next physics step.</summary>
        public void MovePosition(Vector2 position)
        {
            hasMove = true;
            moveTarget = position;
        }

        /// <summary>A force applied over the next physics step (mass 1).</summary>
        public void AddForce(Vector2 force)
        {
            this.force += force;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool queriesStartInColliders = true;
        public static bool queriesHitTriggers = true;

        // Shapes closer than twice this touch, as Unity's contacts do (Physics2D.defaultContactOffset).
        const float contactOffset = 0.01f;

        static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
        static int nextOrder;
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        sealed class Contact
        {
            public Collider2D a, b;
        }

        struct Found
        {
            public Collider2D collider;
            public float distance, tieBreak;
            public Vector2 point, normal;
        }

        internal static int Register(Collider2D collider)
        {
            colliders.Add(collider);
            return nextOrder++;
        }

        internal static T FindUp<T>(Transform t) where T : Component
        {
            for (; t != null; t = t.parentInternal)
                foreach (Component c in t.gameObject.components)
                    if (c is T found && !c.destroyed)
                        return found;
            return null;
        }

        // The colliders that take part, in creation order; destroyed ones and prefab assets leave the registry.
        static List<Collider2D> Live()
        {
            colliders.RemoveAll(c => c.destroyed || (c.gameObjectInternal != null && (c.gameObjectInternal.isPrefabAsset || c.gameObjectInternal.destroyed)));
            List<Collider2D> live = new List<Collider2D>();
            foreach (Collider2D c in colliders)
                if (c.Participates)
                    live.Add(c);
            return live;
        }

        static bool Passes(Collider2D c, int layerMask, float minDepth, float maxDepth, out Shape2D shape)
        {
            shape = default(Shape2D);
            if (c.gameObjectInternal == null || (layerMask & (1 << c.gameObjectInternal.layer)) == 0 || (c.isTrigger && !queriesHitTriggers) || !c.Participates)
                return false;
            shape = c.WorldShape();
            return shape.z >= minDepth && shape.z <= maxDepth;
        }

        static List<Found> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            if (minDepth > maxDepth)
            {
                float s = minDepth; minDepth = maxDepth; maxDepth = s;
            }
            Vector2 dir = direction.normalized;
            bool still = dir.sqrMagnitude == 0f;
            List<Found> found = new List<Found>();
            foreach (Collider2D c in colliders)
            {
                if (!Passes(c, layerMask, minDepth, maxDepth, out Shape2D shape))
                    continue;
                if (shape.Contains(origin))
                {
                    // A ray starting inside a collider hits it at its origin.
                    if (queriesStartInColliders)
                        found.Add(new Found { collider = c, distance = 0f, point = origin, normal = -dir, tieBreak = c.order });
                }
                else if (!still && shape.Ray(origin, dir, out float t, out Vector2 point, out Vector2 normal) && t <= distance)
                    found.Add(new Found { collider = c, distance = t, point = point, normal = normal, tieBreak = c.order });
            }
            Sort(found);
            return found;
        }

        static void Sort(List<Found> found)
        {
            found.Sort((p, q) => p.distance != q.distance ? p.distance.CompareTo(q.distance) : p.tieBreak.CompareTo(q.tieBreak));
        }

        static RaycastHit2D Hit(Found f)
        {
            return new RaycastHit2D { collider = f.collider, point = f.point, normal = f.normal, distance = f.distance };
        }

        /// <summary>The nearest collider along the ray; a zero direction finds a collider that contains the origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            List<Found> found = Cast(origin, direction, distance, layerMask, minDepth, maxDepth);
            return found.Count > 0 ? Hit(found[0]) : default(RaycastHit2D);
        }

        /// <summary>Fills results with the hits, nearest first, and returns their count (the slots past it are left as they were).</summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            List<Found> found = Cast(origin, direction, distance, layerMask, minDepth, maxDepth);
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++)
                results[i] = Hit(found[i]);
            return count;
        }

        /// <summary>The colliders within radius of the point, nearest first (then by the distance of their centres).</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Found> found = new List<Found>();
            foreach (Collider2D c in colliders)
            {
                if (!Passes(c, layerMask, float.NegativeInfinity, float.PositiveInfinity, out Shape2D shape))
                    continue;
                float d = shape.DistanceTo(point);
                if (d <= radius)
                    found.Add(new Found { collider = c, distance = d, tieBreak = (shape.center - point).magnitude });
            }
            found.Sort((p, q) => p.distance != q.distance ? p.distance.CompareTo(q.distance)
                : p.tieBreak != q.tieBreak ? p.tieBreak.CompareTo(q.tieBreak) : p.collider.order.CompareTo(q.collider.order));
            Collider2D[] result = new Collider2D[found.Count];
            for (int i = 0; i < result.Length; i++)
                result[i] = found[i].collider;
            return result;
        }

        // One physics step: bodies move, then the trigger messages.
        internal static void FixedStep()
        {
            float dt = Time.fixedDeltaTime;
            bodies.RemoveAll(b => b.destroyed || b.gameObjectInternal == null || b.gameObjectInternal.isPrefabAsset);
            foreach (Rigidbody2D body in bodies.ToArray())
            {
                if (body.gameObjectInternal == null || !body.gameObjectInternal.activeInHierarchy)
                    continue;
                if (!body.isKinematic)
                    body.velocity += body.force * dt;
                body.force = Vector2.zero;
                // A kinematic Rigidbody2D stays still here unless MovePosition is called, unlike
                // Unity, where a kinematic Rigidbody2D still moves by its velocity.
                if (body.hasMove)
                {
                    body.hasMove = false;
                    body.position = body.moveTarget;
                }
                else if (!body.isKinematic)
                    body.position += body.velocity * dt;
            }
            Physics.FixedStep(dt);
            UpdateTriggers();
        }

        static long Key(Collider2D a, Collider2D b)
        {
            return ((long)a.order << 32) | (uint)b.order;
        }

        // Pairs where a trigger overlaps another collider, the two not on the same body and at least one on a body.
        static void UpdateTriggers()
        {
            List<Collider2D> live = Live();
            Shape2D[] shapes = new Shape2D[live.Count];
            Rigidbody2D[] owners = new Rigidbody2D[live.Count];
            List<int> triggers = new List<int>();
            for (int i = 0; i < live.Count; i++)
            {
                shapes[i] = live[i].WorldShape();
                owners[i] = live[i].attachedRigidbody;
                if (live[i].isTrigger)
                    triggers.Add(i);
            }
            Dictionary<long, Contact> now = new Dictionary<long, Contact>();
            List<Contact> entered = new List<Contact>(), stayed = new List<Contact>();
            foreach (int i in triggers)
                for (int j = 0; j < live.Count; j++)
                {
                    // A pair of triggers is met once, from the later one.
                    if (j == i || (live[j].isTrigger && j > i))
                        continue;
                    if ((owners[i] == null && owners[j] == null) || owners[i] == owners[j])
                        continue;
                    if (Shape2D.Gap(shapes[i], shapes[j]) >= 2f * contactOffset)
                        continue;
                    Collider2D a = live[Math.Min(i, j)], b = live[Math.Max(i, j)];
                    long key = Key(a, b);
                    if (contacts.TryGetValue(key, out Contact contact))
                        stayed.Add(contact);
                    else
                    {
                        contact = new Contact { a = a, b = b };
                        entered.Add(contact);
                    }
                    now[key] = contact;
                }
            List<Contact> exited = new List<Contact>();
            foreach (KeyValuePair<long, Contact> entry in contacts)
                if (!now.ContainsKey(entry.Key))
                    exited.Add(entry.Value);
            contacts = now;
            foreach (Contact c in exited)
                Send(c, "OnTriggerExit2D");
            foreach (Contact c in entered)
                Send(c, "OnTriggerEnter2D");
            foreach (Contact c in stayed)
                Send(c, "OnTriggerStay2D");
        }

        // Both sides hear it, each with the other collider: the collider's object and its body's object.
        static void Send(Contact c, string message)
        {
            SendTo(c.a, c.b, message);
            SendTo(c.b, c.a, message);
        }

        static void SendTo(Collider2D self, Collider2D other, string message)
        {
            GameObject go = self.gameObjectInternal;
            if (go == null || go.destroyed)
                return;
            Engine.SendToObject(go, message, other);
            Rigidbody2D body = FindUp<Rigidbody2D>(go.transform);
            if (body != null && body.gameObject != go)
                Engine.SendToObject(body.gameObject, message, other);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public Collider()
        {
            Physics.colliders.Add(this);
        }

        // Where the ray enters the collider (it does not hit a collider it starts inside, as Unity's).
        internal virtual bool Ray(Ray ray, out float distance)
        {
            distance = 0f;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        bool fitted;
        Vector3 centerValue;
        Vector3 sizeValue = Vector3.one;

        public Vector3 center
        {
            get { Fit(); return centerValue; }
            set { Fit(); centerValue = value; }
        }

        public Vector3 size
        {
            get { Fit(); return sizeValue; }
            set { Fit(); sizeValue = value; }
        }

        // Added to an object whose MeshFilter has a mesh with vertices, the box is the mesh's bounds, as in
        // Unity; done on first use, since the component only knows its object once added.
        void Fit()
        {
            if (fitted || gameObjectInternal == null)
                return;
            fitted = true;
            MeshFilter filter = gameObjectInternal.GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.meshValue : null;
            if (mesh != null && mesh.vertexCount > 0)
            {
                centerValue = mesh.bounds.center;
                sizeValue = mesh.bounds.size;
            }
        }

        // Slabs in the box's own space: the ray is carried there by the inverse transform.
        internal override bool Ray(Ray ray, out float distance)
        {
            distance = 0f;
            Transform t = transform;
            Vector3 o = t.InverseTransformPoint(ray.origin);
            Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float a = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, b = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
                if (a > b) { float s = a; a = b; b = s; }
                if (oi < a || oi > b)
                    inside = false;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < a || oi > b)
                        return false;
                    continue;
                }
                float t1 = (a - oi) / di, t2 = (b - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
            }
            if (inside || enter > exit || enter < 0f || float.IsNegativeInfinity(enter))
                return false;
            distance = enter;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        internal Vector3 velocityChange;

        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }

        public Rigidbody()
        {
            Physics.bodies.Add(this);
        }

        /// <summary>Applied at the next physics step (mass 1).</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            bool overTime = mode == ForceMode.Force || mode == ForceMode.Acceleration;
            velocityChange += overTime ? force * Time.fixedDeltaTime : force;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        /// <summary>The nearest enabled box collider along the ray, within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            colliders.RemoveAll(c => c.destroyed || (c.gameObjectInternal != null && c.gameObjectInternal.isPrefabAsset));
            float best = float.PositiveInfinity;
            foreach (Collider c in colliders)
            {
                if (!c.enabled || c.gameObjectInternal == null || !c.gameObjectInternal.activeInHierarchy)
                    continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                if (c.Ray(ray, out float d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                }
            }
            return hitInfo.collider != null;
        }

        internal static void FixedStep(float dt)
        {
            bodies.RemoveAll(b => b.destroyed || b.gameObjectInternal == null || b.gameObjectInternal.isPrefabAsset);
            foreach (Rigidbody body in bodies.ToArray())
            {
                if (body.gameObjectInternal == null || !body.gameObjectInternal.activeInHierarchy)
                    continue;
                if (!body.isKinematic)
                {
                    body.velocity += body.velocityChange;
                    body.transform.position += body.velocity * dt;
                }
                body.velocityChange = Vector3.zero;
            }
        }
    }

    public static partial class Engine
    {
        static partial void PhysicsFixedStep()
        {
            Physics2D.FixedStep();
        }
    }
}
