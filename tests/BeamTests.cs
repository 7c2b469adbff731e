/*
 * Plays the Broly beam skills on a fresh stage and checks the weapon state, ki, armor, move speed
 * and the lines the game logged. Each test starts with Game.Play, advances time with further Do
 * commands, then reads Game.Log or filters it by prefix with Game.Lines. Weapon and Ki read the
 * player's state machine named Weapon and its KiHandler at the moment of the call. Armor 16 and
 * speed 9 are the resting values that the skills change and then restore.
 */
using System.Globalization;
using System.Linq;
using BrolyExample;
using EntityStates;
using NS_Broly;
using NS_KingModUtilities;
using RoR2;
using Xunit;

namespace BrolyZMod.Tests
{
    public class BeamTests
    {
        private static EntityState Weapon(PlayScript s) => EntityStateMachine.FindByCustomName(s.Player.gameObject, "Weapon").state;
        private static float Ki(PlayScript s) => s.Player.GetComponent<KiHandler>().GetCurrentKi();

        [Fact]
        public void EraserCannonChargesThenFiresOnItsOwn()
        {
            // The 0.5 s wait stops mid-charge, where armor is raised from 16 to 41 and speed is
            // halved from 9 to 4.5.
            PlayScript s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 30", "loadout special Eraser Cannon", "press special", "wait 0.5");
            CharacterBody body = s.Player;
            Assert.IsType<EraserCannonSkill>(Weapon(s));
            Assert.Contains("animation BrolyModel layer 1: Eraser_Cannon_Charge", Game.Log);
            Assert.Contains(Game.Log, l => l.StartsWith("effect spawned EraserCannonChargeFX"));
            Assert.Equal((41f, 4.5f), (body.armor, body.moveSpeed));
            Assert.InRange(Ki(s), 100f, 119f);
            // With no release the cannon has fired by 2 s. The expected damage is formatted with
            // at most two decimals, so the line matches for any body damage.
            s.Do("wait 1.5");
            Assert.Contains(Game.Log, l => l.StartsWith($"projectile fired EraserCannonProjectile by BrolyBody(Clone) at (0, 2, 0.6) toward (0, 0, 1), damage {body.damage * 16f:0.##}, speed 80"));
            Assert.Contains(Game.Log, l => l.StartsWith("projectile exploded EraserCannonProjectile") && l.EndsWith("radius 12"));
            Assert.Contains("effect spawned EraserCannonExplosionFX at (0, 2, 29.4) for 2s", Game.Log);
            Assert.Contains("camera shake at (0, 2, 29.4): amplitude 2, frequency 180, 1.1s, radius 150", Game.Log);
            Assert.Contains("death LemurianBody(Clone)", Game.Log);
            Assert.IsType<Idle>(Weapon(s));
            Assert.Equal((16f, 9f), (body.armor, body.moveSpeed));
        }

        [Fact]
        public void DoubleEraserCannonFiresTwoEqualShots()
        {
            PlayScript s = Game.Play("broly 0 0 0", "loadout ultimate Double Eraser Cannon", "press ultimate", "wait 3");
            // Equal lines mean both shots share their launch point, direction, damage and speed.
            string[] shots = Game.Lines("projectile fired EraserCannonProjectile").ToArray();
            Assert.Equal(2, shots.Length);
            Assert.Equal(shots[0], shots[1]);
            Assert.Contains($"damage {s.Player.damage * 16f:0.##},", shots[0]);
            // Substring(30) drops the 30-character prefix "animation BrolyModel layer 1: ",
            // leaving only the clip names in the order they played.
            string[] anims = Game.Lines("animation BrolyModel layer 1: ").Select(l => l.Substring(30)).ToArray();
            Assert.Equal(new[] { "Eraser_Cannon_Charge", "UpperIdle", "Eraser_Cannon_Fire", "Eraser_Cannon_Fire_2", "UpperIdle" }, anims);
            Assert.IsType<Idle>(Weapon(s));
        }

        [Fact]
        public void GiganticMeteorThrowsThenBeamsOnRelease()
        {
            PlayScript s = Game.Play("broly 0 0 0", "enemy Lemurian 0 0 3", "loadout special Gigantic Meteor", "hold special", "wait 0.5");
            CharacterBody body = s.Player;
            Assert.Equal(100f, Ki(s));
            Assert.Equal(4.5f, body.moveSpeed);
            // The meteor leaves between 0.5 and 0.9 s, 0.4 to the right of the cannon's launch
            // point, at a quarter of the cannon's 16x damage.
            s.Do("wait 0.4");
            Assert.Contains($"projectile fired GiganticMeteorProjectile by BrolyBody(Clone) at (0.4, 2, 0.6) toward (0, 0, 1), damage {body.damage * 4f:0.##}, speed 40", Game.Log);
            Assert.Contains("stun LemurianBody(Clone) for 1s", Game.Log);
            // At 2.9 s the beam is charging and the start phase's slowing bonus is gone, but
            // nothing fires while the key is held.
            s.Do("wait 2");
            Assert.IsType<GiganticMeteorChargeSkill>(Weapon(s));
            Assert.Contains("bonus stats removed GiganticMeteorStart on BrolyBody(Clone): armor 16, speed 9", Game.Log);
            Assert.Empty(Game.Lines("beam "));
            s.Do("release special");
            s.Do("wait 0.1");
            // Splitting the single beam line on spaces puts range at word 3, radius at word 5 and
            // the damage multiplier at word 6. Number trims the trailing comma or x before
            // parsing.
            string[] beam = Game.Lines("beam BrolyBody(Clone): ").Single().Split(' ');
            float Number(int wordIndex) => float.Parse(beam[wordIndex].TrimEnd(',', 'x'), CultureInfo.InvariantCulture);
            // Range is taken as 60 + 30 x charge and inverted to get the charge, which must pass
            // 1. Radius and damage are then checked against that same charge. In the held-on case
            // below, range 124.2 gives charge 2.14, radius 1.2 + 0.33 x 2.14 = 1.91 and damage 20
            // + 10 x 2.14 = 41.4.
            float charge = (Number(3) - 60f) / 30f;
            Assert.True(charge > 1f);
            Assert.Equal(1.2f + 0.33f * charge, Number(5), 2);
            Assert.Equal(20f + 10f * charge, Number(6), 1);
            Assert.EndsWith("for 1.5s", Game.Log.Last(l => l.StartsWith("beam ")));
            Assert.Contains("animation BrolyModel layer 1: Gigantic_Meteor_Skill_2", Game.Log);
            Assert.Contains("effect spawned GiganticMeteorBeamFX at (0, 1, 0)", Game.Log);
            Assert.Contains("death LemurianBody(Clone)", Game.Log);
            // The beam lasts 1.5 s: it is still firing 1.4 s after the release and is Idle by 1.6
            // s.
            s.Do("wait 1.3");
            Assert.IsType<BeamFireSkillState>(Weapon(s));
            s.Do("wait 0.2");
            Assert.IsType<Idle>(Weapon(s));
            Assert.Equal((16f, 9f), (body.armor, body.moveSpeed));

            // Held on, the charge stops growing once ki is empty and the beam fires.
            s = Game.Play("broly 0 0 0", "loadout special Gigantic Meteor", "hold special", "wait 4");
            Assert.Equal(0f, Ki(s));
            Assert.IsType<BeamFireSkillState>(Weapon(s));
            Assert.Contains("beam BrolyBody(Clone): range 124.2, radius 1.91, 41.4x damage a second for 1.5s", Game.Log);
        }

        [Fact]
        public void ChargeRules()
        {
            // The cannon's damage mult follows its charge mult, never below the base.
            Assert.Equal(16f, EraserCannonSkill.GetTotalDamageMult(0.5f));
            Assert.Equal(21f, EraserCannonSkill.GetTotalDamageMult(1.5f));

            // The meteor's speed bundle goes when its state exits early.
            PlayScript s = Game.Play("broly 0 0 0", "loadout special Gigantic Meteor", "press special", "wait 0.3");
            Assert.Equal(4.5f, s.Player.moveSpeed);
            // The 0.02 s wait lets a frame run, so the state change takes effect before the
            // checks.
            EntityStateMachine.FindByCustomName(s.Player.gameObject, "Weapon").SetNextStateToMain();
            s.Do("wait 0.02");
            Assert.Contains("bonus stats removed GiganticMeteorStart on BrolyBody(Clone): armor 16, speed 9", Game.Log);
            Assert.Equal(9f, s.Player.moveSpeed);

            // Released at once, the beam still waits for the minimum charge time.
            s = Game.Play("broly 0 0 0", "loadout special Gigantic Meteor", "press special", "wait 1.1");
            Assert.IsType<GiganticMeteorChargeSkill>(Weapon(s));
            s.Do("wait 0.8");
            Assert.IsType<GiganticMeteorChargeSkill>(Weapon(s));
            s.Do("wait 0.1");
            Assert.IsType<BeamFireSkillState>(Weapon(s));
            // At 0.95 s the cannon has fired nothing yet; the first test shows it firing by 2 s.
            s = Game.Play("broly 0 0 0", "loadout special Eraser Cannon", "press special", "wait 0.95");
            Assert.IsType<EraserCannonSkill>(Weapon(s));
            Assert.Empty(Game.Lines("projectile fired"));
        }
    }
}
