// Game stand-in (RoR2.Projectile, RoR2.Orbs): lightning types, the projectile catalog, ghosts, firing, flight, impact
// and proximity zaps.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.Orbs
{
    public class LightningOrb
    {
        public enum LightningType { Ukulele, Tesla }
    }
}

namespace RoR2.Projectile
{
    public static class ProjectileCatalog
    {
        private static readonly List<GameObject> s_prefabs = new List<GameObject>();

        public static void Register(GameObject prefab)
        {
            s_prefabs.RemoveAll(p => p.name == prefab.name);
            s_prefabs.Add(prefab);
            ProjectileController controller = prefab.GetComponent<ProjectileController>();
            Debug.Log($"projectile registered {prefab.name}: ghost {controller?.ghostPrefab?.name ?? "none"}, damage type {prefab.GetComponent<ProjectileDamage>()?.damageType}");
        }

        public static int FindProjectileIndex(string name) => s_prefabs.FindIndex(p => p.name == name);
        public static GameObject GetProjectilePrefab(int index) => index >= 0 && index < s_prefabs.Count ? s_prefabs[index] : null;
    }

    public class ProjectileGhostController : MonoBehaviour { }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject ghostPrefab;
        public GameObject owner;
        public float procCoefficient = 1f;
        public ProjectileGhostController ghost { get; private set; }

        private void Start()
        {
            if (ghostPrefab == null)
                return;
            // In this stub the ghost is parented to the projectile; the game keeps the ghost a
            // separate object that follows the projectile.
            GameObject ghostObject = Instantiate(ghostPrefab, transform.position, transform.rotation);
            ghostObject.transform.SetParent(transform);
            ghost = ghostObject.GetComponent<ProjectileGhostController>() ?? ghostObject.AddComponent<ProjectileGhostController>();
        }

        public TeamIndex teamIndex => owner != null && owner.GetComponent<TeamComponent>() != null ? owner.GetComponent<TeamComponent>().teamIndex : TeamIndex.Neutral;

        /// <summary>Hurt boxes of the living enemies of the owner.</summary>
        internal IEnumerable<HurtBox> EnemyHurtBoxes(Vector3 center, float radius) =>
            Physics.OverlapSphere(center, radius, LayerIndex.entityPrecise.mask).Select(c => c.GetComponent<HurtBox>())
                .Where(h => h != null && h.healthComponent != null && h.healthComponent.alive && h.healthComponent.gameObject != owner
                    && (h.teamIndex != teamIndex || FriendlyFireManager.friendlyFireMode != FriendlyFireManager.FriendlyFireMode.Off))
                .GroupBy(h => h.healthComponent).Select(g => g.First());
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    /// <summary>Flies along its forward at its speed each fixed step.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed = 20f;
        /// <summary>
        /// In this stub lifetime is never read and nothing here ends the flight; the game's
        /// ProjectileSimple destroys the projectile when its lifetime runs out.
        /// </summary>
        public float lifetime = 5f;

        private void FixedUpdate() => transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
    }

    /// <summary>Detonates on touching an enemy hurt box or sinking into the world, or at the end of its lifetime.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius = 1f;
        public float blastDamageCoefficient = 1f;
        public float lifetime = 5f;
        public GameObject impactEffect;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld = true;
        private float m_age;
        private bool m_exploded;

        private void FixedUpdate()
        {
            if (m_exploded)
                return;
            m_age += Time.fixedDeltaTime;
            SphereCollider sphere = GetComponent<SphereCollider>();
            ProjectileController controller = GetComponent<ProjectileController>();
            bool touching = false;
            if (sphere != null && sphere.enabled)
            {
                float radius = sphere.radius;
                touching = (destroyOnEnemy && controller.EnemyHurtBoxes(transform.position, radius).Any())
                    || (destroyOnWorld && Physics.OverlapSphere(transform.position, radius, LayerIndex.world.mask)
                        .Any(c => (c.ClosestPoint(transform.position) - transform.position).magnitude < radius - 1E-3f));
            }
            if (touching || m_age >= lifetime)
                Detonate();
        }

        public void Detonate()
        {
            m_exploded = true;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            Debug.Log($"projectile exploded {name} at {transform.position}, radius {blastRadius:0.##}");
            if (impactEffect != null)
                EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            foreach (HurtBox hurtBox in controller.EnemyHurtBoxes(transform.position, blastRadius).ToArray())
            {
                // The force set on ProjectileDamage is never applied in this stub, whereas the
                // game's blast pushes the bodies it hits.
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    damage = projectileDamage.damage * blastDamageCoefficient, crit = projectileDamage.crit, attacker = controller.owner,
                    inflictor = gameObject, position = transform.position, damageType = projectileDamage.damageType,
                    procCoefficient = controller.procCoefficient,
                });
            }
            Destroy(gameObject);
        }
    }

    /// <summary>While enabled, every attackInterval it zaps up to attackFireCount enemies within attackRange.</summary>
    public class ProjectileProximityBeamController : MonoBehaviour
    {
        public float attackInterval = 1f;
        /// <summary>
        /// In this stub listClearInterval is never read, so the same enemy can be zapped every
        /// interval; the game's controller skips recent targets until this interval clears its
        /// list.
        /// </summary>
        public float listClearInterval = 3f;
        public int attackFireCount = 1;
        public float attackRange = 20f;
        public float damageCoefficient = 1f;
        public Orbs.LightningOrb.LightningType lightningType = Orbs.LightningOrb.LightningType.Ukulele;
        private float m_attackTimer;

        private void FixedUpdate()
        {
            m_attackTimer -= Time.fixedDeltaTime;
            if (m_attackTimer > 0f)
                return;
            m_attackTimer += attackInterval;
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            foreach (HurtBox hurtBox in controller.EnemyHurtBoxes(transform.position, attackRange).Take(attackFireCount).ToArray())
            {
                Debug.Log($"zap ({lightningType}) {name} -> {hurtBox.healthComponent.name}");
                // Damage lands at once in this stub, with no lightning orb travelling to the
                // target as in the game.
                hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    damage = projectileDamage.damage * damageCoefficient, crit = projectileDamage.crit, attacker = controller.owner,
                    inflictor = gameObject, position = hurtBox.transform.position, damageType = projectileDamage.damageType,
                });
            }
        }
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// The target argument is ignored in this stub.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            GameObject projectile = Object.Instantiate(prefab, position, rotation);
            projectile.name = prefab.name;
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            controller.owner = owner;
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.force = force;
            projectileDamage.crit = crit;
            projectileDamage.damageColorIndex = damageColorIndex;
            if (speedOverride >= 0f && projectile.GetComponent<ProjectileSimple>() != null)
                projectile.GetComponent<ProjectileSimple>().desiredForwardSpeed = speedOverride;
            Debug.Log($"projectile fired {prefab.name} by {owner?.name} at {position} toward {rotation * Vector3.forward}, damage {damage:0.##}{(crit ? " crit" : "")}, speed {projectile.GetComponent<ProjectileSimple>()?.desiredForwardSpeed:0.##}");
        }
    }
}
