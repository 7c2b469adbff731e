/*
 * Loads the mod's asset bundle and sound bank, then fetches each named sprite, material and prefab
 * from that bundle into a public static field that other code can read. PopulateAssets is the only
 * public method: it first passes LocalAssetBundle by ref to the bundle loader, then loads the
 * sound bank, then calls LoadAllAssetsFromAssetBundle. Every lookup in that method reads the
 * bundle field. Each lookup uses a name string spelled like the field it writes. All state is
 * static and shared, and a field stays null until the call that targets it has run, so
 * PopulateAssets must be called before any field is read.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using KinematicCharacterController;
using NS_KingModUtilities;

namespace NS_Broly
{
    /// <summary>
    /// Static class, so there is no instance to create or pass around: every caller sees the same
    /// field values, and nothing in this class resets or unloads them once set.
    /// </summary>
    public static class BrolyAssets
    {
        //Holds all relevant loaded assets
        public static AssetBundle LocalAssetBundle;

        //Sprites, Materials, Animations, etc.
        public static Sprite OmegaBlaster_Tex;
        /// <summary>
        /// These fields are passed by ref to the loader, so each call is made with the field's
        /// exact declared type, Sprite here and Material below; changing a field's type changes the
        /// type its lookup is made for.
        /// </summary>
        public static Sprite BrolyIcon;
        /// <summary>
        /// The COL_ materials, from COL_Black through COL_White, are loaded in the same order they
        /// are listed here, and each lookup string matches its field name letter for letter,
        /// including prefix and case.
        /// </summary>
        public static Material COL_Black;
        public static Material COL_Blue;
        public static Material COL_Brown;
        public static Material COL_Eye;
        public static Material COL_Eye_Green;
        public static Material COL_Gold;
        public static Material COL_Green;
        public static Material COL_Magenta;
        public static Material COL_Pink;
        public static Material COL_Red;
        public static Material COL_Skin;
        public static Material COL_Skin_Pale;
        public static Material COL_White;
        /// <summary>
        /// OmegaBlaster_Mat shares its prefix with the OmegaBlaster_Tex sprite and the three
        /// OmegaBlaster prefabs, but each is a separate field filled by its own lookup; nothing in
        /// this class links them.
        /// </summary>
        public static Material OmegaBlaster_Mat;

        /// <summary>
        /// Most of these material names begin with the name of a GameObject field declared further
        /// down, such as BrolyEnergyShieldFX. The shared prefix is naming only, since no code here
        /// connects a material to a prefab.
        /// </summary>
        public static Material BrolyEnergyShieldFX_Core;
        public static Material BrolyEnergyShieldFX_EffectFire;
        public static Material BrolyEnergyShieldFX_FireScroll;
        public static Material BrolyEnergyShieldFX_glow12;
        public static Material BrolyEnergyShieldFX_glow15;
        public static Material BrolyKiChargeFX_KiChargeMat;
        public static Material BrolyKiChargeFX_shockwave17;
        /// <summary>
        /// The three EraserCannonChargeFX_GiganticMeteorChargeFX_ fields are distinct from the
        /// GiganticMeteorChargeFX_Core, _FireScroll and _glow12 fields further down, and the two
        /// sets are looked up under different full names.
        /// </summary>
        public static Material EraserCannonChargeFX_GiganticMeteorChargeFX_Core;
        public static Material EraserCannonChargeFX_GiganticMeteorChargeFX_FireScroll;
        public static Material EraserCannonChargeFX_GiganticMeteorChargeFX_glow12;
        public static Material EraserCannonExplosionFX_dust05;
        public static Material EraserCannonExplosionFX_FireScroll;
        public static Material EraserCannonExplosionFX_glow12;
        public static Material EraserCannonExplosionFX_glow14;
        public static Material EraserCannonExplosionFX_glow15;
        public static Material EraserCannonExplosionFX_ring01;
        public static Material EraserCannonExplosionFX_ring10;
        public static Material EraserCannonProjectileFX_Partex_00;
        /// <summary>
        /// EraserShotVolleyPartex00, Partex01 and Shockwave have no underscore after the effect
        /// name, unlike their neighbours, and their lookup strings keep that spelling. The
        /// GiganticMeteorProjectile fields that end in EraserShotVolleyPartex00 or 01 are separate
        /// lookups under their longer names.
        /// </summary>
        public static Material EraserShotVolleyPartex00;
        public static Material EraserShotVolleyPartex01;
        public static Material EraserShotVolleyShockwave;
        public static Material ExplosiveWaveChargeFX_dust05;
        public static Material ExplosiveWaveChargeFX_FireScroll;
        public static Material ExplosiveWaveChargeFX_glow12;
        public static Material ExplosiveWaveChargeFX_glow15;
        public static Material ExplosiveWaveChargeFX_Line6;
        /// <summary>
        /// ExplosiveWaveFX_dust05, ExplosiveWaveChargeFX_dust05 and EraserCannonExplosionFX_dust05
        /// share a suffix but are three fields with three lookup names; the suffix alone never
        /// selects an asset.
        /// </summary>
        public static Material ExplosiveWaveFX_dust05;
        public static Material ExplosiveWaveFX_FireScroll;
        public static Material ExplosiveWaveFX_glow14;
        public static Material ExplosiveWaveFX_glow16;
        public static Material GiganticMeteorBeamFX_Core;
        public static Material GiganticMeteorBeamFX_Core2;
        public static Material GiganticMeteorBeamFX_line14_distort3;
        public static Material GiganticMeteorBeamFX_line14_distort4;
        public static Material GiganticMeteorBeamFX_ring14;
        public static Material GiganticMeteorBeamFX_ring16;
        public static Material GiganticMeteorBeamFX_shockwaveup01;
        public static Material GiganticMeteorBeamFX_Wave;
        public static Material GiganticMeteorChargeFX_Core;
        public static Material GiganticMeteorChargeFX_FireScroll;
        public static Material GiganticMeteorChargeFX_glow12;
        public static Material GiganticMeteorProjectileExplosionFX_EffectFire;
        public static Material GiganticMeteorProjectileExplosionFX_EraserShotVolleyPartex00;
        public static Material GiganticMeteorProjectileExplosionFX_EraserShotVolleyPartex01;
        public static Material GiganticMeteorProjectileFX_EraserShotVolleyPartex00;

        //Game Objects and Assets
        public static GameObject broly_obj;
        /// <summary>
        /// These GameObject fields, starting with broly_obj just above, are looked up after all the
        /// materials and in the same order as they are declared.
        /// </summary>
        public static GameObject LSSJ_Cutscene_start;
        public static GameObject BrolyEnergyShieldFX;
        public static GameObject BrolyKiChargeEndFX;
        public static GameObject BrolyKiChargeEnd_LSSJ_FX;
        public static GameObject BrolyKiChargeFX;
        public static GameObject BrolyKiCharge_LSSJ_FX;
        public static GameObject EraserCannonChargeFX;
        public static GameObject EraserCannonExplosionFX;
        public static GameObject EraserCannonProjectileFX;
        public static GameObject EraserShotVolleyExplosionFX;
        public static GameObject EraserShotVolleyFireFX;
        public static GameObject EraserShotVolleyFX;
        public static GameObject ExplosiveWaveChargeFX;
        public static GameObject ExplosiveWaveFX;
        public static GameObject GiganticCharge_Dash_FX;
        public static GameObject GiganticCharge_Start_FX;
        public static GameObject GiganticClusterExplosionFX;
        public static GameObject GiganticClusterProjectileFX;
        public static GameObject GiganticMeteorBeamFX;
        public static GameObject GiganticMeteorChargeFX;
        public static GameObject GiganticMeteorProjectileExplosionFX;
        public static GameObject GiganticMeteorProjectileFX;
        public static GameObject OmegaBlasterChargeFX;
        public static GameObject OmegaBlasterExplosionFX;
        public static GameObject OmegaBlasterProjectileFX;
        public static GameObject CustomHairHolder;
        /// <summary>
        /// Last field declared and last one loaded. A new field added here needs a matching
        /// LoadAsset call, or it stays null, because nothing else in this class assigns it.
        /// </summary>
        public static GameObject LSSJ_Transformation_Explosion_FX;

        /// <summary>
        /// Loads relevant assets and the sound bank.
        /// </summary>
        public static void PopulateAssets()
        {
            // If any call between this message and the Complete message throws, the method stops
            // there and Complete is never written, so a Started line without a Complete line in
            // the log points into this sequence.
            MainPlugin.DebugLog($"BrolyAssets::PopulateAssets() Started!");

            // LocalAssetBundle is passed by ref so the helper can store the opened bundle in the
            // field. This has to run before LoadAllAssetsFromAssetBundle, because every lookup
            // there passes LocalAssetBundle as the bundle to search.
            AssetLoader.LoadAssetBundle("PlayableBroly.broly_assetbundle", ref LocalAssetBundle);
            // The sound bank call takes no bundle argument, and nothing in this class reads its
            // result, so its place between the bundle load and the asset lookups is not tied to
            // either.
            AssetLoader.LoadSoundBank("PlayableBroly.broly_soundbank.bnk");
            // Runs last, after the LoadAssetBundle call above has had its chance to set
            // LocalAssetBundle.
            LoadAllAssetsFromAssetBundle();
            
            MainPlugin.DebugLog($"BrolyAssets::PopulateAssets() Complete!");
        }

        //Loads all assets from the loaded asset bundle
        private static void LoadAllAssetsFromAssetBundle()
        {
            // Every call takes three arguments: the target field by ref, so the helper can write
            // the asset into it; a lookup name spelled exactly like that field; and the bundle
            // opened by PopulateAssets. The name is a plain string, so renaming a field with a
            // refactoring tool leaves the string unchanged, and a typo in it is not caught at
            // compile time.
            AssetLoader.LoadAsset(ref OmegaBlaster_Tex, "OmegaBlaster_Tex", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyIcon, "BrolyIcon", LocalAssetBundle);
            // The COL_ lookups follow the declaration order of the COL_ fields.
            AssetLoader.LoadAsset(ref COL_Black, "COL_Black", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Blue, "COL_Blue", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Brown, "COL_Brown", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Eye, "COL_Eye", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Eye_Green, "COL_Eye_Green", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Gold, "COL_Gold", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Green, "COL_Green", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Magenta, "COL_Magenta", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Pink, "COL_Pink", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Red, "COL_Red", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Skin, "COL_Skin", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_Skin_Pale, "COL_Skin_Pale", LocalAssetBundle);
            AssetLoader.LoadAsset(ref COL_White, "COL_White", LocalAssetBundle);
            AssetLoader.LoadAsset(ref OmegaBlaster_Mat, "OmegaBlaster_Mat", LocalAssetBundle);
            
            // Effect materials come next. None of these calls reads a field set by an earlier
            // call, so their order among themselves carries no dependency.
            AssetLoader.LoadAsset(ref BrolyEnergyShieldFX_Core, "BrolyEnergyShieldFX_Core", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyEnergyShieldFX_EffectFire, "BrolyEnergyShieldFX_EffectFire", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyEnergyShieldFX_FireScroll, "BrolyEnergyShieldFX_FireScroll", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyEnergyShieldFX_glow12, "BrolyEnergyShieldFX_glow12", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyEnergyShieldFX_glow15, "BrolyEnergyShieldFX_glow15", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyKiChargeFX_KiChargeMat, "BrolyKiChargeFX_KiChargeMat", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyKiChargeFX_shockwave17, "BrolyKiChargeFX_shockwave17", LocalAssetBundle);
            // These three lookups use the full combined names, so they ask for different names
            // than the GiganticMeteorChargeFX_ lookups further down.
            AssetLoader.LoadAsset(ref EraserCannonChargeFX_GiganticMeteorChargeFX_Core, "EraserCannonChargeFX_GiganticMeteorChargeFX_Core", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonChargeFX_GiganticMeteorChargeFX_FireScroll, "EraserCannonChargeFX_GiganticMeteorChargeFX_FireScroll", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonChargeFX_GiganticMeteorChargeFX_glow12, "EraserCannonChargeFX_GiganticMeteorChargeFX_glow12", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX_dust05, "EraserCannonExplosionFX_dust05", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX_FireScroll, "EraserCannonExplosionFX_FireScroll", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX_glow12, "EraserCannonExplosionFX_glow12", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX_glow14, "EraserCannonExplosionFX_glow14", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX_glow15, "EraserCannonExplosionFX_glow15", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX_ring01, "EraserCannonExplosionFX_ring01", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX_ring10, "EraserCannonExplosionFX_ring10", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonProjectileFX_Partex_00, "EraserCannonProjectileFX_Partex_00", LocalAssetBundle);
            // These three strings keep the no-underscore spelling of their fields.
            AssetLoader.LoadAsset(ref EraserShotVolleyPartex00, "EraserShotVolleyPartex00", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserShotVolleyPartex01, "EraserShotVolleyPartex01", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserShotVolleyShockwave, "EraserShotVolleyShockwave", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveChargeFX_dust05, "ExplosiveWaveChargeFX_dust05", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveChargeFX_FireScroll, "ExplosiveWaveChargeFX_FireScroll", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveChargeFX_glow12, "ExplosiveWaveChargeFX_glow12", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveChargeFX_glow15, "ExplosiveWaveChargeFX_glow15", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveChargeFX_Line6, "ExplosiveWaveChargeFX_Line6", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveFX_dust05, "ExplosiveWaveFX_dust05", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveFX_FireScroll, "ExplosiveWaveFX_FireScroll", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveFX_glow14, "ExplosiveWaveFX_glow14", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveFX_glow16, "ExplosiveWaveFX_glow16", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_Core, "GiganticMeteorBeamFX_Core", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_Core2, "GiganticMeteorBeamFX_Core2", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_line14_distort3, "GiganticMeteorBeamFX_line14_distort3", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_line14_distort4, "GiganticMeteorBeamFX_line14_distort4", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_ring14, "GiganticMeteorBeamFX_ring14", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_ring16, "GiganticMeteorBeamFX_ring16", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_shockwaveup01, "GiganticMeteorBeamFX_shockwaveup01", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX_Wave, "GiganticMeteorBeamFX_Wave", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorChargeFX_Core, "GiganticMeteorChargeFX_Core", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorChargeFX_FireScroll, "GiganticMeteorChargeFX_FireScroll", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorChargeFX_glow12, "GiganticMeteorChargeFX_glow12", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorProjectileExplosionFX_EffectFire, "GiganticMeteorProjectileExplosionFX_EffectFire", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorProjectileExplosionFX_EraserShotVolleyPartex00, "GiganticMeteorProjectileExplosionFX_EraserShotVolleyPartex00", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorProjectileExplosionFX_EraserShotVolleyPartex01, "GiganticMeteorProjectileExplosionFX_EraserShotVolleyPartex01", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorProjectileFX_EraserShotVolleyPartex00, "GiganticMeteorProjectileFX_EraserShotVolleyPartex00", LocalAssetBundle);

            // Game objects come last, beginning with broly_obj; like every field here, it is null
            // until its own call has run.
            AssetLoader.LoadAsset(ref broly_obj, "broly_obj", LocalAssetBundle);
            AssetLoader.LoadAsset(ref LSSJ_Cutscene_start, "LSSJ_Cutscene_start", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyEnergyShieldFX, "BrolyEnergyShieldFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyKiChargeEndFX, "BrolyKiChargeEndFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyKiChargeEnd_LSSJ_FX, "BrolyKiChargeEnd_LSSJ_FX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyKiChargeFX, "BrolyKiChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BrolyKiCharge_LSSJ_FX, "BrolyKiCharge_LSSJ_FX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonChargeFX, "EraserCannonChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonExplosionFX, "EraserCannonExplosionFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserCannonProjectileFX, "EraserCannonProjectileFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserShotVolleyExplosionFX, "EraserShotVolleyExplosionFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserShotVolleyFireFX, "EraserShotVolleyFireFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref EraserShotVolleyFX, "EraserShotVolleyFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveChargeFX, "ExplosiveWaveChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ExplosiveWaveFX, "ExplosiveWaveFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticCharge_Dash_FX, "GiganticCharge_Dash_FX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticCharge_Start_FX, "GiganticCharge_Start_FX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticClusterExplosionFX, "GiganticClusterExplosionFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticClusterProjectileFX, "GiganticClusterProjectileFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorBeamFX, "GiganticMeteorBeamFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorChargeFX, "GiganticMeteorChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorProjectileExplosionFX, "GiganticMeteorProjectileExplosionFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GiganticMeteorProjectileFX, "GiganticMeteorProjectileFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref OmegaBlasterChargeFX, "OmegaBlasterChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref OmegaBlasterExplosionFX, "OmegaBlasterExplosionFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref OmegaBlasterProjectileFX, "OmegaBlasterProjectileFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref CustomHairHolder, "CustomHairHolder", LocalAssetBundle);
            // Final lookup; once it returns, control goes back to PopulateAssets, which writes its
            // Complete message.
            AssetLoader.LoadAsset(ref LSSJ_Transformation_Explosion_FX, "LSSJ_Transformation_Explosion_FX", LocalAssetBundle);
        }
    }
}
