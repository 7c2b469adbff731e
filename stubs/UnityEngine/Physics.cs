// Engine stand-in (UnityEngine): colliders and the physics queries, which test the live colliders by layer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center = Vector3.zero;
        public abstract Vector3 ClosestPoint(Vector3 position);
        protected Vector3 worldCenter => transform.position + transform.rotation * center;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 d = position - worldCenter;
            float r = radius * transform.lossyScale.x;
            return d.magnitude <= r ? position : worldCenter + d.normalized * r;
        }
    }

    /// <summary>Upright capsule.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public override Vector3 ClosestPoint(Vector3 position)
        {
            float half = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 c = worldCenter;
            Vector3 axis = new Vector3(c.x, Mathf.Clamp(position.y, c.y - half, c.y + half), c.z);
            Vector3 d = position - axis;
            return d.magnitude <= radius ? position : axis + d.normalized * radius;
        }
    }

    /// <summary>Axis-aligned box.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = worldCenter, h = size * 0.5f;
            return new Vector3(Mathf.Clamp(position.x, c.x - h.x, c.x + h.x), Mathf.Clamp(position.y, c.y - h.y, c.y + h.y), Mathf.Clamp(position.z, c.z - h.z, c.z + h.z));
        }
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int layerMask) =>
            SceneManager.objects.Where(go => go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                .SelectMany(go => go.GetComponents<Collider>()).Where(c => c.enabled);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();

        /// <summary>Sweeps the sphere in small steps and reports the first collider it touches.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            direction.Normalize();
            Collider[] colliders = Colliders(layerMask).ToArray();
            const float step = 0.05f;
            for (float travelled = 0f; ; travelled = Mathf.Min(maxDistance, travelled + step))
            {
                Vector3 p = origin + direction * travelled;
                foreach (Collider c in colliders)
                {
                    Vector3 closest = c.ClosestPoint(p);
                    if ((closest - p).magnitude > radius) continue;
                    Vector3 normal = (p - closest).normalized;
                    hitInfo = new RaycastHit { point = closest, normal = normal == Vector3.zero ? -direction : normal, distance = travelled, collider = c };
                    return true;
                }
                if (travelled >= maxDistance) return false;
            }
        }
    }
}
