/*
 * Removes empty label rows from the mech suit's stat block. A transpiler on
 * CompMechSuit.DrawStatBlock swaps each call to a Listing_Standard Label overload taking (any
 * type, float, string) for a call to LabelIfNotBlank. That method returns early for null or
 * whitespace text. Otherwise it calls the matching Label overload by reflection, so non-blank rows
 * are still drawn through the listing's own method.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Verse;

namespace MonoeyeGundam.Patches
{
    public static class Patch_RemoveBlankStatRows
    {
        public static void Apply(Harmony harmony)
        {
            var compType = AccessTools.TypeByName("taranchuk_mechsuits.CompMechSuit");
            if (compType == null)
            {
                Log.Warning("[MonoeyeGundam] CompMechSuit not found — stat gap patch skipped.");
                return;
            }

            var method = AccessTools.Method(compType, "DrawStatBlock");
            if (method == null)
            {
                Log.Warning("[MonoeyeGundam] DrawStatBlock not found — stat gap patch skipped.");
                return;
            }

            var transpiler = new HarmonyMethod(typeof(Patch_RemoveBlankStatRows), nameof(Transpiler));
            harmony.Patch(method, transpiler: transpiler);
            Log.Message("[MonoeyeGundam] Stat gap patch applied via DrawStatBlock transpiler.");
        }

        // Static replacement for Listing_Standard.Label(T, float, string) returning R
        // Skips drawing when the text is blank/whitespace, and then returns default(R)
        public static R LabelIfNotBlank<T, R>(Listing_Standard listing, T text, float maxHeight, string tooltip)
        {
            // Example: text of "   ", or an object whose ToString gives an empty string, draws
            // nothing.
            if (text == null) return default;
            if (string.IsNullOrWhiteSpace(text.ToString())) return default;

            // Delegate to the real Label method via reflection
            var original = listing.GetType().GetMethod(
                "Label",
                BindingFlags.Public | BindingFlags.Instance,
                null,
                new[] { text.GetType(), typeof(float), typeof(string) },
                null);

            // The overload is chosen by the runtime type of text. If no public Label takes that
            // exact type with a float and a string, nothing is drawn.
            return original?.Invoke(listing, new object[] { text, maxHeight, tooltip }) is R result ? result : default;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Find all Label(object, float, string) overloads on Listing_Standard
            var labelMethods = typeof(Listing_Standard)
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m =>
                {
                    // Any Label whose last two parameters are float and string counts, whatever
                    // the first parameter's type, so each such call in DrawStatBlock is
                    // redirected.
                    if (m.Name != "Label") return false;
                    var p = m.GetParameters();
                    return p.Length == 3 &&
                           p[1].ParameterType == typeof(float) &&
                           p[2].ParameterType == typeof(string);
                })
                .ToHashSet();

            var replacement = typeof(Patch_RemoveBlankStatRows)
                .GetMethod(nameof(LabelIfNotBlank), BindingFlags.Public | BindingFlags.Static);

            int patchCount = 0;

            foreach (var inst in instructions)
            {
                // The static replacement takes the listing as its first parameter and is made for
                // the overload's text and return types, so the instance and the three arguments
                // already on the stack line up with it unchanged and the result matches.
                if ((inst.opcode == OpCodes.Callvirt || inst.opcode == OpCodes.Call) &&
                    inst.operand is MethodInfo mi &&
                    labelMethods.Contains(mi))
                {
                    bool isVoid = mi.ReturnType == typeof(void);
                    // Stack: [listing] [text] [maxHeight] [tooltip] -> call static
                    yield return new CodeInstruction(OpCodes.Call, replacement.MakeGenericMethod(
                        mi.GetParameters()[0].ParameterType, isVoid ? typeof(object) : mi.ReturnType));
                    if (isVoid) yield return new CodeInstruction(OpCodes.Pop);
                    patchCount++;
                    continue;
                }

                yield return inst;
            }

            // Because this is an iterator, the check runs only after Harmony has read the whole
            // sequence, and the count covers every redirected call.
            if (patchCount == 0)
                Log.Warning("[MonoeyeGundam] DrawStatBlock transpiler found no Label() calls to replace — stat gap may still show.");
            else
                Log.Message($"[MonoeyeGundam] DrawStatBlock transpiler replaced {patchCount} Label() call(s).");
        }
    }
}
