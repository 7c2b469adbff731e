/*
 * Exercises the fighter's ki resource through scripted play sessions: each test starts a scene
 * with Game.Play, drives it with Do or Wait commands, then checks current ki and the text lines
 * collected in Game.Log. Ki is read from the BrolyKiHandler on the player body, and log lines are
 * matched by prefix through Game.Lines. The tests cover charging, ki gained from hits, the cap,
 * the overflow shield and its single buff stack, Powered Shell's cost and duration, and counting
 * on a client. Friendly fire mode and NetworkServer.active are static, so the tests that change
 * them restore them in finally blocks for the tests that follow.
 */
using System.Linq;
using NS_Broly;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace BrolyZMod.Tests
{
    public class KiTests
    {
        /// <summary>
        /// Returns the live component, so a reference taken once also shows later changes to ki.
        /// </summary>
        private static BrolyKiHandler Ki(BrolyExample.PlayScript s) => s.Player.GetComponent<BrolyKiHandler>();
        /// <summary>
        /// Counts the log lines that begin with the given text.
        /// </summary>
        private static int Count(string start) => Game.Lines(start).Count();

        [Fact]
        public void KiChargeRaisesKiPushesEnemiesAndPainEndsIt()
        {
            // Holds Ki Charge for half a second, with an AI fighter 1.5 units to the side and a
            // Lemurian 2 units ahead. Ki goes from 200 to 220, which is checked to one decimal
            // place.
            var s = Game.Play("broly 0 0 0", "broly 1.5 0 0 ai", "enemy Lemurian 0 0 2", "loadout utility Ki Charge", "hold utility", "wait 0.5");
            Assert.Equal(220f, Ki(s).GetCurrentKi(), 1);
            Assert.Contains("effect spawned BrolyKiChargeFX at (0, 0, 0)", Game.Log);
            Assert.Contains($"sound {BrolySounds.brl_charge_voices} on BrolyBody(Clone)", Game.Log);
            // The push on the Lemurian points mostly along +z, toward it, with a small upward
            // part. While friendly fire is off, no force line names the allied fighter.
            Assert.Contains("force LemurianBody(Clone): 100 (0, 0.17, 0.99)", Game.Log);
            Assert.Equal(0, Count("force BrolyBody"));
            try
            {
                // With friendly fire on, the allied fighter is pushed as well. The mode is set
                // back to Off in finally even when the assert throws.
                FriendlyFireManager.friendlyFireMode = FriendlyFireManager.FriendlyFireMode.FriendlyFire;
                s.Do("wait 0.1");
                Assert.True(Count("force BrolyBody(Clone): 100") > 0);
            }
            finally { FriendlyFireManager.friendlyFireMode = FriendlyFireManager.FriendlyFireMode.Off; }

            // A stunning hit ends the charge: the end effect spawns at the fighter, and the Weapon
            // machine returns to Idle.
            s.Do("hit 10 stun");
            s.Do("wait 0.1");
            Assert.Contains("effect spawned BrolyKiChargeEndFX at (0, 0, 0) for 2s", Game.Log);
            Assert.Equal("Idle", EntityStateMachine.FindByCustomName(s.Player.gameObject, "Weapon").state.ToString());
        }

        [Fact]
        public void HitsTakenGiveTwoPercentOfMaxKiEachUntilTheHandlerIsGone()
        {
            // A zero-damage hit leaves ki at 200. Each later hit adds 2% of the 200 max, which is
            // 4, whatever its damage, so two hits give 208.
            var s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 5", "hit 0");
            BrolyKiHandler ki = Ki(s);
            Assert.Equal(200f, ki.GetCurrentKi());
            s.Do("hit 10");
            s.Do("hit 30");
            Assert.Equal(208f, ki.GetCurrentKi());
            // The destroyed handler gains no more ki, and the reference kept from before still
            // reads 208.
            Object.Destroy(ki);
            s.Do("hit 10");
            Assert.Equal(208f, ki.GetCurrentKi());
        }

        [Fact]
        public void OverflowKeepsTheShieldThatBlocksProjectilesAndCutsOtherHits()
        {
            // The first hit adds 4 ki over the 200 max, and that overflow raises the shield. The
            // first hit is cut by armor 16 only: 50 × 100/116 ≈ 43.1. The shielded hit is 43.1 ×
            // 0.8 = 34.48. The projectile hit is rejected outright.
            var s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 5", "hit 50", "wait 0.1", "hit 50", "hit 50 projectile");
            Assert.Equal(new[] { "damage LemurianBody(Clone) -> BrolyBody(Clone): 43.1 (Generic), health 196.9",
                "damage LemurianBody(Clone) -> BrolyBody(Clone): 34.48 (Generic), health 162.61",
                "damage rejected LemurianBody(Clone) -> BrolyBody(Clone)" }, Game.Lines("damage"));
            Assert.Contains($"sound {BrolySounds.brl_powered_shell_passive_start} on BrolyBody(Clone)", Game.Log);
            // The shield effect is parented to the player, 0.7 units up.
            GameObject fx = SceneManager.objects.Single(o => o.name == "BrolyEnergyShieldFX");
            Assert.Equal(s.Player.transform, fx.transform.parent);
            Assert.Equal(Vector3.up * 0.7f, fx.transform.localPosition);

            // Taking 100 ki drops it below max, so the buff is lost and the effect destroyed.
            // Unity's overloaded == then reports the effect as null.
            Ki(s).AddCurrentKi(-100f);
            s.Do("wait 0.1");
            Assert.Contains("buff lost BrolyBody(Clone): BrolyEnergyShield", Game.Log);
            Assert.True(fx == null);
        }

        [Fact]
        public void PoweredShellSkillCostsKiRootsAndShieldsForFiveSeconds()
        {
            // The skill costs 30% of the 200 max ki, which is 60, leaving 140.
            var s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 5", "loadout utility Powered Shell", "press utility");
            Assert.Equal(140f, Ki(s).GetCurrentKi());
            Assert.Contains("animation BrolyModel layer 0: Powered_Shell_Skill", Game.Log);
            Assert.Contains($"sound {BrolySounds.brl_powered_shell_start} on BrolyBody(Clone)", Game.Log);
            // The skill roots the fighter: a velocity set on the motor is zero after one short
            // wait.
            s.Player.characterMotor.velocity = Vector3.forward * 10f;
            s.Do("wait 0.02");
            Assert.Equal(Vector3.zero, s.Player.characterMotor.velocity);
            // The stun hit adds 4 ki (144) but does not break the skill. The Weapon state lasts
            // about 0.8 s before returning to Idle.
            s.Do("hit 10 stun");
            s.Do("wait 0.7");
            Assert.Equal(0, Count("stun "));
            Assert.Equal("EnergyShieldSkill", EntityStateMachine.FindByCustomName(s.Player.gameObject, "Weapon").state.ToString());
            s.Do("wait 0.1");
            Assert.Equal("Idle", EntityStateMachine.FindByCustomName(s.Player.gameObject, "Weapon").state.ToString());
            Assert.True(s.Player.HasBuff(EnergyShieldBuff.s_buffDef));
            // After waits of 0.02 + 0.7 + 0.1 + 4.1 = 4.92 s the buff is still on. At 5.02 s it is
            // gone.
            s.Do("wait 4.1");
            Assert.True(s.Player.HasBuff(EnergyShieldBuff.s_buffDef));
            s.Do("wait 0.1");
            Assert.False(s.Player.HasBuff(EnergyShieldBuff.s_buffDef));

            // Refused without 30% of max ki, once the cooldown is over.
            Ki(s).AddCurrentKi(-90f);
            // 144 − 90 = 54 is below the 60 cost, so the press is refused and only the first use
            // is logged.
            s.Do("wait 3.5");
            s.Do("press utility");
            Assert.Single(Game.Lines("skill BrolyBody(Clone) Utility: Powered Shell"));
            Assert.Equal(54f, Ki(s).GetCurrentKi());

            // Bought while ki overflows, the shield outlasts the overflow.
            Ki(s).AddCurrentKi(186f);
            // 54 + 186 = 240 overflows the 200 max. Paying 60 for the skill ends the overflow, yet
            // the skill's own 5 s shield stays on until just past 4.9 s.
            s.Do("wait 0.1");
            s.Do("press utility");
            s.Do("wait 4.9");
            Assert.False(Ki(s).IsKiOverflowing());
            Assert.True(s.Player.HasBuff(EnergyShieldBuff.s_buffDef));
            s.Do("wait 0.2");
            Assert.False(s.Player.HasBuff(EnergyShieldBuff.s_buffDef));
        }

        [Fact]
        public void KiIsCappedAtTwiceMax()
        {
            // After 11 s of charging, ki sits at the cap of 400, twice the 200 max.
            var s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 5", "loadout utility Ki Charge", "hold utility", "wait 11");
            BrolyKiHandler ki = Ki(s);
            Assert.Equal(400f, ki.GetKiCap());
            Assert.Equal(400f, ki.GetCurrentKi());
            s.Do("release utility");
            // A hit taken at the cap adds nothing. The status line shows current/max, the cap and
            // the overflow colour.
            s.Do("hit 10");
            s.Do("status");
            Assert.Contains(Game.Log, l => l.Contains("ki 400/200 cap 400 overflow #33FF59"));
        }

        [Fact]
        public void ClientCountsOnlyHitsOnItsFighter()
        {
            // With the server inactive the session runs as a client. The flag is restored in
            // finally.
            NetworkServer.active = false;
            try
            {
                // A hit on the client's own fighter still gives 4 ki: 200 → 204.
                var s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 5", "wait 0.1", "hit 10");
                Assert.Equal(204f, Ki(s).GetCurrentKi());
                HealthComponent lemurian = SceneManager.objects.Select(o => o.GetComponent<HealthComponent>()).Single(h => h != null && h != s.Player.healthComponent);
                // Damage dealt by the fighter to the Lemurian gives no ki.
                lemurian.TakeDamage(new DamageInfo { damage = 10f, attacker = s.Player.gameObject });
                Assert.Equal(204f, Ki(s).GetCurrentKi());
                // Scene objects are cleared before the server flag is turned back on.
                SceneManager.Clear();
            }
            finally { NetworkServer.active = true; }
        }

        [Fact]
        public void OverflowKeepsASingleShieldStack()
        {
            var s = Game.Play("broly 0 0 0");
            BrolyKiHandler ki = Ki(s);
            // Ki goes 250 (overflow, gained), 350 (still one stack), 150 (lost), 210 (gained) and
            // 230 (one stack). That gives two gains and one loss, with the stack count 1 exactly
            // when ki overflows.
            foreach (float change in new[] { 50f, 100f, -200f, 60f, 20f })
            {
                ki.AddCurrentKi(change);
                s.Do("wait 0.1");
                Assert.Equal(ki.IsKiOverflowing() ? 1 : 0, s.Player.GetBuffCount(EnergyShieldBuff.s_buffDef.buffIndex));
            }
            Assert.Equal(2, Count("buff gained BrolyBody(Clone): BrolyEnergyShield"));
            Assert.Equal(1, Count("buff lost BrolyBody(Clone): BrolyEnergyShield"));
        }
    }
}
