/*
 * Loads Broly's model prefab from the local asset bundle and registers two forms, base and LSSJ,
 * each animated by the Animator on its own model root. Start fixes one skin, matching the
 * registration's single skin definition, before InitCharacterModel runs.
 */
using NS_KingModUtilities;

using R2API;
using R2API.Utils;

using RoR2;


using UnityEngine;
using UnityEngine.Networking;

namespace NS_Broly {
    public class BrolyCharacterModelSwap : CharacterModelSwapBase {

        protected override GameObject GetCharacterAssetPrefab() {
            return BrolyAssets.LocalAssetBundle.LoadAsset<GameObject>(BrolyCharacterRegistration.CharacterAssetPrefabName);
        }

        /// <summary>
        /// Flight applies no hip rotation, whatever the move direction.
        /// </summary>
        public override Vector3 GetFlightHipRotationVector(Vector3 moveDir) {
            return Vector3.zero;
        }

        /// <summary>
        /// Left empty, so no chest bone look-at is applied; SetEyebrowMaterial below is likewise a
        /// no-op.
        /// </summary>
        protected override void ApplyChestBoneLookAt() { }

        private void Start() {
            m_skinCount = 1;

            InitCharacterModel(CharacterModDataManager.GetCharacterNameData(BrolyCharacterRegistration.CharacterName));
        }

        protected override void RegisterModelDatas(Transform rootAssetModel, int skinCount) {
            // The base form passes the skin count; the LSSJ form uses the overload without one.
            base.RegisterModelData(MainPlugin.FindTransformRecursive(rootAssetModel, "BrolyModel"), skinCount); // Base Form
            base.RegisterModelData(MainPlugin.FindTransformRecursive(rootAssetModel, "BrolyModel_LSSJ")); // LSSJ Form
        }
        
        protected override Animator DetermineAnimator(Transform ModelGo) {
            return ModelGo.GetComponent<Animator>();            
        }

        protected override void OnDisplayModelEnter() {
            base.OnDisplayModelEnter();

            MainPlugin.PlayVoiceSoundEvent(gameObject, BrolySounds.brl_broly_select2);
        }

        protected override void SetEyebrowMaterial(Material newMat) { }
    }
}
