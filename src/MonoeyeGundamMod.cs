/*
 * At startup, hands one Harmony instance to four patch classes; each Apply finds its own targets
 * by reflection and skips with a warning when they are absent.
 */
using HarmonyLib;
using Verse;

namespace MonoeyeGundam
{
    [StaticConstructorOnStartup]
    public static class MonoeyeGundamMod
    {
        static MonoeyeGundamMod()
        {
            var harmony = new Harmony("com.monoeye.gundam.aeug");

            Patches.Patch_RemoveBlankStatRows.Apply(harmony);
            Patches.Patch_BlockDraftWhenNoPower.Apply(harmony);
            Patches.Patch_HideShieldOrbs.Apply(harmony);
            Patches.Patch_HideToggledWeapon.Apply(harmony);

            Log.Message("[MonoeyeGundam] Ready.");
        }
    }
}
