/*
 * Checks the fighter's projectile skills against the lines logged when projectiles fire, explode
 * and deal damage. Timing is probed by waiting just before and just after expected moments.
 * Directions are parsed from log text and turned into angles. Catalog prefabs are changed for a
 * run and restored in finally, because the catalog is shared with later tests.
 */
using System;
using System.Linq;
using NS_Broly;
using NS_KingModUtilities;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BrolyZMod.Tests
{
    public class ProjectileTests
    {
        /// <summary>
        /// Reads the three numbers after "toward (", which is 8 characters long, up to the next
        /// ")". Invariant culture makes "." the decimal point on any locale.
        /// </summary>
        static float[] Vec(string line)
        {
            string tail = line.Substring(line.IndexOf("toward (") + 8);
            return tail.Substring(0, tail.IndexOf(')')).Split(", ").Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void EraserShotVolleyFiresFiveBlastsThatExplodeOnTheEnemy()
        {
            // Five shots fire from (0, 1, 0.5) along +z, each with damage 52 and speed 80.
            var s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 20", "loadout secondary Eraser Shot Volley", "aim 0 0 1", "press secondary", "wait 2.2");
            Assert.Equal(5, Game.Log.Count(l => l == "projectile fired EraserShotVolleyProjectile by BrolyBody(Clone) at (0, 1, 0.5) toward (0, 0, 1), damage 52, speed 80"));
            Assert.Contains(Game.Log, l => l.StartsWith("projectile exploded EraserShotVolleyProjectile at (0, 1, 1"));
            // Only two of the five blasts damage the Lemurian.
            Assert.Equal(2, Game.Lines("damage BrolyBody(Clone) -> LemurianBody(Clone): 52 (Generic)").Count());
            // Each shot spawns two fire effects, 10 in all.
            Assert.Equal(10, Game.Lines("effect spawned EraserShotVolleyFireFX").Count());
            // The volley costs 15 ki: 200 → 185.
            Assert.Equal(185f, s.Player.GetComponent<KiHandler>().GetCurrentKi());
        }

        [Fact]
        public void VolleyFiresAtItsClipFractionsFromAlternatingHands()
        {
            var s = Game.Play("broly 0 0 0", "aim 0 0 1", "loadout secondary Eraser Shot Volley");
            Animator animator = s.Player.GetComponent<CharacterDirection>().modelAnimator;
            // The hands are moved to x = ±1, so an effect's position shows which hand fired.
            animator.GetBoneTransform(HumanBodyBones.RightHand).localPosition = new Vector3(1f, 1f, 0f);
            animator.GetBoneTransform(HumanBodyBones.LeftHand).localPosition = new Vector3(-1f, 1f, 0f);
            s.Do("press secondary");
            float waited = 0f;
            int i = 0;
            // The clip fractions are doubled into seconds: 0.38, 0.64, 0.936, 1.238 and 1.51.
            foreach (float t in new[] { 0.19f, 0.32f, 0.468f, 0.619f, 0.755f }.Select(f => f * 2f))
            {
                // The check is made 0.04 s before each time and again 0.04 s after. Waited keeps
                // the elapsed total, so each wait lands on the next mark.
                s.Wait(t - 0.04f - waited);
                Assert.Equal(i, Game.Lines("projectile fired").Count());
                s.Wait(0.08f);
                waited = t + 0.04f;
                Assert.Equal(++i, Game.Lines("projectile fired").Count());
            }
            s.Wait(1f);
            Assert.Equal(5, Game.Lines("projectile fired").Count());
            // Even-indexed lines are the first effect of each pair. They must alternate right,
            // left, and so on.
            string[] hands = Game.Lines("effect spawned EraserShotVolleyFireFX").Where((l, n) => n % 2 == 0).Select(l => l.Contains(" at (1, ") ? "R" : l.Contains(" at (-1, ") ? "L" : l).ToArray();
            Assert.Equal(new[] { "R", "L", "R", "L", "R" }, hands);
        }

        [Fact]
        public void GiganticClusterFiresTenSpreadShotsAtAQuarterSecond()
        {
            // Nothing has fired by 0.2 s, and all ten shots are out by 0.3 s.
            var s = Game.Play("broly 0 0 0", "enemy Titan 0 0 14", "loadout ultimate Gigantic Cluster", "aim 0 0 1", "press ultimate", "wait 0.2");
            Assert.Empty(Game.Lines("projectile fired"));
            s.Wait(0.1f);
            string[] shots = Game.Lines("projectile fired GiganticClusterProjectile by BrolyBody(Clone)").ToArray();
            Assert.Equal(10, shots.Length);
            foreach (string shot in shots)
            {
                float[] d = Vec(shot);
                // Pitch is asin of −y and must stay within ±10.7°. Yaw is atan2(x, z) and must
                // stay within ±25.7° of straight ahead.
                Assert.InRange(Math.Asin(-d[1]) * 180 / Math.PI, -10.7, 10.7);
                Assert.InRange(Math.Atan2(d[0], d[2]) * 180 / Math.PI, -25.7, 25.7);
                Assert.Contains(", damage 39", shot);
                // The last word of the line is the speed, which must be between 60 and 80.
                Assert.InRange(float.Parse(shot.Substring(shot.LastIndexOf(' ') + 1), System.Globalization.CultureInfo.InvariantCulture), 60f, 80f);
            }
            Assert.Contains($"sound {BrolySounds.brl_gigantic_cluster_fire} on BrolyBody(Clone)", Game.Log);
            Assert.Contains(Game.Log, l => l.StartsWith("effect spawned EraserShotVolleyFireFX"));
            s.Wait(0.5f);
            Assert.Contains(Game.Log, l => l.StartsWith("projectile exploded GiganticClusterProjectile") && l.EndsWith("radius 3"));
            Assert.Contains(Game.Log, l => l.StartsWith("damage BrolyBody(Clone) -> TitanBody(Clone): 39 (Generic)"));
            Assert.Contains("animation BrolyModel layer 1: UpperIdle", Game.Log);
            // The cluster costs 60 ki: 200 → 140.
            Assert.Equal(140f, s.Player.GetComponent<KiHandler>().GetCurrentKi());
        }

        [Fact]
        public void ClusterIsSkippedWhenItsProjectileIsNotRegistered()
        {
            // A non-empty load log means the mod ran and filled the projectile catalog. Renaming
            // the prefab makes the skill's lookup by name fail.
            Assert.NotEmpty(Game.LoadLog);
            GameObject prefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(GiganticClusterSkill.ProjectileName));
            prefab.name = "Unregistered";
            try
            {
                Game.Play("broly 0 0 0", "loadout ultimate Gigantic Cluster", "press ultimate", "wait 1");
            }
            finally { prefab.name = GiganticClusterSkill.ProjectileName; }
            // The skill state is still entered, but no shot, fire sound or effect follows.
            Assert.Contains("state BrolyBody(Clone) Weapon: GiganticClusterSkill", Game.Log);
            Assert.Empty(Game.Lines("projectile fired"));
            Assert.DoesNotContain($"sound {BrolySounds.brl_gigantic_cluster_fire} on BrolyBody(Clone)", Game.Log);
            Assert.Empty(Game.Lines("effect spawned EraserShotVolleyFireFX"));
        }

        [Fact]
        public void OmegaBlasterChargesThenFiresAGrowingZappingBlast()
        {
            var s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 30", "enemy Beetle 3 0 33", "loadout ultimate Omega Blaster", "aim 0 0 1");
            // The extra 200 ki brings ki to 400, and firing spends all of it.
            s.Player.GetComponent<KiHandler>().AddCurrentKi(200f);
            s.Do("press ultimate");
            // The charge effect shows by 1.45 s, the laugh by 1.55 s and the shot by 2.05 s.
            s.Wait(1.45f);
            Assert.Contains("effect spawned OmegaBlasterChargeFX at (-0.4, 2, 0.6) for 2s", Game.Log);
            Assert.DoesNotContain($"sound {BrolySounds.brl_omega_blaster_laugh_voices} on BrolyBody(Clone)", Game.Log);
            s.Wait(0.1f);
            Assert.Contains($"sound {BrolySounds.brl_omega_blaster_laugh_voices} on BrolyBody(Clone)", Game.Log);
            Assert.Empty(Game.Lines("projectile fired"));
            s.Wait(0.5f);
            Assert.Contains("projectile fired OmegaBlasterProjectile by BrolyBody(Clone) at (-0.4, 2, 2.1) toward (0, 0, 1), damage 195, speed 20", Game.Log);
            Assert.Equal(0f, s.Player.GetComponent<KiHandler>().GetCurrentKi());
            s.Wait(0.9f);
            Assert.DoesNotContain("animation BrolyModel layer 0: Idle", Game.Log);
            s.Wait(0.2f);
            Assert.Contains("animation BrolyModel layer 0: Idle", Game.Log);
            // The explosion's index splits the log. The Tesla zap and the 19.5 hits, a tenth of
            // 195, come before it. The full 195 hit, sound and camera shake come after it.
            int exploded = Game.Log.FindIndex(l => l.StartsWith("projectile exploded OmegaBlasterProjectile at (-0.4, 2, ") && l.EndsWith("), radius 60"));
            Assert.True(exploded > 0);
            Assert.Contains(Game.Log.Take(exploded), l => l == "zap (Tesla) OmegaBlasterProjectile -> LemurianBody(Clone)");
            Assert.Contains(Game.Log.Take(exploded), l => l.StartsWith("damage BrolyBody(Clone) -> ") && l.EndsWith(": 19.5 (Generic), health 60.5"));
            Assert.Contains("damage BrolyBody(Clone) -> LemurianBody(Clone): 195 (Generic), health 0", Game.Log.Skip(exploded));
            Assert.Contains($"sound {BaseSounds.explosion_0} on OmegaBlasterProjectile", Game.Log.Skip(exploded));
            Assert.Contains(Game.Log.Skip(exploded), l => l.StartsWith("camera shake at (-0.4, 2, ") && l.EndsWith("amplitude 2, frequency 180, 1.5s, radius 150"));
        }

        [Fact]
        public void OmegaBlastGrowsWithItsColliderOffUntilTheEnd()
        {
            // While it grows, the blast's collider is off and its radius is 8–12 at 2.5 s. By 3.1
            // s the collider is on, with radius 20, blast radius 60, effect scale 20 and ghost
            // scale 20.
            var s = Game.Play("broly 0 0 0", "loadout ultimate Omega Blaster", "aim 0 0 1");
            s.Player.GetComponent<KiHandler>().AddCurrentKi(200f);
            s.Do("press ultimate");
            s.Wait(2.5f);
            GameObject blast = SceneManager.objects.Single(o => o.name == OmegaBlasterSkill.ProjectileName);
            Assert.False(blast.GetComponent<SphereCollider>().enabled);
            Assert.InRange(blast.GetComponent<SphereCollider>().radius, 8f, 12f);
            s.Wait(0.6f);
            Assert.True(blast.GetComponent<SphereCollider>().enabled);
            Assert.Equal(20f, blast.GetComponent<SphereCollider>().radius);
            Assert.Equal(60f, blast.GetComponent<ProjectileImpactExplosion>().blastRadius);
            Assert.Equal(20f, blast.GetComponent<OnProjectileDestroyComponent>().explosionFxScale);
            Assert.Equal(Vector3.one * 20f, blast.GetComponent<ProjectileController>().ghost.transform.localScale);

            // A dedicated server spawns no ghost, and the blast still grows there.
            ProjectileController prefab = ProjectileCatalog.GetProjectilePrefab(ProjectileCatalog.FindProjectileIndex(OmegaBlasterSkill.ProjectileName)).GetComponent<ProjectileController>();
            // Clearing ghostPrefab spawns the blast with no ghost. The prefab's value is put back
            // in finally.
            GameObject ghostPrefab = prefab.ghostPrefab;
            prefab.ghostPrefab = null;
            try
            {
                s = Game.Play("broly 0 0 0", "loadout ultimate Omega Blaster", "aim 0 0 1");
                s.Player.GetComponent<KiHandler>().AddCurrentKi(200f);
                s.Do("press ultimate");
                s.Wait(3.1f);
                blast = SceneManager.objects.Single(o => o.name == OmegaBlasterSkill.ProjectileName);
                Assert.Equal(20f, blast.GetComponent<SphereCollider>().radius);
                Assert.Equal(60f, blast.GetComponent<ProjectileImpactExplosion>().blastRadius);
            }
            finally { prefab.ghostPrefab = ghostPrefab; }
        }
    }
}
