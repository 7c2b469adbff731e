/*
 * Runs the legendary transformation cutscene on the authority. Ki is locked and the camera
 * steadily zooms out, with an aura and shake starting at STARTING_EFFECT_TIME. At
 * STARTING_EXPLOSION_TIME an explosion spawns, grows each frame, drives a fullscreen colour grade
 * and can damage everything nearby. Public fields are set by BrolyTransformationHandler before the
 * state is entered, so the full and fast versions share this code with different timings. Update
 * advances every timer by frame time, and m_ppTimer only starts when the explosion restarts it.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using NS_KingModUtilities;
using NS_KingModUtilities.Networking;
using EntityStates;
using EntityStates.Huntress;

namespace NS_Broly {
    public class LegendarySuperSaiyanTransformationCutsceneState : TransformationCutsceneState {
        /// <summary>
        /// Multiplier on the original camera offset; each ZoomOutCamera call adds 0.05, so ten
        /// calls give 1.5.
        /// </summary>
        private float m_currentCameraScale = 1f;
        /// <summary>
        /// Scale applied to the explosion effect, starting at 1 and growing after the explosion.
        /// </summary>
        private float m_currentExplosionScale = 1f;

        public float STARTING_EFFECT_TIME = 1.9f;
        public float STARTING_EXPLOSION_TIME = 6.6f;
        public float EXPLOSION_SCALING_PER_SECOND = 1f;
        public float COLOR_GRADE_TIME = 2f;

        public float EXPLOSION_DAMAGE_MULT = 10f;
        public float EXPLOSION_DAMAGE_RADIUS = 35f;
        public bool m_dealDamage = true;

        public uint SOUND_ID_TO_PLAY = BrolySounds.brl_transform_lssj_cutscene_start;

        private Timer m_cameraTimer;
        private Timer m_firstEffectTimer;
        private Timer m_explosionTimer;
        private Timer m_ppTimer;

        private GameObject m_explosionFX;

        public override void OnEnter() {
            base.OnEnter();
            // Timers are created only past this point, so Update returns early on other instances
            // before touching them.
            if (!isAuthority) {
                return;
            }

            // Ki stays locked for the whole cutscene and is released in OnExit.
            GetKiHandler().SetLockCurrentKi(true);

            m_cameraTimer = new Timer(0.2f, ZoomOutCamera, null, null, true);
            m_cameraTimer.Restart();

            m_firstEffectTimer = new Timer(STARTING_EFFECT_TIME, PlayFirstEffect, null, null);
            m_firstEffectTimer.Restart();

            m_explosionTimer = new Timer(STARTING_EXPLOSION_TIME, PlayFirstExplosionEffect, null, null);
            m_explosionTimer.Restart();

            // Created but not restarted; PlayFirstExplosionEffect restarts it so the colour grade
            // begins with the explosion.
            m_ppTimer = new Timer(COLOR_GRADE_TIME, null, null, UpdatePPEffects);

            GetNetworkHandler().PlaySoundNetworked(gameObject, SOUND_ID_TO_PLAY, 100, true);

            AddCameraPositionOverride(GetCalculatedOriginalCameraPosition(out bool _) * 2f, nameof(LegendarySuperSaiyanTransformationCutsceneState));

            Wave timerVib = new Wave {
                amplitude = 0.05f,
                frequency = 90f,
                cycleOffset = 0f
            };
            // A light shake lasts until the first effect time.
            ShakeEmitter.CreateSimpleShakeEmitter(transform.position, timerVib, STARTING_EFFECT_TIME, 1000f, false);
        }

        public override void Update() {
            base.Update();
            if (!isAuthority) {
                return;
            }

            FullscreenColorGrade.Tick();

            m_cameraTimer.Update(Time.deltaTime);
            m_firstEffectTimer.Update(Time.deltaTime);
            m_explosionTimer.Update(Time.deltaTime);

            m_ppTimer.Update(Time.deltaTime);

            // Scale is applied before it grows, so it reads 1 on the first frame and about 3 two
            // seconds later at the default rate.
            if (m_explosionTimer.HasElapsed() && m_explosionFX != null) {
                CharacterModSkillState.ScaleFxViaParticleEffectScaler(m_explosionFX, m_currentExplosionScale);
                m_currentExplosionScale += EXPLOSION_SCALING_PER_SECOND * Time.deltaTime;
            }

            // The camera offset is refreshed with the growing scale only until the transformation
            // time.
            if (fixedAge <= m_transformationTime) {
                AddCameraPositionOverride(GetCalculatedOriginalCameraPosition(out bool _) * m_currentCameraScale, nameof(LegendarySuperSaiyanTransformationCutsceneState));
            }
        }

        public override void OnExit() {
            // Unlike the setup in OnEnter, these run on every instance.
            base.OnExit();

            GetKiHandler().SetLockCurrentKi(false);

            FullscreenColorGrade.End();
        }

        private void UpdatePPEffects() {
            // Does nothing until the explosion effect exists, since the colour grade is tied to
            // it.
            if (m_explosionFX == null) {
                return;
            }

            float t = m_ppTimer.GetRatioInverse();

            float hue = 33f;
            float saturation = 0f;
            float exposure = 0f;
            float vignette = 0f;

            // First half: full vignette, with exposure rising to 80; at t = 0.25, exposure is 40.
            if (t < 0.5f) {
                // First half
                float f = t / 0.5f;
                vignette = 1f;
                saturation = 0f;
                exposure = Mathf.Lerp(0f, 80f, f);
            } else {
                // Second half
                float f = (t - 0.5f) / 0.5f;
                saturation = Mathf.Lerp(0f, -75f, f);
                exposure = Mathf.Lerp(80f, 0f, f);
                vignette = Mathf.Lerp(1f, 0f, f);
            }

            FullscreenColorGrade.Apply(m_explosionFX, hue, saturation, exposure, vignette);
        }

        private void ZoomOutCamera() {
            m_currentCameraScale += 0.05f;
        }

        private void PlayFirstEffect() {
            // The aura and networked effect last for the remaining cutscene time, which in the
            // full version is 9 - 1.9 = 7.1 s.
            GetTransformationHandler().CreateStartAura(BrolyAssets.LSSJ_Cutscene_start, cutsceneTime - fixedAge);
            GetNetworkHandler().SpawnFXNetworked(BrolyAssets.LSSJ_Cutscene_start, transform.position, Quaternion.identity, cutsceneTime - fixedAge);

            Wave timerVib = new Wave {
                amplitude = 0.1f,
                frequency = 180f,
                cycleOffset = 0f
            };
            ShakeEmitter.CreateSimpleShakeEmitter(transform.position, timerVib, cutsceneTime - fixedAge, 1000f, false);
        }

        private void PlayFirstExplosionEffect() {
            Wave explodeVib = new Wave {
                amplitude = 2f,
                frequency = 180f,
                cycleOffset = 0f
            };
            ShakeEmitter.CreateSimpleShakeEmitter(transform.position, explodeVib, 2, 1000f, true);

            // Spawned locally to keep a handle for scaling and colour grading, and separately over
            // the network.
            m_explosionFX = MainPlugin.SpawnFX(BrolyAssets.LSSJ_Transformation_Explosion_FX, transform.position, Quaternion.identity, 5f);
            GetNetworkHandler().SpawnFXNetworked(BrolyAssets.LSSJ_Transformation_Explosion_FX, transform.position, Quaternion.identity, 5f);

            FullscreenColorGrade.Begin(m_explosionFX);
            GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.explosion_1);

            m_ppTimer.Restart();

            AddCameraPositionOverride(GetCalculatedOriginalCameraPosition(out bool _) * 4f, nameof(LegendarySuperSaiyanTransformationCutsceneState));

            // The fast cutscene turns this off, so only the full one deals 10× damage within 35
            // units.
            if (m_dealDamage) {
                ColliderDamage(Physics.OverlapSphere(transform.position, EXPLOSION_DAMAGE_RADIUS, LayerIndex.entityPrecise.mask), EXPLOSION_DAMAGE_MULT, 1f, 0f);
            }
        }

        protected override void OnTransformed() {
            base.OnTransformed();
            // Restores the camera once the transformation applies.
            ResetCameraPosition();
        }
    }
}
