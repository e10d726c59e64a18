// Stand-in for Unity's physics (UnityEngine.Collider, SphereCollider, BoxCollider, Rigidbody,
// Collision, Physics, Ray, RaycastHit, Bounds) and LayerMask. No motion is simulated: each fixed step
// finds the overlaps of enabled colliders in world space (spheres, and boxes as axis-aligned boxes)
// and raises OnTriggerEnter/Stay/Exit and OnCollisionEnter; Raycast tests rays against them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] names = new string[32];
        private int mask;

        static LayerMask()
        {
            // Layer names come from this fixed table in the stub, while Unity reads them from the
            // project's Tags and Layers settings. NameToLayer, LayerToName and GetMask here
            // therefore know only these names.
            string[] table =
            {
                "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
                "Swarm", "TransparentSwarm", "WholeSwarm", "MergeSwarm", "AiVision", "Ground", "Items"
            };
            for (int i = 0; i < 32; i++)
            {
                names[i] = i < table.Length ? table[i] : "";
            }
        }

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { mask = intVal };
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    result |= 1 << layer;
                }
            }
            return result;
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 extents
        {
            get { return size * 0.5f; }
        }

        public Vector3 min
        {
            get { return center - extents; }
        }

        public Vector3 max
        {
            get { return center + extents; }
        }

        public bool Intersects(Bounds other)
        {
            Vector3 a0 = min, a1 = max, b0 = other.min, b1 = other.max;
            return a0.x <= b1.x && a1.x >= b0.x && a0.y <= b1.y && a1.y >= b0.y && a0.z <= b1.z && a1.z >= b0.z;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 a0 = min, a1 = max;
            return point.x >= a0.x && point.x <= a1.x && point.y >= a0.y && point.y <= a1.y && point.z >= a0.z && point.z <= a1.z;
        }
    }

    public struct Ray
    {
        private Vector3 originValue;
        private Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            originValue = origin;
            directionValue = direction.normalized;
        }

        public Vector3 origin
        {
            get { return originValue; }
            set { originValue = value; }
        }

        public Vector3 direction
        {
            get { return directionValue; }
            set { directionValue = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return originValue + directionValue * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }
    }

    public class Collider : Component
    {
        private bool enabledValue = true;
        private bool trigger;

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public bool isTrigger
        {
            get { return trigger; }
            set { trigger = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentRef)
                {
                    Rigidbody rb = t.go.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        /// <summary>World-space axis-aligned bounds.</summary>
        public Bounds bounds
        {
            get
            {
                Physics.Shape s = Physics.ShapeOf(this);
                return new Bounds(s.center, s.half * 2f);
            }
        }
    }

    public class SphereCollider : Collider
    {
        private float radiusValue = 0.5f;
        private Vector3 centerValue;

        public float radius
        {
            get { return radiusValue; }
            set { radiusValue = value; }
        }

        public Vector3 center
        {
            get { return centerValue; }
            set { centerValue = value; }
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 sizeValue = Vector3.one;
        private Vector3 centerValue;

        public Vector3 size
        {
            get { return sizeValue; }
            set { sizeValue = value; }
        }

        public Vector3 center
        {
            get { return centerValue; }
            set { centerValue = value; }
        }
    }

    /// <summary>
    /// Nothing in this stub moves a body: it has no velocity, mass, gravity or forces, while
    /// Unity's Rigidbody is moved by the simulation unless isKinematic is set. Here isKinematic is
    /// only stored and does not change which contacts raise messages, unlike Unity.
    /// </summary>
    public class Rigidbody : Component
    {
        private bool kinematic;
        private bool detect = true;

        public bool isKinematic
        {
            get { return kinematic; }
            set { kinematic = value; }
        }

        /// <summary>When false, the colliders of this body take part in no contact.</summary>
        public bool detectCollisions
        {
            get { return detect; }
            set { detect = value; }
        }
    }

    public class Collision
    {
        private readonly Collider other;

        internal Collision(Collider other)
        {
            this.other = other;
        }

        public Collider collider
        {
            get { return other; }
        }

        public GameObject gameObject
        {
            get { return other.gameObject; }
        }

        public Transform transform
        {
            get { return other.transform; }
        }

        public Rigidbody rigidbody
        {
            get { return other.attachedRigidbody; }
        }

        public Vector3 relativeVelocity
        {
            // Always zero in this stub, since no body moves; Unity gives the relative linear
            // velocity of the two colliders at the contact.
            get { return Vector3.zero; }
        }
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private static readonly bool[,] ignored = new bool[32, 32];
        private static Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();

        internal struct Shape
        {
            public Collider collider;
            public Rigidbody body;
            public bool sphere;
            public Vector3 center;
            public Vector3 half;
            public float radius;
        }

        private sealed class Contact
        {
            public Collider a, b;
            public bool trigger;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignored[layer1, layer2];
        }

        internal static void Reset()
        {
            Array.Clear(ignored, 0, ignored.Length);
            contacts.Clear();
        }

        internal static Shape ShapeOf(Collider c)
        {
            Transform t = c.transform;
            Vector3 s = t.lossyScale;
            Shape shape = new Shape { collider = c };
            if (c is SphereCollider sc)
            {
                shape.sphere = true;
                shape.center = t.TransformPoint(sc.center);
                shape.radius = sc.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                shape.half = new Vector3(shape.radius, shape.radius, shape.radius);
            }
            else if (c is BoxCollider bc)
            {
                shape.center = t.TransformPoint(bc.center);
                // A box's rotation is ignored: it is treated as axis-aligned around its world
                // centre with its scaled half-size, where Unity's BoxCollider turns with its
                // transform. Overlaps, bounds and raycasts all use this unrotated box.
                shape.half = new Vector3(Mathf.Abs(bc.size.x * s.x), Mathf.Abs(bc.size.y * s.y), Mathf.Abs(bc.size.z * s.z)) * 0.5f;
            }
            else
            {
                shape.center = t.position;
            }
            return shape;
        }

        private static bool Takes(Collider c, out Rigidbody body)
        {
            body = null;
            if (c.isDestroyed || !c.enabled || c.go == null || !c.go.activeInHierarchy)
            {
                return false;
            }
            body = c.attachedRigidbody;
            return body == null || body.detectCollisions;
        }

        private static List<Shape> ActiveShapes()
        {
            List<Shape> shapes = new List<Shape>();
            foreach (Collider c in EngineLoop.colliders)
            {
                if (Takes(c, out Rigidbody body))
                {
                    Shape s = ShapeOf(c);
                    s.body = body;
                    shapes.Add(s);
                }
            }
            return shapes;
        }

        private static bool Overlap(Shape a, Shape b)
        {
            Vector3 d = a.center - b.center;
            if (Mathf.Abs(d.x) > a.half.x + b.half.x || Mathf.Abs(d.y) > a.half.y + b.half.y || Mathf.Abs(d.z) > a.half.z + b.half.z)
            {
                return false;
            }
            if (a.sphere && b.sphere)
            {
                float r = a.radius + b.radius;
                return d.sqrMagnitude <= r * r;
            }
            if (a.sphere || b.sphere)
            {
                Shape sphere = a.sphere ? a : b, box = a.sphere ? b : a;
                Vector3 lo = box.center - box.half, hi = box.center + box.half;
                Vector3 p = sphere.center;
                Vector3 nearest = new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
                return (nearest - p).sqrMagnitude <= sphere.radius * sphere.radius;
            }
            return true;
        }

        /// <summary>One physics step: new overlaps raise Enter, lasting ones Stay (triggers), ended ones
        /// Exit (triggers). A contact whose collider was disabled or destroyed ends without Exit.</summary>
        internal static void Step()
        {
            List<Shape> shapes = ActiveShapes();
            shapes.Sort((p, q) => (p.center.x - p.half.x).CompareTo(q.center.x - q.half.x));
            var current = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < shapes.Count; i++)
            {
                Shape a = shapes[i];
                float maxX = a.center.x + a.half.x;
                for (int j = i + 1; j < shapes.Count && shapes[j].center.x - shapes[j].half.x <= maxX; j++)
                {
                    Shape b = shapes[j];
                    if (ignored[a.collider.go.layer, b.collider.go.layer] || (a.body != null && a.body == (object)b.body) || !Overlap(a, b))
                    {
                        continue;
                    }
                    bool trigger = a.collider.isTrigger || b.collider.isTrigger;
                    // Here a trigger pair needs no rigidbody, and a solid pair needs a rigidbody
                    // on either side, kinematic or not. Unity raises trigger messages only when
                    // one side has a rigidbody, and collision messages only when one side has a
                    // non-kinematic rigidbody.
                    if (!trigger && a.body == null && b.body == null)
                    {
                        continue;
                    }
                    int ia = a.collider.GetInstanceID(), ib = b.collider.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    current[key] = new Contact { a = a.collider, b = b.collider, trigger = trigger };
                }
            }
            var previous = contacts;
            contacts = current;
            foreach (var pair in current)
            {
                Contact c = pair.Value;
                // Solid contacts raise only OnCollisionEnter here: a lasting or ended solid
                // contact sends nothing, where Unity also sends OnCollisionStay and
                // OnCollisionExit.
                if (previous.TryGetValue(pair.Key, out Contact old) && old.trigger == c.trigger)
                {
                    if (c.trigger)
                    {
                        Dispatch(c, "OnTriggerStay");
                    }
                }
                else
                {
                    Dispatch(c, c.trigger ? "OnTriggerEnter" : "OnCollisionEnter");
                }
            }
            foreach (var pair in previous)
            {
                Contact c = pair.Value;
                if (!current.ContainsKey(pair.Key) && c.trigger && Takes(c.a, out _) && Takes(c.b, out _))
                {
                    Dispatch(c, "OnTriggerExit");
                }
            }
        }

        private static void Dispatch(Contact c, string message)
        {
            bool collision = message == "OnCollisionEnter";
            Send(c.a, message, collision ? (object)new Collision(c.b) : c.b);
            Send(c.b, message, collision ? (object)new Collision(c.a) : c.a);
        }

        /// <summary>Physics messages go to every MonoBehaviour (enabled or not) on the collider's object
        /// and on its rigidbody's object if that is another one.</summary>
        private static void Send(Collider self, string message, object other)
        {
            if (self.isDestroyed || self.go == null || !self.go.activeInHierarchy)
            {
                return;
            }
            Messages.SendToObject(self.go, message, other, true);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.go != self.go)
            {
                Messages.SendToObject(body.go, message, other, true);
            }
        }

        /// <summary>The nearest collider hit by the ray within maxDistance on the layers of layerMask
        /// (triggers included, as Unity's default; a ray starting inside a collider does not hit it).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            bool hit = false;
            foreach (Shape s in ActiveShapes())
            {
                if ((layerMask & (1 << s.collider.go.layer)) == 0)
                {
                    continue;
                }
                if (Intersect(ray, s, out float distance, out Vector3 normal) && distance <= maxDistance && (!hit || distance < hitInfo.distance))
                {
                    hit = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(distance), normal = normal, distance = distance, collider = s.collider };
                }
            }
            return hit;
        }

        private static bool Intersect(Ray ray, Shape s, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 o = ray.origin, d = ray.direction;
            if (s.sphere)
            {
                Vector3 m = o - s.center;
                float b = Vector3.Dot(m, d), c = m.sqrMagnitude - s.radius * s.radius;
                float disc = b * b - c;
                if (c <= 0f || b > 0f || disc < 0f)
                {
                    return false;
                }
                distance = -b - Mathf.Sqrt(disc);
                normal = (ray.GetPoint(distance) - s.center).normalized;
                return true;
            }
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axisHit = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = Axis(o, axis), da = Axis(d, axis), lo = Axis(s.center, axis) - Axis(s.half, axis), hi = Axis(s.center, axis) + Axis(s.half, axis);
                if (Mathf.Abs(da) < 1e-8f)
                {
                    if (oa < lo || oa > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axisHit = axis;
                }
                tMax = Mathf.Min(tMax, t2);
            }
            if (tMin > tMax || tMin < 0f)
            {
                return false;
            }
            distance = tMin;
            float sign = Axis(d, axisHit) > 0f ? -1f : 1f;
            normal = new Vector3(axisHit == 0 ? sign : 0f, axisHit == 1 ? sign : 0f, axisHit == 2 ? sign : 0f);
            return true;
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }
}
