// Stand-in for Unity's physics (UnityEngine): sphere and box colliders, rigidbodies integrated each fixed
// step, OverlapSphere, Raycast and the collision and trigger messages. Plain: no solver, colliders overlap.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Impulse }

    public abstract class Collider : Component
    {
        public bool isTrigger;

        // Расстояние от точки до коллайдера (0 внутри)
        internal abstract float Gap(Vector3 point);

        /// <summary>
        /// Two boxes never touch in this stub, since only a sphere's radius is checked, while Unity
        /// detects box-box contact as well.
        /// </summary>
        internal bool Touches(Collider other) =>
            other is SphereCollider s ? Gap(s.transform.position) <= s.radius
            : this is SphereCollider own && other.Gap(transform.position) <= own.radius;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float Gap(Vector3 point) => Mathf.Max(Vector3.Distance(point, transform.position) - radius, 0f);
    }

    // Коробка по осям мира вокруг своего объекта
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The size is used as it is, without the transform's scale, whereas Unity scales a box
        /// collider with its object.
        /// </summary>
        internal override float Gap(Vector3 point)
        {
            Vector3 d = point - transform.position;
            float Out(float v, float half) => Mathf.Max(Mathf.Abs(v) - half, 0f);
            return new Vector3(Out(d.x, size.x / 2f), Out(d.y, size.y / 2f), Out(d.z, size.z / 2f)).magnitude;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public float linearDamping;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        Vector3 force;

        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Impulse) linearVelocity += f / mass;
            else force += f;
        }

        internal void Step(float dt)
        {
            if (!isKinematic)
            {
                if (useGravity) linearVelocity += Physics.gravity * dt;
                linearVelocity += force / mass * dt;
                linearVelocity *= 1f / (1f + dt * linearDamping);
                transform.position += linearVelocity * dt;
            }
            force = Vector3.zero;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Collision
    {
        public Collision(Collider collider) { this.collider = collider; }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders(int layerMask) =>
            Host.Active().SelectMany(g => g.components.OfType<Collider>()).Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0) =>
            Colliders(layerMask).Where(c => c.Gap(position) <= radius).ToArray();

        // Лучи видят только сферы; коллайдер, в котором начинается луч, не задевается
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            Vector3 dir = direction.normalized;
            foreach (SphereCollider s in Colliders(~0).OfType<SphereCollider>())
            {
                Vector3 toCenter = s.transform.position - origin;
                if (toCenter.magnitude <= s.radius) continue;
                float along = Vector3.Dot(toCenter, dir);
                float miss = toCenter.sqrMagnitude - along * along;
                if (along < 0f || miss > s.radius * s.radius) continue;
                float distance = along - System.MathF.Sqrt(s.radius * s.radius - miss);
                if (distance <= maxDistance && distance < hitInfo.distance) hitInfo = new RaycastHit { collider = s, distance = distance };
            }
            return hitInfo.collider != null;
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Host.Active().SelectMany(g => g.components.OfType<Rigidbody>()).ToList()) rb.Step(dt);

            List<Collider> all = Colliders(~0).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject || a.destroyed || b.destroyed || !a.Touches(b)) continue;
                    if (a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null) continue;
                    var pair = a.id < b.id ? (a, b) : (b, a);
                    now.Add(pair);
                    bool entered = !touching.Contains(pair);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (entered) Tell(a, b, "OnTriggerEnter", false);
                        Tell(a, b, "OnTriggerStay", false);
                    }
                    else if (entered) Tell(a, b, "OnCollisionEnter", true);
                }
            touching = now;
        }

        static void Tell(Collider a, Collider b, string message, bool collision)
        {
            foreach (Behaviour s in a.gameObject.components.OfType<Behaviour>().ToList()) Host.Send(s, message, collision ? new Collision(b) : b);
            foreach (Behaviour s in b.gameObject.components.OfType<Behaviour>().ToList()) Host.Send(s, message, collision ? new Collision(a) : a);
        }

        internal static void Clear() => touching.Clear();
    }
}
