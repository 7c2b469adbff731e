// The start's play script: one command a line, # starts a comment. Each command is what the game and its player
// do; the game stand-in prints what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NS_KingModUtilities;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BrolyExample
{
    public class PlayScript
    {
        /// <summary>
        /// Slot name to variant name, such as "primary" to a skill name. A later pick for the same
        /// slot replaces the earlier one. The picks are re-applied on each loadout command and on
        /// each spawn, so a fighter spawned later still gets them.
        /// </summary>
        private readonly Dictionary<string, string> m_loadout = new Dictionary<string, string>();
        /// <summary>
        /// Set by a broly command without "ai"; m_ai is set by one with it. A second spawn of the
        /// same kind replaces the reference. Most commands read m_player, so a script needs a broly
        /// line before them.
        /// </summary>
        private CharacterBody m_player;
        private CharacterBody m_ai;
        private SurvivorDef m_survivor;

        public CharacterBody Player => m_player;

        public PlayScript()
        {
            RoR2.Run.StartStage();
            // The last survivor the catalog lists: broly spawns its body, and Run ends the run
            // with it.
            m_survivor = SurvivorCatalog.allSurvivorDefs.LastOrDefault();
        }

        public void Run(IEnumerable<string> lines)
        {
            foreach (string raw in lines)
            {
                // Everything from the first # on is dropped, so "wait 2 # rest" runs "wait 2". A
                // line that is only a comment trims to empty and is skipped.
                string line = raw.Split('#')[0].Trim();
                if (line.Length > 0)
                    Do(line);
            }
            if (m_survivor != null)
                RoR2.Run.EndRun(m_survivor);
        }

        public void Do(string line)
        {
            Debug.Log("> " + line);
            // Empty entries are removed, so several spaces in a row still give one gap. A missing
            // argument makes words[n] throw IndexOutOfRangeException.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The arguments joined back with single spaces; transform uses it as a form name that
            // may contain spaces.
            string rest = string.Join(" ", words.Skip(1));
            switch (words[0])
            {
                // "broly 0 1 2 ai" spawns an AI fighter at (0, 1, 2). The flag counts only as the
                // fifth word.
                case "broly": SpawnFighter(Vec(words, 1), words.Length > 4 && words[4] == "ai"); break;
                case "enemy": SpawnEnemy(words[1], Vec(words, 2)); break;
                case "loadout":
                    // The slot is the second word and the variant is everything after it, so a
                    // variant name may contain spaces.
                    m_loadout[words[1]] = string.Join(" ", words.Skip(2));
                    ApplyLoadout();
                    break;
                case "aim":
                    // Only the direction is kept, so "aim 3 0 4" sets (0.6, 0, 0.8).
                    Input().aimDirection = Vec(words, 1).normalized;
                    break;
                case "press":
                    // A press holds the key down for exactly one fixed step, then releases it.
                    SetKey(words[1], true);
                    Wait(Time.fixedDeltaTime);
                    SetKey(words[1], false);
                    break;
                case "hold": SetKey(words[1], true); break;
                case "release": SetKey(words[1], false); break;
                case "transform": m_player.GetComponent<TransformationHandler>().RequestTransformation(TransformationBank.FindLoadedTransformationIndex(rest)); break;
                // The flags can appear anywhere after the damage, as in "hit 25 stun projectile".
                case "hit": Hit(Num(words[1]), words.Contains("projectile"), words.Contains("stun")); break;
                case "wait": Wait(Num(words[1])); break;
                case "status": Status(); break;
                case "lobby":
                    CharacterSelectController.Open();
                    Wait(Time.fixedDeltaTime);
                    break;
                // Passes null when no player has been spawned.
                case "ready": RoR2.Run.PlayerReadied(m_player?.gameObject); break;
                case "die":
                    m_player.healthComponent.Die();
                    Wait(Time.fixedDeltaTime);
                    break;
                case "duo": m_player.GetComponent<DuoSkillHandler>().RequestDuoSkill(); break;
                default: Debug.Log($"unknown command {words[0]}"); break;
            }
        }

        /// <summary>
        /// Invariant culture makes "2.5" parse the same in every locale. Text that is not a number
        /// throws FormatException.
        /// </summary>
        private static float Num(string number) => float.Parse(number, CultureInfo.InvariantCulture);
        /// <summary>
        /// Reads three consecutive words from first on as x, y and z.
        /// </summary>
        private static Vector3 Vec(string[] words, int first) => new Vector3(Num(words[first]), Num(words[first + 1]), Num(words[first + 2]));

        public void Wait(float seconds)
        {
            // Rounds to whole fixed steps and runs at least one. With fixedDeltaTime 0.02, "wait
            // 1" runs 50 steps and "wait 0" runs 1.
            for (int i = 0, n = Math.Max(1, (int)Math.Round(seconds / Time.fixedDeltaTime)); i < n; i++)
                SceneManager.Step();
        }

        private void SpawnFighter(Vector3 position, bool ai)
        {
            // An AI fighter gets a copy of the catalog's master for the survivor's body. The
            // player gets a fresh, empty GameObject.
            GameObject master = ai ? UnityEngine.Object.Instantiate(MasterCatalog.FindMasterForBody(m_survivor.bodyPrefab)) : new GameObject("PlayerMaster");
            // Reuses the master's CharacterMaster if it already has one, so the AI copy is not
            // given a second one.
            CharacterMaster characterMaster = master.GetComponent<CharacterMaster>() ?? master.AddComponent<CharacterMaster>();
            characterMaster.bodyPrefab = m_survivor.bodyPrefab;
            // Both kinds of fighter join the player team, so Hit never picks the AI fighter as the
            // enemy.
            characterMaster.teamIndex = TeamIndex.Player;
            characterMaster.isPlayer = !ai;
            CharacterBody body = characterMaster.SpawnBody(position, Quaternion.identity);
            if (ai)
                m_ai = body;
            else
                m_player = body;
            // Gives the new body the picks already stored, then lets one step run.
            ApplyLoadout();
            Wait(Time.fixedDeltaTime);
        }

        private void SpawnEnemy(string bodyName, Vector3 position)
        {
            // "enemy Beetle 0 0 5" loads "Prefabs/CharacterMasters/BeetleMonsterMaster" and spawns
            // it at (0, 0, 5).
            var prefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/" + bodyName + "MonsterMaster");
            if (prefab == null)
            {
                Debug.Log($"no monster {bodyName}");
                return;
            }
            CharacterMaster master = UnityEngine.Object.Instantiate(prefab).GetComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Monster;
            master.SpawnBody(position, Quaternion.identity);
        }

        /// <summary>The picks go to the player's fighter and the AI-driven one.</summary>
        private void ApplyLoadout()
        {
            // Fighters not yet spawned are skipped; the player is handled before the AI fighter.
            foreach (CharacterBody body in new[] { m_player, m_ai }.Where(b => b != null))
            {
                foreach (var pick in m_loadout)
                {
                    GenericSkill slot = Slot(pick.Key, body);
                    // An unknown slot name, or a body without the ultimate handler, gives a null
                    // slot. The null variant then leads to the same log as an unknown variant.
                    RoR2.Skills.SkillDef variant = slot?.skillFamily.FindSkillDef(pick.Value);
                    if (variant == null)
                    {
                        Debug.Log($"no {pick.Key} variant {pick.Value}");
                        continue;
                    }
                    // Sets the skill only when it differs, so re-applying the picks on every spawn
                    // leaves unchanged slots alone.
                    if (slot.skillDef != variant)
                        slot.SetBaseSkill(variant);
                }
            }
        }

        private GenericSkill Slot(string slotName, CharacterBody body = null)
        {
            // With no body given, the player is used; Status relies on this.
            body = body ?? m_player;
            SkillLocator locator = body.skillLocator;
            switch (slotName)
            {
                case "primary": return locator.primary;
                case "secondary": return locator.secondary;
                case "utility": return locator.utility;
                case "special": return locator.special;
                // Null when the body lacks CharacterModSkillsHandler.
                case "ultimate": return body.GetComponent<CharacterModSkillsHandler>()?.ultimate;
                default: return null;
            }
        }

        private InputBankTest Input() => m_player.inputBank;

        private void SetKey(string slotName, bool down)
        {
            InputBankTest input = Input();
            // Unknown slot names are ignored without a message.
            switch (slotName)
            {
                case "primary": input.skill1.PushState(down); break;
                case "secondary": input.skill2.PushState(down); break;
                case "utility": input.skill3.PushState(down); break;
                case "special": input.skill4.PushState(down); break;
                case "ultimate": m_player.GetComponent<CharacterModSkillsHandler>().ultimateButton.PushState(down); break;
            }
        }

        /// <summary>The nearest enemy hits the fighter; with "projectile" the inflictor is a projectile of its; "stun" stuns.</summary>
        private void Hit(float damage, bool projectile, bool stun)
        {
            // The nearest body on a team other than the player's, by squared distance. With none,
            // attacker and inflictor are null.
            CharacterBody enemy = Bodies().Where(b => b.teamComponent.teamIndex != m_player.teamComponent.teamIndex)
                .OrderBy(b => (b.transform.position - m_player.transform.position).sqrMagnitude).FirstOrDefault();
            GameObject inflictor = enemy?.gameObject;
            if (projectile)
            {
                // A temporary object owned by the enemy acts as the inflictor. It is destroyed
                // right after the damage is dealt.
                inflictor = new GameObject("EnemyProjectile");
                inflictor.AddComponent<ProjectileController>().owner = enemy?.gameObject;
            }
            m_player.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = enemy?.gameObject, inflictor = inflictor, position = m_player.corePosition,
                damageType = stun ? DamageType.Stun1s : DamageType.Generic });
            if (projectile)
                UnityEngine.Object.Destroy(inflictor);
        }

        /// <summary>
        /// Copied into an array when called, so later changes to the scene's objects do not affect
        /// the result.
        /// </summary>
        private static IEnumerable<CharacterBody> Bodies() => SceneManager.objects.Select(o => o.GetComponent<CharacterBody>()).Where(b => b != null).ToArray();

        public void Status()
        {
            foreach (CharacterBody body in Bodies())
            {
                var parts = new List<string>
                {
                    $"{body.name} ({body.teamComponent.teamIndex}) at {body.transform.position}",
                    $"health {body.healthComponent.health:0.##}/{body.maxHealth:0.##}",
                };
                KiHandler ki = body.GetComponent<KiHandler>();
                // Ki appears only for bodies with a KiHandler.
                if (ki != null)
                    parts.Add(ki.Describe());
                parts.Add("buffs [" + string.Join(", ", body.BuffNames) + "]");
                parts.Add("states " + string.Join(", ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state}")));
                Debug.Log("status " + string.Join("; ", parts));
                // The loadout, parts, model and forms lines are printed only for the player.
                if (body != m_player)
                    continue;
                Debug.Log("status loadout " + string.Join(", ", new[] { "primary", "secondary", "utility", "special", "ultimate" }
                    .Select(s => $"{s}={Slot(s)?.skillDef?.skillName ?? "none"}")));
                // The body's component type names, with repeats shown once.
                Debug.Log("status parts " + string.Join(", ", body.GetComponents<MonoBehaviour>().Select(c => c.GetType().Name).Distinct()));
                CharacterModelSwapBase swap = body.GetComponent<CharacterModelSwapBase>();
                HurtBoxGroup group = body.hurtBoxGroup;
                Debug.Log($"status model {swap?.activeModel?.name}, animator {body.GetComponent<CharacterDirection>().modelAnimator?.name}, hurt boxes " +
                    string.Join(", ", group.hurtBoxes.Select(h => h.name + (h.gameObject.activeInHierarchy ? "" : " (hidden)"))));
                TransformationHandler forms = body.GetComponent<TransformationHandler>();
                if (forms != null)
                    Debug.Log($"status forms current {forms.GetCurrentTransformationState()}; valid: {forms.DescribeValidForms()}");
            }
        }
    }
}
