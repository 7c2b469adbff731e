// Hook stand-in (On.RoR2): the hooks on HealthComponent.TakeDamage, CharacterBody's first buff stack gained and final
// stack lost, and CharacterDirection.Start. Each is a static event whose handlers wrap the game stand-in's method, in
// the order added.
using System;
using System.Collections.Generic;

namespace On.RoR2
{
    internal static class HookChain
    {
        /// <summary>Each handler wraps the chain built so far, so the last added runs first.</summary>
        internal static TOrig Build<TOrig, THook>(List<THook> hooks, TOrig orig, Func<THook, TOrig, TOrig> wrap)
        {
            TOrig chain = orig;
            foreach (THook hook in hooks.ToArray())
                chain = wrap(hook, chain);
            return chain;
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        private static readonly List<hook_TakeDamage> s_takeDamage = new List<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => s_takeDamage.Add(value); remove => s_takeDamage.Remove(value); }

        internal static void InvokeTakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamage orig) =>
            HookChain.Build<orig_TakeDamage, hook_TakeDamage>(s_takeDamage, orig, (h, inner) => (s, d) => h(inner, s, d))(self, damageInfo);
    }

    public static class CharacterBody
    {
        public delegate void orig_OnBuffFirstStackGained(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFirstStackGained(orig_OnBuffFirstStackGained orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void orig_OnBuffFinalStackLost(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFinalStackLost(orig_OnBuffFinalStackLost orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        private static readonly List<hook_OnBuffFirstStackGained> s_gained = new List<hook_OnBuffFirstStackGained>();
        private static readonly List<hook_OnBuffFinalStackLost> s_lost = new List<hook_OnBuffFinalStackLost>();
        public static event hook_OnBuffFirstStackGained OnBuffFirstStackGained { add => s_gained.Add(value); remove => s_gained.Remove(value); }
        public static event hook_OnBuffFinalStackLost OnBuffFinalStackLost { add => s_lost.Add(value); remove => s_lost.Remove(value); }

        internal static void InvokeOnBuffFirstStackGained(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, orig_OnBuffFirstStackGained orig) =>
            HookChain.Build<orig_OnBuffFirstStackGained, hook_OnBuffFirstStackGained>(s_gained, orig, (h, inner) => (s, b) => h(inner, s, b))(self, buffDef);

        internal static void InvokeOnBuffFinalStackLost(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, orig_OnBuffFinalStackLost orig) =>
            HookChain.Build<orig_OnBuffFinalStackLost, hook_OnBuffFinalStackLost>(s_lost, orig, (h, inner) => (s, b) => h(inner, s, b))(self, buffDef);
    }

    public static class CharacterDirection
    {
        public delegate void orig_Start(global::RoR2.CharacterDirection self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.CharacterDirection self);
        private static readonly List<hook_Start> s_start = new List<hook_Start>();
        public static event hook_Start Start { add => s_start.Add(value); remove => s_start.Remove(value); }

        internal static void InvokeStart(global::RoR2.CharacterDirection self, orig_Start orig) =>
            HookChain.Build<orig_Start, hook_Start>(s_start, orig, (h, inner) => s => h(inner, s))(self);
    }
}
