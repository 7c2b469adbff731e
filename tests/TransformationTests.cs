/*
 * Drives the form changes through one shared session kept in m_play: its cutscenes, timing,
 * ultimates, models and rules. Do returns only the lines a command added, so each assert sees just
 * that step's output. Overflow charges ki past max, which the Legendary forms need. State,
 * Ultimate and Enemy read the live scene for the Body and Weapon state machines, the loadout's
 * ultimate and the nearest monster.
 */
using System.Collections.Generic;
using System.Linq;
using BrolyExample;
using NS_Broly;
using NS_KingModUtilities;
using RoR2;
using UnityEngine.SceneManagement;
using Xunit;

namespace BrolyZMod.Tests
{
    public class TransformationTests
    {
        private const string Me = "BrolyBody(Clone)";
        /// <summary>
        /// Set by Start. Every helper below uses it.
        /// </summary>
        private PlayScript m_play;

        private void Start(params string[] lines) => m_play = Game.Play(lines);

        /// <summary>Plays the line and gives the lines it printed.</summary>
        private List<string> Do(string line)
        {
            // Taking the log length first lets the return keep only the new lines, starting with
            // the echoed "> command" line.
            int n = Game.Log.Count;
            m_play.Do(line);
            return Game.Log.Skip(n).ToList();
        }

        private void Overflow()
        {
            // Six seconds of Ki Charge and a 1 s wait leave ki above max, which the Legendary
            // forms need.
            foreach (string line in new[] { "loadout utility Ki Charge", "hold utility", "wait 6", "release utility", "wait 1" }) Do(line);
        }

        private string State(string machine) => EntityStateMachine.FindByCustomName(m_play.Player.gameObject, machine).state.ToString();
        /// <summary>
        /// Takes the text after "ultimate=" on the status loadout line.
        /// </summary>
        private string Ultimate() => Do("status").First(l => l.StartsWith("status loadout")).Split("ultimate=")[1];
        /// <summary>
        /// Picks the monster whose z is closest to the given value.
        /// </summary>
        private CharacterBody Enemy(float z) => SceneManager.objects.Select(o => o.GetComponent<CharacterBody>()).
            Where(b => b != null && b.teamComponent.teamIndex == TeamIndex.Monster).OrderBy(b => System.Math.Abs(b.transform.position.z - z)).First();

        [Fact]
        public void FormsPlayTheirCutscenesFirstThenInstant()
        {
            Start("broly 0 0 0", "enemy Titan 0 0 30", "enemy Lemurian 0 0 40");
            // Skip(1) drops the echoed command. The voice, the cutscene state and the animation
            // follow in that order.
            var l = Do("transform Super Saiyan A Type");
            Assert.Equal(new[] { $"sound {BrolySounds.brl_transform_ssja_voice} on {Me}", $"state {Me} Body: TransformationCutsceneState", "animation BrolyModel layer 0: SSJA_Transform" }, l.Skip(1).Take(3));
            // The form lands between 0.7 and 0.9 s, and the cutscene state lasts until about 2 s.
            Assert.DoesNotContain(Do("wait 0.7"), x => x.StartsWith("transformed"));
            l = Do("wait 0.2");
            Assert.Contains($"transformed {Me}: Super Saiyan A Type", l);
            Assert.Contains($"sound {BaseSounds.transformation} on {Me}", l);
            Assert.Contains("effect spawned TSuperSaiyanATypeStartAura at (0, 0, 0) for 10s", l);
            Do("wait 1");
            Assert.Equal("TransformationCutsceneState", State("Body"));
            Do("wait 0.2");
            Assert.Equal("GenericCharacterMain", State("Body"));

            l = Do("transform Super Saiyan C Type");
            Assert.Equal(new[] { $"sound {BrolySounds.brl_medium_yell_voices} on {Me}", $"state {Me} Body: TransformationCutsceneState", "animation BrolyModel layer 0: Transform" }, l.Skip(1).Take(3));
            Do("wait 2");
            l = Do("transform Super Saiyan A Type");
            // A form already seen is applied at once: only the echo, transformed and ultimate
            // lines appear.
            Assert.Equal(new[] { "> transform Super Saiyan A Type", $"transformed {Me}: Super Saiyan A Type", $"ultimate {Me}: Gigantic Cluster" }, l);

            Overflow();
            // Legendary locks ki and starts the long cutscene, with the camera pulled back.
            l = Do("transform Legendary Super Saiyan");
            Assert.Contains($"ki locked {Me}", l);
            Assert.Contains($"state {Me} Body: LegendarySuperSaiyanTransformationCutsceneState", l);
            Assert.Contains("camera offset (0, 4, -20)", l);
            Assert.DoesNotContain(Do("wait 1.8"), x => x.StartsWith("effect spawned LSSJ_Cutscene_start"));
            Assert.Contains(Do("wait 0.2"), x => x.StartsWith("effect spawned LSSJ_Cutscene_start"));
            Assert.DoesNotContain(Do("wait 4.5"), x => x.StartsWith("damage "));
            l = Do("wait 0.2");
            // The blast lands after about 6.5 s: the Titan takes 130 and drops from 1200 to 1070.
            Assert.Equal(new[] { $"damage {Me} -> TitanBody(Clone): 130 (Generic), health 1070" }, l.Where(x => x.StartsWith("damage ")));
            Assert.Contains("colour grade begins", l);
            Assert.Contains("camera offset (0, 8, -40)", l);
            Assert.DoesNotContain(Do("wait 1.2"), x => x.StartsWith("transformed"));
            l = Do("wait 0.2");
            // With hue and camera lines filtered out, Skip(1) drops the echoed wait. The remaining
            // lines must match in order.
            Assert.Equal(new[] { $"transformed {Me}: Legendary Super Saiyan", $"model {Me}: BrolyModel_LSSJ active", $"ultimate {Me}: Omega Blaster",
                $"first transformation {Me}: Legendary Super Saiyan", $"sound {BrolySounds.brl_transform_lssj_start} on {Me}" },
                l.Where(x => !x.StartsWith("colour grade hue") && !x.StartsWith("camera")).Skip(1));
            Assert.Equal("camera offset (0, 2, -10)", l.Last(x => x.StartsWith("camera")));
            l = Do("wait 1");
            Assert.Contains($"ki unlocked {Me}", l);
            Assert.Contains("colour grade ends", l);
            Assert.Equal("GenericCharacterMain", State("Body"));
        }

        [Fact]
        public void EachFormUnlocksItsUltimate()
        {
            Start("broly 0 0 0");
            Assert.Equal("none", Ultimate());
            // Each entry gives a form, the ultimate it unlocks and the wait that covers its
            // cutscene.
            foreach (var (form, ultimate, wait) in new[] { ("Super Saiyan A Type", "Gigantic Cluster", "wait 2.2"), ("Super Saiyan C Type", "Explosive Wave", "wait 2"),
                ("Legendary Super Saiyan", "Omega Blaster", "wait 9.5"), ("Legendary Super Saiyan 3", "Double Eraser Cannon", "wait 9.5") })
            {
                // The Legendary forms need overflowing ki first.
                if (form.StartsWith("Legendary")) Overflow();
                Do("transform " + form);
                Do(wait);
                Assert.Equal(ultimate, Ultimate());
            }
            Assert.Contains($"model {Me}: BrolyModel_LSSJ active", Game.Log);
            // Going back to a non-Legendary form swaps the base model back in.
            Assert.Contains($"model {Me}: BrolyModel active", Do("transform Super Saiyan A Type"));
        }

        [Fact]
        public void ExplosiveWaveGrowsAndHitsAroundTheFighter()
        {
            // Super Saiyan C Type unlocks Explosive Wave, which is pressed at once.
            Start("broly 0 0 0", "enemy Titan 0 0 5", "enemy Titan 0 0 20", "transform Super Saiyan C Type", "wait 2", "press ultimate");
            CharacterBody near = Enemy(5), far = Enemy(20);
            var l = Do("wait 0.4");
            // The wave spends all ki. Armor boost and no gravity hold during its wind-up.
            Assert.Equal(0f, m_play.Player.GetComponent<KiHandler>().GetCurrentKi());
            foreach (string line in new[] { $"state {Me} Weapon: ExplosiveWaveSkill", $"buff gained {Me}: bdArmorBoost", $"gravity off {Me}", $"sound {BrolySounds.brl_medium_yell_voices} on {Me}" })
                Assert.Contains(line, l);
            Assert.DoesNotContain(l, x => x.StartsWith("effect spawned ExplosiveWaveFX"));
            l = Do("wait 0.2");
            Assert.Contains("effect spawned ExplosiveWaveFX at (0, 0.33, 0) for 3s", l);
            Assert.Contains($"buff lost {Me}: bdArmorBoost", l);
            Do("wait 0.9");
            // About 1.5 s in, the wave has reached the Titan at 5 but not the one at 20.
            Assert.True(near.healthComponent.health < 1200f && far.healthComponent.health == 1200f);
            float before = near.healthComponent.health;
            Do("wait 0.8");
            // The near Titan loses 104 over 0.8 s, which is eight times the base damage of 13.
            Assert.Equal(8 * 13f, before - near.healthComponent.health);
            Assert.True(far.healthComponent.health < 1200f);
            Assert.Equal("ExplosiveWaveSkill", State("Weapon"));
            l = Do("wait 0.3");
            Assert.Contains("destroyed ExplosiveWaveFX", l);
            Assert.Contains($"gravity on {Me}", l);
            Assert.Equal("Idle", State("Weapon"));
        }

        [Fact]
        public void Rules_LegendaryNeedsOverflowAndUnknownFormsGiveNoUltimate()
        {
            Start("broly 0 0 0");
            // Without overflow both Legendary forms are refused, and the fighter stays in base
            // form.
            Assert.Contains($"transformation refused {Me}: Legendary Super Saiyan", Do("transform Legendary Super Saiyan"));
            Assert.Contains($"transformation refused {Me}: Legendary Super Saiyan 3", Do("transform Legendary Super Saiyan 3"));
            Assert.Equal("Base Form", m_play.Player.GetComponent<TransformationHandler>().GetCurrentTransformationState().displayName);
            // An unknown form key has no ultimate and gives "None".
            Assert.Equal("None", m_play.Player.GetComponent<CharacterTransformationData>().GetTransformationSkillName("TUnknownForm"));
        }

        [Fact]
        public void Rules_LegendaryNeverInstant_FastAfterFirst_InvulnerableOnlyInTheLongCutscene()
        {
            Start("broly 0 0 0", "enemy Titan 0 0 10");
            Overflow();
            Do("transform Legendary Super Saiyan");
            Do("wait 1");
            // The first, long Legendary cutscene rejects damage.
            Assert.Contains("damage rejected TitanBody(Clone) -> " + Me, Do("hit 10"));
            Do("wait 8.5");
            Do("transform Super Saiyan C Type");
            Do("wait 2");
            float titan = Enemy(10).healthComponent.health;
            // After the first time, Legendary plays a fast cutscene. It is not instant: the form
            // lands between 0.9 and 1.1 s.
            var l = Do("transform Legendary Super Saiyan");
            Assert.Contains($"sound {BrolySounds.brl_transform_lssj_cutscene_fast_start} on {Me}", l);
            Assert.DoesNotContain(l, x => x.StartsWith("transformed"));
            Do("wait 0.5");
            // Hits land during the fast cutscene.
            Assert.Contains(Do("hit 10"), x => x.StartsWith($"damage TitanBody(Clone) -> {Me}: "));
            Assert.DoesNotContain(Do("wait 0.4"), x => x.StartsWith("transformed"));
            Assert.Contains($"transformed {Me}: Legendary Super Saiyan", Do("wait 0.2"));
            Assert.Equal("LegendarySuperSaiyanTransformationCutsceneState", State("Body"));
            Do("wait 0.5");
            Assert.Equal("GenericCharacterMain", State("Body"));
            // The fast cutscene leaves the Titan's health unchanged.
            Assert.Equal(titan, Enemy(10).healthComponent.health);
        }
    }
}
