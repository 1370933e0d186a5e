/*
 * Keeps mech suits without power from being drafted. Apply first looks for a draftability check on
 * the suit comp and adds a postfix that turns a true result false when the comp's HasPower
 * property reads false. If neither check method exists, it falls back to a prefix on the draft
 * controller's Drafted setter. That prefix finds the suit comp on the pawn by type name and
 * cancels drafting with a rejection message.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Reflection;
using Verse;

namespace MonoeyeGundam.Patches
{
    public static class Patch_BlockDraftWhenNoPower
    {
        public static void Apply(Harmony harmony)
        {
            var compMechSuitType = AccessTools.TypeByName("taranchuk_mechsuits.CompMechSuit");
            if (compMechSuitType == null)
            {
                Log.Warning("[MonoeyeGundam] CompMechSuit type not found — draft/power patch skipped.");
                return;
            }

            // Two method names are tried in order, and only the first one found is patched.
            var draftCheckMethod = AccessTools.Method(compMechSuitType, "IsDraftableMechSuit")
                                ?? AccessTools.Method(compMechSuitType, "CanDraftMech");

            if (draftCheckMethod == null)
            {
                PatchSetDrafted(harmony, compMechSuitType);
                return;
            }

            var postfix = new HarmonyMethod(typeof(Patch_BlockDraftWhenNoPower),
                nameof(Postfix_IsDraftable));

            harmony.Patch(draftCheckMethod, postfix: postfix);
            Log.Message($"[MonoeyeGundam] Draft/power patch applied to: {draftCheckMethod.Name}");
        }

        /// <summary>
        /// Only narrows the result: a false result is left alone, and a missing HasPower property
        /// or a null value counts as powered, so drafting stays allowed.
        /// </summary>
        private static void Postfix_IsDraftable(object __instance, ref bool __result)
        {
            if (!__result) return;

            var compType = __instance?.GetType();
            var hasPowerProp = compType?.GetProperty("HasPower",
                BindingFlags.Public | BindingFlags.Instance);

            if (hasPowerProp == null) return;

            bool hasPower = (bool)(hasPowerProp.GetValue(__instance) ?? true);
            if (!hasPower) __result = false;
        }

        private static void PatchSetDrafted(Harmony harmony, Type compMechSuitType)
        {
            var draftControllerType = typeof(Pawn_DraftController);
            var setDraftedMethod = AccessTools.PropertySetter(draftControllerType, "Drafted");

            if (setDraftedMethod == null)
            {
                Log.Warning("[MonoeyeGundam] Pawn_DraftController.set_Drafted not found — power/draft patch skipped.");
                return;
            }

            var prefix = new HarmonyMethod(typeof(Patch_BlockDraftWhenNoPower),
                nameof(Prefix_SetDrafted));

            harmony.Patch(setDraftedMethod, prefix: prefix);
            Log.Message("[MonoeyeGundam] Draft/power patch applied via set_Drafted fallback.");
        }

        /// <summary>
        /// Undrafting (value false) always passes through. Returning false skips the real setter,
        /// so the drafted state stays unchanged and the message says why.
        /// </summary>
        private static bool Prefix_SetDrafted(Pawn_DraftController __instance, bool value)
        {
            if (!value) return true;

            var pawn = __instance.pawn;
            if (pawn == null) return true;

            // Matches by simple type name, so a comp class named CompMechSuit in any namespace is
            // taken.
            var comp = pawn.AllComps?.Find(c => c.GetType().Name == "CompMechSuit");
            if (comp == null) return true;

            var hasPowerProp = comp.GetType().GetProperty("HasPower",
                BindingFlags.Public | BindingFlags.Instance);
            if (hasPowerProp == null) return true;

            bool hasPower = (bool)(hasPowerProp.GetValue(comp) ?? true);
            if (!hasPower)
            {
                Messages.Message(
                    $"{pawn.LabelShortCap} cannot be drafted: out of power.",
                    pawn,
                    MessageTypeDefOf.RejectInput,
                    false);
                return false;
            }

            return true;
        }
    }
}
