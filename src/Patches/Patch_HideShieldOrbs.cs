/*
 * Makes the shield draw methods of CompProjectileInterceptor see lastInterceptTicks as 0 on two
 * specific mech defs, while the real value is kept. Apply wraps each declared instance method
 * whose name contains Draw with a prefix and a postfix. For a matching mech, the prefix saves the
 * field and zeroes it for the length of the draw call. The postfix then restores the saved value,
 * so only drawing sees the reset.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Reflection;
using Verse;

namespace MonoeyeGundam.Patches
{
    public static class Patch_HideShieldOrbs
    {
        /// <summary>
        /// This is a per-thread stack, so nested draw calls restore their values in last-in,
        /// first-out order. It is created lazily the first time each thread uses it.
        /// </summary>
        [ThreadStatic]
        private static Stack<int> _savedTicksStack;

        private static FieldInfo _lastInterceptTicksField;

        private static readonly string[] OurMechDefs = new string[]
        {
            "MonoeyeGundam_AEUG_Mech",
            "MonoeyeGundam_Titans_Mech"
        };

        public static void Apply(Harmony harmony)
        {
            var shieldCompType = AccessTools.TypeByName("RimWorld.CompProjectileInterceptor")
                              ?? AccessTools.TypeByName("CompProjectileInterceptor");

            if (shieldCompType == null)
            {
                Log.Warning("[MonoeyeGundam] CompProjectileInterceptor not found — shield orb patch skipped.");
                return;
            }

            _lastInterceptTicksField = AccessTools.Field(shieldCompType, "lastInterceptTicks");
            if (_lastInterceptTicksField == null)
                Log.Warning("[MonoeyeGundam] lastInterceptTicks field not found — orbs may still appear.");

            int count = 0;
            foreach (var method in shieldCompType.GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // Case-insensitive substring match, so names such as Draw, DrawAt or PostDraw all
                // qualify. Abstract and generic methods are skipped.
                if (method.Name.IndexOf("Draw", StringComparison.OrdinalIgnoreCase) < 0) continue;
                if (method.IsAbstract || method.IsGenericMethod) continue;

                var prefix  = new HarmonyMethod(typeof(Patch_HideShieldOrbs), nameof(Prefix_AnyDraw));
                var postfix = new HarmonyMethod(typeof(Patch_HideShieldOrbs), nameof(Postfix_AnyDraw));
                harmony.Patch(method, prefix: prefix, postfix: postfix);
                Log.Message($"[MonoeyeGundam] Shield orb patch: CompProjectileInterceptor.{method.Name}");
                count++;
            }

            if (count == 0)
                Log.Warning("[MonoeyeGundam] No Draw methods found on CompProjectileInterceptor.");
        }

        private static void Prefix_AnyDraw(ThingComp __instance)
        {
            if (!IsOurMech(__instance)) return;
            if (_lastInterceptTicksField == null) return;

            if (_savedTicksStack == null) _savedTicksStack = new Stack<int>();
            // Example: a stored 1500 is pushed and the field is set to 0, then the postfix pops
            // 1500 back after the draw.
            _savedTicksStack.Push((int)_lastInterceptTicksField.GetValue(__instance));
            _lastInterceptTicksField.SetValue(__instance, 0);
        }

        private static void Postfix_AnyDraw(ThingComp __instance)
        {
            if (!IsOurMech(__instance)) return;
            if (_lastInterceptTicksField == null) return;
            // Mirrors the prefix's checks, so a push and a pop happen under the same conditions.
            // An empty stack is left alone.
            if (_savedTicksStack == null || _savedTicksStack.Count == 0) return;

            _lastInterceptTicksField.SetValue(__instance, _savedTicksStack.Pop());
        }

        private static bool IsOurMech(ThingComp comp)
        {
            var pawn = comp?.parent as Pawn;
            if (pawn == null) return false;
            // A pawn with no def gets an empty name, which matches neither entry.
            string defName = pawn.def?.defName ?? "";
            foreach (string name in OurMechDefs)
                if (defName == name) return true;
            return false;
        }
    }
}
