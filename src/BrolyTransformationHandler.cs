/*
 * Customises how the transformations start: which voice plays, which cutscene runs, when the
 * legendary forms may be chosen and what plays on the first transformation. Everywhere in this
 * class, the two legendary states are handled as one case through IsLegendarySuperSaiyan.
 * Legendary forms require overflowing ki and never transform instantly. They run a full cutscene
 * the first time and a short one once RuntimeValues.HasBeenUsed is set. Forms not named here fall
 * through to TransformationHandler.
 */
using EntityStates;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NS_Broly {
    public class BrolyTransformationHandler : TransformationHandler {
        public static bool IsLegendarySuperSaiyan(TransformationState tState) {
            return tState is TLegendarySuperSaiyan || tState is TLegendarySuperSaiyan3;
        }

        /// <summary>
        /// The A-type form gets a voice when its cutscene is triggered, and legendary forms get
        /// their own cutscene sound, so only the other forms play the medium yell here.
        /// </summary>
        public override void OnStartTransforming(TransformationState tState) {
            if (tState is TSuperSaiyanAType) {
                return;
            }

            if (IsLegendarySuperSaiyan(tState)) {
                // Let the long/fast cutscene play its own one-off charge sound.
                return;
            }

            GetNetworkHandler().PlaySoundNetworked(gameObject, BrolySounds.brl_medium_yell_voices, 100, true);
        }

        protected override void TriggerCutsceneTransformation(MainTransformationState mTState, int nextETransformationStateIdx) {
            if (mTState is TSuperSaiyanAType) {
                TriggerSuperSaiyanACutscene(mTState, nextETransformationStateIdx);
                return;
            }

            // Legendary forms play the long cutscene on first use and a roughly one-second version
            // afterwards.
            if (IsLegendarySuperSaiyan(mTState)) {
                if (mTState.RuntimeValues.HasBeenUsed) {
                    TriggerLegendarySuperSaiyanCutscene_Fast(mTState, nextETransformationStateIdx);
                } else {
                    TriggerLegendarySuperSaiyanCutscene(mTState, nextETransformationStateIdx);
                }

                return;
            }

            base.TriggerCutsceneTransformation(mTState, nextETransformationStateIdx);
        }

        private void TriggerSuperSaiyanACutscene(MainTransformationState mTState, int tIndex) {
            GetNetworkHandler().PlaySoundNetworked(gameObject, BrolySounds.brl_transform_ssja_voice, 100, true);
            DoCutsceneGenericTransformation(tIndex, 2f, 0.8f, "SSJA_Transform", true);
        }

        private void TriggerLegendarySuperSaiyanCutscene(MainTransformationState mTState, int tIndex) {
            // Full version: the transformation applies at 8 s inside a 9 s cutscene. The state's
            // other defaults stay, including effects at 1.9 s and 6.6 s and the explosion damage.
            LegendarySuperSaiyanTransformationCutsceneState state = new LegendarySuperSaiyanTransformationCutsceneState();
            state.m_transformationTime = 8f;
            state.m_transformationStateIndex = tIndex;
            state.m_shakeCamera = false;

            state.cutsceneTime = 9f;
            state.forceToGround = false;
            state.instantZoomCam = false;
            state.lerpingZoomCam = false;

            state.AnimationStateToPlay = "LSSJ_Transform";
            // The animation uses layer 0 on the ground and layer 1 in the air.
            state.AnimationStateToPlayLayer = GetCharacterMotor().isGrounded ? 0 : 1;

            GetEntityStateMachine().SetState(state);
        }

        private void TriggerLegendarySuperSaiyanCutscene_Fast(MainTransformationState mTState, int tIndex) {
            // Fast version: the transformation applies at 1 s in a 1.5 s cutscene, with the effect
            // and explosion moved to 0.1 s and 0.2 s. It uses a different start sound, drops
            // invulnerability and deals no explosion damage.
            LegendarySuperSaiyanTransformationCutsceneState state = new LegendarySuperSaiyanTransformationCutsceneState();
            state.m_transformationTime = 1f;
            state.m_transformationStateIndex = tIndex;
            state.m_shakeCamera = false;

            state.cutsceneTime = 1.5f;
            state.forceToGround = false;
            state.instantZoomCam = false;
            state.lerpingZoomCam = false;

            state.AnimationStateToPlay = "LSSJ_Transform";
            state.AnimationStateToPlayLayer = GetCharacterMotor().isGrounded ? 0 : 1;

            state.STARTING_EFFECT_TIME = 0.1f;
            state.STARTING_EXPLOSION_TIME = 0.2f;
            state.SOUND_ID_TO_PLAY = BrolySounds.brl_transform_lssj_cutscene_fast_start;
            state.m_invulnerableForMainTransformation = false;
            state.m_dealDamage = false;

            GetEntityStateMachine().SetState(state);
        }

        protected override void OnTransformedFirstTime(MainTransformationState mTState) {
            base.OnTransformedFirstTime(mTState);

            // The A-type form plays the transformation sound and a 10 s start aura; legendary
            // forms play their start voice instead.
            if (mTState is TSuperSaiyanAType) {
                GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.transformation, 100, false);
                CreateStartAura(mTState.GetStartAura(), 10f);
            }

            if (IsLegendarySuperSaiyan(mTState)) {
                GetNetworkHandler().PlaySoundNetworked(gameObject, BrolySounds.brl_transform_lssj_start, 100, true);
            }
        }

        public override bool IsMainTransformationAvailable(MainTransformationState mTState, bool includeHidden = true) {
            // Legendary forms are offered only while ki is overflowing; in every other case the
            // base decides.
            if (IsLegendarySuperSaiyan(mTState) && !GetKiHandler().IsKiOverflowing()) {
                return false;
            }

            return base.IsMainTransformationAvailable(mTState, includeHidden);
        }

        protected override bool CanPerformInstantTransformation(MainTransformationState mTState) {
            // Legendary forms return false whatever the base would allow.
            if (IsLegendarySuperSaiyan(mTState)) {
                return false;
            }

            return base.CanPerformInstantTransformation(mTState);
        }
    }
}
