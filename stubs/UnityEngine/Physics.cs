// Engine stand-in (UnityEngine): colliders, and the physics queries with their hit results, which test the live
// colliders by layer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Ignore keeps the engine's number; the queries here take no triggers either way.</summary>
    public enum QueryTriggerInteraction { Ignore = 1 }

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
            Vector3 offset = position - worldCenter;
            // Only the x scale counts here; Unity sizes a sphere by its largest scale axis.
            float worldRadius = radius * transform.lossyScale.x;
            return offset.magnitude <= worldRadius ? position : worldCenter + offset.normalized * worldRadius;
        }
    }

    /// <summary>Upright capsule.</summary>
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// Scale and rotation are ignored, unlike Unity, which applies both and also allows
        /// capsules lying along x or z.
        /// </summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            float half = Mathf.Max(0f, height * 0.5f - radius);
            Vector3 middle = worldCenter;
            Vector3 axisPoint = new Vector3(middle.x, Mathf.Clamp(position.y, middle.y - half, middle.y + half), middle.z);
            Vector3 offset = position - axisPoint;
            return offset.magnitude <= radius ? position : axisPoint + offset.normalized * radius;
        }
    }

    /// <summary>Axis-aligned box.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        /// <summary>
        /// Scale is ignored here; Unity's box grows with the transform's scale.
        /// </summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 middle = worldCenter, half = size * 0.5f;
            return new Vector3(Mathf.Clamp(position.x, middle.x - half.x, middle.x + half.x), Mathf.Clamp(position.y, middle.y - half.y, middle.y + half.y),
                Mathf.Clamp(position.z, middle.z - half.z, middle.z + half.z));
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
                Vector3 sphereCenter = origin + direction * travelled;
                foreach (Collider collider in colliders)
                {
                    Vector3 closest = collider.ClosestPoint(sphereCenter);
                    // Overlaps at the origin count as hits at distance 0 here; Unity's SphereCast
                    // ignores colliders it already overlaps at the start.
                    if ((closest - sphereCenter).magnitude > radius)
                        continue;
                    Vector3 normal = (sphereCenter - closest).normalized;
                    hitInfo = new RaycastHit { point = closest, normal = normal == Vector3.zero ? -direction : normal, distance = travelled, collider = collider };
                    return true;
                }
                if (travelled >= maxDistance)
                    return false;
            }
        }
    }
}
