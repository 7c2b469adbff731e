/*
 * Grows the Omega Blaster projectile over its grow duration, scaling the blast radius, collision
 * radius, explosion effect scale and ghost particles together from one scale value. A timer
 * created in Awake is advanced in Update and calls OnGrowUpdate, which lerps between the start and
 * end scale. On the server, Awake also sets up a Tesla proximity beam that keeps striking targets
 * near the projectile. The collider stays disabled until growth finishes, unless the grow duration
 * is zero.
 */
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using NS_KingModUtilities;

namespace NS_Broly
{
    public class OmegaBlasterProjectileGrow : MonoBehaviour
    {
        /// <summary>
        /// These public fields are set on the prefab in OmegaBlasterSkill.SetupProjectiles and read
        /// by Awake on each spawned copy.
        /// </summary>
        public float m_growDuration;
        public float m_startScale;
        public float m_endScale;
        public float m_baseBlastRadius;
        public float m_baseProjectileCollisionRadius;

        ProjectileImpactExplosion m_impact;
        ProjectileController m_controller;
        OnProjectileDestroyComponent m_onDestroyComponent;
        ParticleEffectScaler m_particleEffectScaler;
        SphereCollider m_sphereCollider;
        ProjectileProximityBeamController m_projectileProximityBeamController;
        float m_scale;
        Timer m_growTimer;
        /// <summary>
        /// With base radius 1 and scale 20, this gives 20.
        /// </summary>
        float CurrentCollisionScale => m_baseProjectileCollisionRadius * m_scale;

        void Awake()
        {
            m_impact = GetComponent<ProjectileImpactExplosion>();
            m_controller = GetComponent<ProjectileController>();
            m_onDestroyComponent = GetComponent<OnProjectileDestroyComponent>();
            m_sphereCollider = GetComponent<SphereCollider>();
            m_projectileProximityBeamController = GetComponent<ProjectileProximityBeamController>();

            m_growTimer = new Timer(m_growDuration, null, null, OnGrowUpdate);
            m_growTimer.Restart();

            // The beam controller is configured only on the server, and one is added if the prefab
            // lacks it.
            if (NetworkServer.active)
            {
                if (m_projectileProximityBeamController == null)
                    m_projectileProximityBeamController = gameObject.AddComponent<ProjectileProximityBeamController>();

                m_projectileProximityBeamController.enabled = true;
                m_projectileProximityBeamController.lightningType = RoR2.Orbs.LightningOrb.LightningType.Tesla;
                m_projectileProximityBeamController.attackInterval = OmegaBlasterSkill.ProjectileProximityDamageFrequency;
                m_projectileProximityBeamController.listClearInterval = 0f;
                m_projectileProximityBeamController.damageCoefficient = OmegaBlasterSkill.ProjectileProximityDamageMult;
                // attackFireCount of 1000 and listClearInterval of 0 let the beam keep hitting
                // targets every 0.25 s, each hit at 0.1 of the projectile's damage.
                m_projectileProximityBeamController.attackFireCount = 1000;
            }
        }

        void Update()
        {
            m_growTimer.Update(Time.deltaTime);
            // The projectile cannot collide while growing, so it only starts exploding on contact
            // once it is full size.
            m_sphereCollider.enabled = m_growTimer.HasElapsed() || m_growDuration == 0f;
        }

        void OnGrowUpdate()
        {
            // Set from m_scale stored by the previous ApplyScale call, so the beam range trails
            // the visible size by one update.
            m_projectileProximityBeamController.attackRange = CurrentCollisionScale;
            // With start 0.25 and end 20, an inverse ratio of 0.5 gives 10.125.
            ApplyScale(Mathf.Lerp(m_startScale, m_endScale, m_growTimer.GetRatioInverse()));
        }

        void ApplyScale(float scale)
        {
            m_scale = scale;

            if (m_impact != null)
                m_impact.blastRadius = m_baseBlastRadius * scale;

            if (m_onDestroyComponent != null)
                m_onDestroyComponent.explosionFxScale = scale;

            if (m_sphereCollider != null)
                m_sphereCollider.radius = m_baseProjectileCollisionRadius * scale;

            // A dedicated server spawns no ghost, so only the visuals below need one.
            if (m_controller == null || m_controller.ghost == null)
                return;

            if (m_particleEffectScaler == null)
                m_particleEffectScaler = m_controller.ghost.GetComponent<ParticleEffectScaler>();

            // The first time the scaler is added this update returns early, so the visuals are not
            // scaled that frame.
            if (m_particleEffectScaler == null)
            {
                m_particleEffectScaler = m_controller.ghost.gameObject.AddComponent<ParticleEffectScaler>();

                return;
            }


            m_particleEffectScaler.SetScale(scale);
        }
    }
}
