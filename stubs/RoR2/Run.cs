// Game stand-in (RoR2, RoR2.CharacterAI, RoR2.Audio, RoR2.UI, three EntityStates namespaces, the global one): the AI
// and its skill drivers, sound posting and the sound engine, character select, the stage, ready-up and the run's end,
// and placeholder namespaces the mod names in using lines, each with one empty state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public class AISkillDriver : MonoBehaviour
    {
        public enum ButtonPressType { Hold, Abstain }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }

        public string customName;
        public SkillSlot skillSlot = SkillSlot.None;
        public Skills.SkillDef requiredSkill;
        public bool requireSkillReady = true;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public ButtonPressType buttonPressType = ButtonPressType.Hold;
        public MovementType movementType = MovementType.ChaseMoveTarget;
    }

    /// <summary>Each decision, the first driver whose slot is ready, whose equipped skill is the driver's and whose
    /// distance range holds the nearest enemy, presses and moves as the driver says.</summary>
    public class BaseAI : MonoBehaviour
    {
        public float decisionInterval = 0.2f;
        private float m_decisionTimer;
        private AISkillDriver m_currentDriver;

        private void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterMaster>()?.GetBody();
            if (body == null || !body.healthComponent.alive)
                return;
            m_decisionTimer -= Time.fixedDeltaTime;
            if (m_decisionTimer > 0f)
                return;
            m_decisionTimer = decisionInterval;
            InputBankTest input = body.inputBank;
            CharacterBody target = SceneObjects<CharacterBody>().Where(b => b.teamComponent.teamIndex != body.teamComponent.teamIndex && b.healthComponent.alive)
                .OrderBy(b => (b.transform.position - body.transform.position).sqrMagnitude).FirstOrDefault();
            input.skill1.PushState(false);
            input.skill2.PushState(false);
            input.skill3.PushState(false);
            input.skill4.PushState(false);
            input.moveVector = Vector3.zero;
            if (target == null)
                return;
            Vector3 toTarget = target.transform.position - body.transform.position;
            float distance = toTarget.magnitude;
            input.aimDirection = (target.corePosition - input.aimOrigin).normalized;
            AISkillDriver driver = GetComponents<AISkillDriver>().FirstOrDefault(d => Fits(d, body, distance));
            if (driver != m_currentDriver && driver != null)
                Debug.Log($"AI {body.name} uses driver {driver.customName} at {distance:0.#}");
            m_currentDriver = driver;
            if (driver == null)
                return;
            if (driver.buttonPressType != AISkillDriver.ButtonPressType.Abstain)
            {
                if (driver.skillSlot == SkillSlot.Primary)
                    input.skill1.PushState(true);
                if (driver.skillSlot == SkillSlot.Secondary)
                    input.skill2.PushState(true);
                if (driver.skillSlot == SkillSlot.Utility)
                    input.skill3.PushState(true);
                if (driver.skillSlot == SkillSlot.Special)
                    input.skill4.PushState(true);
            }
            Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z).normalized;
            switch (driver.movementType)
            {
                case AISkillDriver.MovementType.ChaseMoveTarget:
                    input.moveVector = flat;
                    break;
                case AISkillDriver.MovementType.FleeMoveTarget:
                    input.moveVector = -flat;
                    break;
                case AISkillDriver.MovementType.StrafeMovetarget:
                    input.moveVector = Vector3.Cross(Vector3.up, flat);
                    break;
            }
        }

        private static bool Fits(AISkillDriver driver, CharacterBody body, float distance)
        {
            if (distance < driver.minDistance || distance > driver.maxDistance)
                return false;
            GenericSkill slot = body.skillLocator.GetSkill(driver.skillSlot);
            if (driver.skillSlot == SkillSlot.None)
                return true;
            if (slot == null || (driver.requiredSkill != null && slot.skillDef != driver.requiredSkill))
                return false;
            return !driver.requireSkillReady || slot.IsReady();
        }

        private static IEnumerable<T> SceneObjects<T>() => UnityEngine.SceneManagement.SceneManager.objects.SelectMany(o => o.GetComponents<T>());
    }
}

namespace RoR2.Audio
{
    /// <summary>Posts a sound event on an object, as the sound engine does.</summary>
    public static class EntitySoundManager
    {
        /// <summary>
        /// In this stub the event is only posted locally; the game's server call sends the sound to
        /// the clients.
        /// </summary>
        public static void EmitSoundServer(uint soundEventId, GameObject gameObject) => AkSoundEngine.PostEvent(soundEventId, gameObject);
    }
}

namespace RoR2.UI
{
    /// <summary>The character select screen; opening it raises onOpened.</summary>
    public static class CharacterSelectController
    {
        public static event Action onOpened;

        public static void Open()
        {
            Debug.Log("character select opened");
            onOpened?.Invoke();
        }
    }
}

namespace RoR2
{
    /// <summary>The stage and the run: the world's floor, the players, readying up and the end of the run.</summary>
    public static class Run
    {
        public static event Action<GameObject> onPlayerReadied;
        public static event Action<Run.GameEndReport> onRunEnd;

        public class GameEndReport
        {
            public SurvivorDef survivor;
            public List<string> lines = new List<string>();
        }

        public static GameObject stage { get; private set; }

        /// <summary>A flat floor, top at y = 0.</summary>
        public static void StartStage()
        {
            stage = new GameObject("Stage");
            GameObject floor = new GameObject("Floor") { layer = LayerIndex.world.intVal };
            floor.transform.SetParent(stage.transform);
            BoxCollider box = floor.AddComponent<BoxCollider>();
            box.size = new Vector3(2000f, 10f, 2000f);
            box.center = new Vector3(0f, -5f, 0f);
            Debug.Log("stage started");
        }

        public static void PlayerReadied(GameObject body)
        {
            Debug.Log($"player ready {body?.name}");
            onPlayerReadied?.Invoke(body);
        }

        public static GameEndReport EndRun(SurvivorDef survivor)
        {
            var report = new GameEndReport { survivor = survivor };
            onRunEnd?.Invoke(report);
            foreach (string line in report.lines)
                Debug.Log($"outro: {line}");
            return report;
        }
    }
}

namespace EntityStates.Toolbot { public class BaseToolbotPrimarySkillState : EntityState { } }
namespace EntityStates.BeetleQueenMonster { public class SpawnState : EntityState { } }
namespace EntityStates.Huntress { public class BaseArrowBarrage : EntityState { } }

/// <summary>Game stand-in for the sound engine the game posts its events to.</summary>
public static class AkSoundEngine
{
    /// <summary>
    /// Only logs the event in this stub and returns nothing, where the sound engine's PostEvent
    /// plays it and returns a playing ID.
    /// </summary>
    public static void PostEvent(uint eventId, GameObject gameObject) => Debug.Log($"sound {eventId} on {(gameObject != null ? gameObject.name : "none")}");

    /// <summary>
    /// Always reports success in this stub after logging; the sound engine's LoadBank returns a
    /// result code, not a bool.
    /// </summary>
    public static bool LoadBank(byte[] data, string name)
    {
        Debug.Log($"sound bank loaded {name} ({data.Length} bytes)");
        return true;
    }
}
