/*
 * Checks what the loader records and what a spawned fighter carries. Game.LoadLog holds the lines
 * written during load: plugin order, buff catalog, stats, survivor, skill families, projectiles
 * and AI drivers. A fresh spawn is then inspected for its components, model, hurt box, ki max and
 * forms. The second test forces a failed bundle load and reloads the assets afterward so later
 * tests find them.
 */
using System.Linq;
using NS_Broly;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
using Xunit;

namespace BrolyZMod.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void LoaderRegistersTheFighterAndItSpawnsWithItsParts()
        {
            var load = Game.LoadLog;
            // R2API must load before KingModUtilities, and that before BrolyZMod.
            int r2api = load.IndexOf("loader: loading [R2API 5.0.0] (com.bepis.r2api)");
            int framework = load.FindIndex(l => l.StartsWith("loader: loading [KingModUtilities"));
            int mod = load.FindIndex(l => l.StartsWith("loader: loading [BrolyZMod"));
            Assert.True(r2api >= 0 && r2api < framework && framework < mod);
            Assert.Contains("buff catalog: BrolyEnergyShield = 0", load);
            Assert.Contains(load, l => l.Contains("stats: max health 240 +28 a level, regen 2 +0.22, armor 16, damage 13 +2 a level, speed 9, jump power 20, 2 jumps"));
            Assert.Contains("survivor registered Broly: body BrolyBody, display BrolyDisplay", load);
            // Substring(25) strips "[KingModUtilities] skill ", which is 25 characters. The cut
            // stops before " (", leaving the family, slot and skill name.
            string[] skills = load.Where(l => l.StartsWith("[KingModUtilities] skill ")).Select(l => l.Substring(25, l.IndexOf(" (") - 25)).ToArray();
            Assert.Equal(new[]
            {
                "BrolyPrimaryFamily #1: Gigantic Strike", "BrolySecondaryFamily #1: Bloody Smash", "BrolySecondaryFamily #2: Gigantic Strike",
                "BrolySecondaryFamily #3: Eraser Shot Volley", "BrolyUtilityFamily #1: Gigantic Charge", "BrolyUtilityFamily #2: Ki Charge",
                "BrolyUtilityFamily #3: Powered Shell", "BrolySpecialFamily #1: Eraser Cannon", "BrolySpecialFamily #2: Gigantic Meteor",
                "BrolyUltimateFamily #1: Gigantic Cluster", "BrolyUltimateFamily #2: Explosive Wave", "BrolyUltimateFamily #3: Omega Blaster",
                "BrolyUltimateFamily #4: Double Eraser Cannon",
            }, skills);
            Assert.Contains(load, l => l.StartsWith("[KingModUtilities] skill BrolyUtilityFamily #3: Powered Shell (30% of max ki"));
            Assert.Contains(load, l => l.StartsWith("[KingModUtilities] passive Legendary Saiyan Blood: "));
            // Exactly five projectiles are registered.
            Assert.Equal(5, load.Count(l => l.StartsWith("projectile registered ")));
            Assert.Contains("[KingModUtilities] AI driver Eraser Shot Volley (Secondary): 10 to 40, Hold, StrafeMovetarget", load);
            Assert.Contains("[KingModUtilities] AI driver Gigantic Charge (Utility): 6 to 22, Abstain, ChaseMoveTarget", load);

            CharacterBody body = Game.Play("broly 0 0 0").Player;
            // Each listed component must be on the spawned body.
            foreach (var part in new[] { typeof(BrolyKiHandler), typeof(BrolyTransformationData), typeof(BrolyTransformationHandler), typeof(BrolyDuoSkillHandler), typeof(PoweredShellPassive) })
                Assert.NotNull(body.gameObject.GetComponent(part));
            Assert.Equal("BrolyModel", body.GetComponent<CharacterModelSwapBase>().activeModel.name);
            // The main hurt box points back to the body's own health component.
            Assert.Equal(body.GetComponent<HealthComponent>(), body.hurtBoxGroup.mainHurtBox.healthComponent);
            Assert.Equal(200f, body.GetComponent<BrolyKiHandler>().GetMaxKi());
            // The valid forms are listed in this order, starting in base form.
            Assert.Equal("Super Saiyan A Type, Super Saiyan C Type, Legendary Super Saiyan, Legendary Super Saiyan 3",
                body.GetComponent<TransformationHandler>().DescribeValidForms());
        }

        [Fact]
        public void MissingBundleSkipsRegistration()
        {
            // Playing no lines loads the game, with its asset bundle, and nothing else.
            Game.Play();
            // The bundle is loaded already, so loading it again fails, as a missing one does.
            new BrolyCharacterRegistration();
            // The failed load logs the skip message, and no survivor is registered.
            Assert.Contains(Game.Log, l => l.Contains("broly_assetbundle / broly_obj missing. Skipping character registration."));
            Assert.DoesNotContain(Game.Log, l => l.StartsWith("survivor registered"));
            // Unloading every bundle and repopulating gives BrolyAssets a loaded broly_obj again.
            AssetBundle.UnloadAllAssetBundles(false);
            BrolyAssets.PopulateAssets();
            Assert.NotNull(BrolyAssets.broly_obj);
        }
    }
}
