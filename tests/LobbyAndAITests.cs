/*
 * Checks the parts of the fighter outside combat: the lobby display and its voice lines, the
 * ready, death, outro and duo-request lines, the AI skill drivers choosing skills by distance, and
 * which bodies log a CharacterDirection start. Each test plays commands through Game.Play and
 * asserts on the lines gathered in Game.Log.
 */
using System.Linq;
using NS_Broly;
using RoR2;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace BrolyZMod.Tests
{
    public class LobbyAndAITests
    {
        /// <summary>
        /// Builds the log line a sound event writes for the given id and object name.
        /// </summary>
        private static string Sound(uint id, string on) => $"sound {id} on {on}";

        [Fact]
        public void LobbyReadyDeathAndOutroPlayTheFightersLines()
        {
            // The script is kept so that Run can be called on it once the lobby, ready and death
            // lines are done.
            var script = Game.Play("lobby", "broly 0 0 0", "ready", "die");
            Assert.Contains("menu display BrolyDisplay at (10, 1.2, 0)", Game.Log);
            GameObject display = SceneManager.objects.Single(o => o.name == "BrolyDisplay");
            Assert.NotNull(display.GetComponent<BrolyCharacterModelSwap>());
            Assert.NotNull(display.GetComponent<BrolyTransformationData>());
            Assert.Contains(Sound(BrolySounds.brl_broly_select2, "BrolyDisplay"), Game.Log);
            Assert.Contains(Sound(BrolySounds.brl_readyup_voice, "BrolyBody(Clone)"), Game.Log);
            Assert.Contains(Sound(BrolySounds.brl_death_voices, "BrolyBody(Clone)"), Game.Log);
            // Running an empty command list leaves the outro line as the last one logged.
            script.Run(new string[0]);
            Assert.Equal("outro: KAAAAAAKAAAAAAROOOOOOOOOT!", Game.Log.Last());

            // The asset bundle is static, so it is put back in finally. Without it, the lobby
            // places no display.
            AssetBundle bundle = BrolyAssets.LocalAssetBundle;
            BrolyAssets.LocalAssetBundle = null;
            try { Game.Play("lobby"); }
            finally { BrolyAssets.LocalAssetBundle = bundle; }
            Assert.Empty(Game.Lines("menu display"));
        }

        [Fact]
        public void AIFighterUsesItsRangedKiChargeAndSpecialDrivers()
        {
            // With the Titan 15 units away for 10 s, the AI uses all three loaded skills.
            Game.Play("broly 0 0 0 ai", "loadout secondary Eraser Shot Volley", "loadout utility Ki Charge", "loadout special Gigantic Meteor",
                "enemy Titan 15 0 0", "wait 10");
            string[] used = Game.Lines("skill BrolyBody(Clone) ").ToArray();
            Assert.Contains("skill BrolyBody(Clone) Secondary: Eraser Shot Volley", used);
            Assert.Contains("skill BrolyBody(Clone) Utility: Ki Charge", used);
            Assert.Contains("skill BrolyBody(Clone) Special: Gigantic Meteor", used);
            CharacterBody ai = SceneManager.objects.Select(o => o.GetComponent<CharacterBody>()).First(b => b != null && b.name == "BrolyBody(Clone)");
            // The Titan lies on the x axis, so a z offset over 1 shows sideways movement.
            Assert.True(Mathf.Abs(ai.transform.position.z) > 1f); // strafed

            // At 8 units the Titan is below the volley driver's range, which starts at 10 in the
            // registration log, so only Eraser Cannon is used.
            Game.Play("broly 0 0 0 ai", "loadout secondary Eraser Shot Volley", "loadout special Eraser Cannon", "enemy Titan 8 0 0", "wait 3");
            Assert.DoesNotContain("skill BrolyBody(Clone) Secondary: Eraser Shot Volley", Game.Log);
            Assert.Contains("skill BrolyBody(Clone) Special: Eraser Cannon", Game.Log);
        }

        [Fact]
        public void DuoRequestPlaysTheRequestVoice()
        {
            Game.Play("broly 0 0 0", "duo");
            Assert.Contains(Sound(BrolySounds.brl_request_voice, "BrolyBody(Clone)"), Game.Log);
        }

        [Fact]
        public void CharacterDirectionStartOnlySkippedForBrolyBody()
        {
            // The AI fighter and three enemies each log an authority line, four in all, but the
            // fighter logs no start line.
            Game.Play("broly 0 0 0 ai", "enemy Lemurian 20 0 0", "enemy Beetle 25 0 0", "enemy Titan 30 0 0", "wait 0.1");
            // Substring(25) strips "CharacterDirection start ", which is 25 characters, leaving
            // the body name.
            Assert.Equal(new[] { "LemurianBody(Clone)", "BeetleBody(Clone)", "TitanBody(Clone)" }, Game.Lines("CharacterDirection start ").Select(l => l.Substring(25)));
            Assert.Equal(4, Game.Lines("CharacterDirection authority ").Count());

            // A body with no master still gets its start call after one Step.
            GameObject masterless = new GameObject("Masterless");
            masterless.AddComponent<CharacterBody>();
            masterless.AddComponent<CharacterDirection>();
            SceneManager.Step();
            Assert.Contains("CharacterDirection start Masterless", Game.Log);
        }
    }
}
