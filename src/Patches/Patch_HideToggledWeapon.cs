/*
 * Stops drawing of mech-suit components whose allowUse field is false. Apply caches that field and
 * puts one prefix on each declared, non-abstract, non-generic instance method named exactly Draw
 * on MechComponent. The prefix returns the field's value, so false skips the original draw.
 */
using HarmonyLib;
using System.Reflection;
using Verse;

namespace MonoeyeGundam.Patches
{
    public static class Patch_HideToggledWeapon
    {
        /// <summary>
        /// Set once in Apply; while it is null, the prefix lets every draw run.
        /// </summary>
        private static FieldInfo _allowUseField;

        public static void Apply(Harmony harmony)
        {
            var compType = AccessTools.TypeByName("taranchuk_mechsuits.MechComponent");

            if (compType == null)
            {
                Log.Warning("[MonoeyeGundam] MechComponent type not found — toggle-hide patch skipped.");
                return;
            }

            _allowUseField = AccessTools.Field(compType, "allowUse");
            if (_allowUseField == null)
            {
                Log.Warning("[MonoeyeGundam] allowUse field not found — toggle-hide patch skipped.");
                return;
            }

            var prefix = new HarmonyMethod(typeof(Patch_HideToggledWeapon), nameof(Prefix_Draw));
            int count = 0;

            foreach (var methodInfo in compType.GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // This is an exact name match, unlike the substring test used for shield draw
                // methods, so each Draw overload gets the same prefix.
                if (methodInfo.Name != "Draw") continue;
                if (methodInfo.IsAbstract || methodInfo.IsGenericMethod) continue;

                harmony.Patch(methodInfo, prefix: prefix);
                Log.Message($"[MonoeyeGundam] Toggle-hide patch applied to MechComponent.{methodInfo.Name}({methodInfo.GetParameters().Length} params)");
                count++;
            }

            if (count == 0)
                Log.Warning("[MonoeyeGundam] No Draw methods found on MechComponent — toggle-hide patch skipped.");
        }

        /// <summary>
        /// Returning false makes Harmony skip the original Draw, and a message is logged on every
        /// skipped call.
        /// </summary>
        private static bool Prefix_Draw(object __instance)
        {
            if (_allowUseField == null) return true;
            bool allow = (bool)_allowUseField.GetValue(__instance);
            if (!allow)
                Log.Message("[MonoeyeGundam] Prefix_Draw: allowUse=false, suppressing draw.");
            return allow;
        }
    }
}
