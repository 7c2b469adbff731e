/*
 * Plays the two grab variants of the secondary skill, Bloody Smash and Gigantic Strike, and checks
 * which bodies are grabbed, slammed, thrown and hit. Evidence comes from the game log and from the
 * live scene. Stage builds each scene: the fighter is placed first, then the chosen loadout, then
 * the enemies in the given order, optionally made tough. Bodies and Count read the scene and the
 * log after the script has run. The grab list is checked through BrolyGrabUtil once the skill has
 * ended.
 */
using System.Linq;
using BrolyExample;
using NS_Broly;
using RoR2;
using UnityEngine.SceneManagement;
using Xunit;

namespace BrolyZMod.Tests
{
    public class GrabTests
    {
        /// <summary>
        /// Names match by prefix, so "Lemurian" finds every LemurianBody(Clone). Results come in
        /// scene-list order.
        /// </summary>
        private static CharacterBody[] Bodies(string name) =>
            SceneManager.objects.Select(o => o.GetComponent<CharacterBody>()).Where(b => b != null && b.name.StartsWith(name)).ToArray();

        private static int Count(string line) => Game.Log.Count(l => l == line);

        /// <summary>Fighter at the origin aiming +z, the enemies, the variant; Lemurians at level 20 live through a slam.</summary>
        private static PlayScript Stage(string variant, bool tough, params string[] enemies)
        {
            PlayScript play = Game.Play(new[] { "broly 0 0 0", "aim 0 0 1", "loadout secondary " + variant }.Concat(enemies.Select(e => "enemy " + e)).ToArray());
            // The Where on tough passes every Lemurian or none. Level 20 lifts a Lemurian's health
            // to 536 (432 + 104 in the smash test), so it survives the 104 slam and the 78
            // follow-up. The base 80 (28 + 52 in the throw test) would not survive.
            foreach (CharacterBody lemurian in Bodies("Lemurian").Where(_ => tough))
            {
                lemurian.level = 20;
                lemurian.RecalculateStats();
                lemurian.healthComponent.health = lemurian.maxHealth;
            }
            return play;
        }

        [Fact]
        public void BloodySmashGrabsSlamsAndTheHeldKeyChainsIntoTheAttack()
        {
            // Both Lemurians stand within grab reach. The Titan at z 8 is not grabbed but is still
            // hit by the slam, and the Beetle behind is never touched.
            PlayScript play = Stage("Bloody Smash", true, "Lemurian -1 0 2", "Lemurian 1 0 2.5", "Titan 0 0 8", "Beetle 0 0 -3");
            play.Do("hold secondary");
            play.Do("wait 3");
            play.Do("status");
            Assert.Equal(2, Count($"sound {BrolySounds.brl_grab_success} on BrolyBody(Clone)"));
            Assert.Equal(2, Count("stun LemurianBody(Clone) for 2s"));
            Assert.DoesNotContain("stun TitanBody(Clone) for 2s", Game.Log);
            // Held at the right hand (0.4 2 0.6 in the fighter) when the slam lands.
            Assert.Equal(2, Game.Log.Count(l => l.StartsWith("effect spawned HitFX at (0.4, 3, ")));
            // Each grabbed Lemurian and the Titan at z 8 take 104 and a 1 s stun. The Titan's 1096
            // left means it started at 1200.
            Assert.Equal(2, Count("damage BrolyBody(Clone) -> LemurianBody(Clone): 104 (Stun1s), health 432"));
            Assert.Contains("damage BrolyBody(Clone) -> TitanBody(Clone): 104 (Stun1s), health 1096", Game.Log);
            Assert.Contains("stun TitanBody(Clone) for 1s", Game.Log);
            Assert.Contains("state BrolyBody(Clone) Weapon: BloodySmash_Attack", Game.Log);
            // Lifted by 0.75 of the tallest grabbed body (2).
            Assert.Contains(Game.Log, l => l.StartsWith("effect spawned PrimaryAttackFX at (0, 1.5, "));
            // The follow-up does 78 to each Lemurian: 432 - 78 = 354.
            Assert.Equal(2, Count("damage BrolyBody(Clone) -> LemurianBody(Clone): 78 (Stun1s), health 354"));
            Assert.DoesNotContain(Game.Log, l => l.StartsWith("damage") && l.Contains("-> BeetleBody"));
            Assert.Contains(Game.Log, l => l.StartsWith("status BrolyBody") && l.EndsWith("Weapon=Idle"));
            Assert.Empty(BrolyGrabUtil.GetGrabbedBodies(play.Player.master));
        }

        [Fact]
        public void BloodySmashReleasedEarlyHasNoFollowUp()
        {
            PlayScript play = Stage("Bloody Smash", true, "Lemurian 0 0 2");
            // Press lets the key go at once, so the slam still lands but no attack state follows
            // it.
            play.Do("press secondary");
            play.Do("wait 3");
            Assert.Contains("damage BrolyBody(Clone) -> LemurianBody(Clone): 104 (Stun1s), health 432", Game.Log);
            Assert.DoesNotContain("state BrolyBody(Clone) Weapon: BloodySmash_Attack", Game.Log);
            Assert.Empty(BrolyGrabUtil.GetGrabbedBodies(play.Player.master));
        }

        [Theory]
        [InlineData("behind", "Beetle 0 0 -2")]
        [InlineData("ally", "Lemurian 0 0 2")]
        [InlineData("boss", "Titan 0 0 5")]
        [InlineData("worm", "MagmaWorm 0 0 3")]
        [InlineData("mine pod", "MinePod 0 0 2")]
        [InlineData("dead", "Lemurian 0 0 2")]
        public void GrabSkipsBodiesItMustNotTake(string rule, string enemy)
        {
            PlayScript play = Stage("Bloody Smash", false, enemy);
            // The enemy is the last body because the fighter is placed first and the scene list
            // keeps insertion order.
            CharacterBody target = SceneManager.objects.Select(o => o.GetComponent<CharacterBody>()).Last(b => b != null);
            // Only the ally and dead rules change the body. The other rules come from the enemy's
            // kind or place, such as the Beetle behind the fighter.
            if (rule == "ally") target.teamComponent.teamIndex = TeamIndex.Player;
            if (rule == "dead") target.healthComponent.health = 0f;
            play.Do("hold secondary");
            play.Do("wait 1.2");
            play.Do("status");
            Assert.DoesNotContain(Game.Log, l => l.StartsWith("stun ") || l.StartsWith("damage "));
            Assert.DoesNotContain("state BrolyBody(Clone) Weapon: BloodySmash_GrabSlam", Game.Log);
            Assert.Contains(Game.Log, l => l.StartsWith("status BrolyBody") && l.EndsWith("Weapon=Idle"));
        }

        [Fact]
        public void GiganticStrikeThrowsGrabbedEnemiesThroughOthers()
        {
            PlayScript play = Stage("Gigantic Strike", false, "Lemurian -1 0 2", "Lemurian 1 0 2.5", "Beetle 0 0 25", "Beetle 3 0 30");
            play.Do("press secondary");
            play.Do("wait 1.4");
            CharacterBody[] thrown = Bodies("Lemurian");
            // Along the aim, spread apart on either side of the hand (x 0.4).
            Assert.All(thrown, b => Assert.True(b.transform.position.z > 15f));
            // A landing x sum of 0.8 centres the pair on the hand's x of 0.4, for example 0.1 and
            // 0.7. A gap of more than 0.5 between them shows they spread apart.
            Assert.Equal(0.8f, thrown.Sum(b => b.transform.position.x), 2);
            Assert.True(System.Math.Abs(thrown[0].transform.position.x - thrown[1].transform.position.x) > 0.5f);
            play.Do("wait 3");
            // Each thrown body hits each other enemy it passes once: the other thrown one and both Beetles.
            Assert.Equal(2, Count("damage BrolyBody(Clone) -> LemurianBody(Clone): 52 (Generic), health 28"));
            Assert.Equal(4, Game.Log.Count(l => l.StartsWith("damage BrolyBody(Clone) -> BeetleBody(Clone): 52 (Generic)")));
            Assert.Equal("GiganticStrike_Throw", Game.Log.Last(l => l.StartsWith("state BrolyBody")).Split(' ').Last());
            Assert.Empty(BrolyGrabUtil.GetGrabbedBodies(play.Player.master));
        }

        [Fact]
        public void ThrownEnemyLandsOnTheWorldAndHitsAround()
        {
            PlayScript play = Stage("Gigantic Strike", true, "Lemurian 0 0 2", "Titan 0 0 52", "Beetle 0 0 60");
            play.Do("press secondary");
            play.Do("wait 3");
            CharacterBody thrown = Bodies("Lemurian").Single();
            // 432 is the level-20 maximum of 536 less one 104 hit, so the throw costs the thrown
            // body exactly that much.
            Assert.Equal(432f, thrown.healthComponent.health);
            Assert.InRange(thrown.transform.position.z, 40f, 48f);
            Assert.Equal(0f, thrown.transform.position.y, 2);
            // The ground slam effect at x 0.4 marks where the body landed. The Titan at z 52 is
            // hit and stunned, while the Beetle at z 60 is out of reach.
            Assert.Contains(Game.Log, l => l.StartsWith("effect spawned BeetleGuardGroundSlam at (0.4, 1.03, 4"));
            Assert.Contains("damage BrolyBody(Clone) -> TitanBody(Clone): 104 (Stun1s), health 1096", Game.Log);
            Assert.Contains("stun TitanBody(Clone) for 1s", Game.Log);
            Assert.DoesNotContain(Game.Log, l => l.StartsWith("damage") && l.Contains("-> BeetleBody"));
        }
    }
}
