// Stand-in for Unity's 2D physics: box colliders and the queries on them are computed; bodies
// keep their velocity but are not simulated, and contacts are the host's to deliver.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal abstract void GetBox(out Vector2 min, out Vector2 max);
    }

    /// <summary>A world box centred at the object's position plus offset, sized by size and the world scale; rotation is ignored.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 offset;

        internal override void GetBox(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 center = (Vector2)transform.position + new Vector2(offset.x * scale.x, offset.y * scale.y);
            Vector2 half = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) * 0.5f;
            min = center - half;
            max = center + half;
        }
    }

    /// <summary>Bodies have Unity's default mass of 1.</summary>
    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        public float angularVelocity;

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>
        /// Moves the body at once in this stub, unlike Unity, which moves it during the next
        /// physics step, so there position keeps its old value until then.
        /// </summary>
        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }

        /// <summary>
        /// Changes linearVelocity immediately, treating mass as 1 and scaling Force mode by
        /// fixedDeltaTime; Unity instead applies both modes at the next physics step and divides by
        /// the body's mass. Example: force (0, 50) in Force mode adds (0, 1) at the default 0.02
        /// step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            linearVelocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    /// <summary>A contact as the host delivers it to OnCollisionStay2D / OnCollisionExit2D.</summary>
    public class Collision2D
    {
        private readonly ContactPoint2D[] contacts;

        public Collision2D(Collider2D collider, params Vector2[] contactNormals)
        {
            this.collider = collider;
            contacts = contactNormals.Select(n => new ContactPoint2D { normal = n }).ToArray();
        }

        public Collider2D collider { get; }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }

        public Rigidbody2D rigidbody
        {
            get { return collider.GetComponentInParent<Rigidbody2D>(); }
        }

        public ContactPoint2D GetContact(int index)
        {
            return contacts[index];
        }
    }

    public static class Physics2D
    {
        private const int DefaultRaycastLayers = ~(1 << 2);
        private static readonly HashSet<(int, int)> ignoredLayerPairs = new HashSet<(int, int)>();

        /// <summary>
        /// Read-only and never applied in this stub, since bodies are not simulated; Unity's
        /// Physics2D.gravity can be set and pulls dynamic bodies every step.
        /// </summary>
        public static Vector2 gravity { get; } = new Vector2(0f, -9.81f);

        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            return Engine.FindAll<Collider2D>().Where(c => c.isEnabled && (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        /// <summary>The nearest box hit; a ray that starts inside a box hits it at distance 0.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = new RaycastHit2D();
            Vector2 dir = direction.normalized;
            if (dir == Vector2.zero)
            {
                return best;
            }
            foreach (Collider2D c in Colliders(layerMask))
            {
                c.GetBox(out Vector2 min, out Vector2 max);
                if (!Intersect(origin, dir, min, max, out float t, out Vector2 normal) || t > distance)
                {
                    continue;
                }
                if (best.collider == null || t < best.distance)
                {
                    best = new RaycastHit2D { collider = c, point = origin + dir * t, normal = normal, distance = t };
                }
            }
            return best;
        }

        private static bool Intersect(Vector2 origin, Vector2 dir, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -dir;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y;
                float hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    normal = axis == 0 ? new Vector2(-Math.Sign(d), 0f) : new Vector2(0f, -Math.Sign(d));
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || far < 0f)
            {
                return false;
            }
            if (near <= 0f)
            {
                normal = -dir;
                return true;
            }
            t = near;
            return true;
        }

        /// <summary>A box that touches the circle, or null.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in Colliders(layerMask))
            {
                c.GetBox(out Vector2 min, out Vector2 max);
                Vector2 closest = new Vector2(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y));
                if ((closest - point).sqrMagnitude <= radius * radius)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>Every box that touches the given box; the angle is ignored.</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Vector2 half = size * 0.5f;
            return Colliders(layerMask).Where(c =>
            {
                c.GetBox(out Vector2 min, out Vector2 max);
                return min.x <= point.x + half.x && max.x >= point.x - half.x && min.y <= point.y + half.y && max.y >= point.y - half.y;
            }).ToArray();
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            (int, int) pair = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore)
            {
                ignoredLayerPairs.Add(pair);
            }
            else
            {
                ignoredLayerPairs.Remove(pair);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayerPairs.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
        }

        internal static void Reset()
        {
            ignoredLayerPairs.Clear();
        }
    }
}
