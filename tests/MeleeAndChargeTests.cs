/*
 * Covers the primary combo and Gigantic Charge, mostly through log lines counted by prefix. Charge
 * drives a hold of utility one fixed frame at a time and measures when the dash began and how long
 * it ran. The three mine pods stand in the dash's path along +z.
 */
using System.Linq;
using BrolyExample;
using NS_KingModUtilities;
using RoR2;
using UnityEngine;
using Xunit;

namespace BrolyZMod.Tests
{
    public class MeleeAndChargeTests
    {
        /// <summary>
        /// Three targets 8 units apart on the +z line that the aim points along.
        /// </summary>
        private static readonly string[] Pods = { "enemy MinePod 0 0 8", "enemy MinePod 0 0 16", "enemy MinePod 0 0 24" };

        /// <summary>Holds utility for that long; gives when the dash began and how long it ran, from the hold.</summary>
        private static (PlayScript script, float start, float length) Charge(float hold, params string[] setup)
        {
            // The aim is set to +z first, so the dash runs through the pods. Setup lines go before
            // the hold.
            PlayScript s = Game.Play(new[] { "broly 0 0 0", "aim 0 0 1" }.Concat(setup).Append("hold utility").ToArray());
            // A start of −1 means the dash effect has not appeared yet.
            float start = -1f, dt = Time.fixedDeltaTime;
            for (int frame = 1; frame < 300; frame++)
            {
                s.Wait(dt);
                // Release falls on the frame nearest the hold time: with a 0.02 s step, a 1.2 s
                // hold releases on frame 60.
                if (frame == (int)System.Math.Round(hold / dt)) s.Do("release utility");
                if (start < 0f && Game.Lines("effect spawned GiganticCharge_Dash_FX").Any()) start = frame * dt;
                // Length runs from the first dash effect to its stop effect. Both are in seconds
                // of frames.
                if (Game.Lines("effect stopped GiganticCharge_Dash_FX").Any()) return (s, start, frame * dt - start);
            }
            // A length of −1 means the dash never stopped within 299 frames.
            return (s, start, -1f);
        }

        [Fact]
        public void PrimaryComboPlaysItsSevenSwingsInOrderThenStartsOver()
        {
            // A 4.5 s hold plays the seven swings and then starts over. After a pause, one press
            // gives a ninth swing, which opens the combo again.
            Game.Play("broly 0 0 0", "enemy Titan 0 0 5", "hold primary", "wait 4.5", "release primary", "wait 1.5", "press primary", "wait 0.6");
            // Words 4 and 6 of each swing line are the animation clip and the sound clip.
            string[] clips = Game.Lines("melee BrolyBody(Clone) swing ").Select(l => l.Split(' ')[4] + " " + l.Split(' ')[6]).ToArray();
            Assert.Equal(new[]
            {
                "Melee_Attack_0, EIB_ATC_010", "Melee_Attack_1, EIB_ATC_001", "Melee_Attack_2, EIB_ATC_002", "Melee_Attack_3, EIB_ATC_003",
                "Melee_Attack_4, EIB_ATC_004", "Melee_Attack_5, EIB_ATC_005", "Melee_Attack_6, EIB_ATC_008", "Melee_Attack_0, EIB_ATC_010",
                "Melee_Attack_0, EIB_ATC_010",
            }, clips);
            // Every swing deals 26, twice the registered base damage of 13, and turns the hip lock
            // on.
            Assert.Equal(9, Game.Lines("damage BrolyBody(Clone) -> TitanBody(Clone): 26 ").Count());
            Assert.Equal(9, Game.Lines("hip lock BrolyBody(Clone): on").Count());
            // Swing sound 0 plays for eight swings and sound 1 for one.
            Assert.Equal(8, Game.Lines($"sound {BaseSounds.primary_swing_0} on BrolyBody(Clone)").Count());
            Assert.Single(Game.Lines($"sound {BaseSounds.primary_swing_1} on BrolyBody(Clone)"));
        }

        [Fact]
        public void GiganticChargeFullHoldDashesThroughThreeEnemies()
        {
            // A 1.2 s hold is a full charge: the dash begins near 1 s and lasts 1.2–1.32 s.
            var (s, start, length) = Charge(1.2f, Pods);
            s.Wait(1f);
            Assert.InRange(start, 0.98f, 1.06f);
            Assert.Equal(3, Game.Lines("damage BrolyBody(Clone) -> MinePodBody(Clone): 65 ").Count());
            // Animation speed drops to 0 once per pod hit, and is back at 1 afterward.
            Assert.Equal(3, Game.Lines("animation BrolyModel speed 0").Count());
            Assert.InRange(length, 1.2f, 1.32f);
            Assert.InRange(s.Player.transform.position.z, 25f, 30f);
            // About 40 ki is drained over the charge.
            Assert.InRange(s.Player.GetComponent<KiHandler>().GetCurrentKi(), 159f, 162f);
            Assert.Equal(1f, s.Player.GetComponent<CharacterDirection>().modelAnimator.speed);
            Assert.Equal("Idle", EntityStateMachine.FindByCustomName(s.Player.gameObject, "Weapon").state.GetType().Name);
        }

        [Fact]
        public void GiganticChargeRules()
        {
            // A release during prep ends it early, after 0.25 s of drain.
            var early = Charge(0.5f);
            // A release at 0.5 s starts the dash at once and leaves 172–175 ki.
            Assert.InRange(early.start, 0.48f, 0.56f);
            Assert.InRange(early.script.Player.GetComponent<KiHandler>().GetCurrentKi(), 172f, 175f);

            // The extension is capped by the charge: a tap keeps a charge near 0.25, so its hits add at most ~0.38 s.
            var tap = Charge(0.02f, Pods);
            Assert.True(Game.Lines("damage BrolyBody(Clone) -> MinePodBody(Clone)").Count() >= 2);
            Assert.InRange(tap.length, 0.84f, 0.92f);
        }
    }
}
