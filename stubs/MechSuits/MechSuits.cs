/*
 * Stand-in for the mech-suit framework mod, which cannot be had here: a suit comp with its stored
 * power, draftability check and stat block, a drawn mech component the player can toggle, and the
 * framework's own patch that keeps a suit undrafted when it is not draftable.
 */
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace taranchuk_mechsuits
{
    public class CompMechSuit : ThingComp
    {
        public float power = 100f;

        public bool HasPower => power > 0f;

        public bool IsDraftableMechSuit() => parent.HitPoints > 0;

        public void DrawStatBlock(Listing_Standard listing)
        {
            listing.Label($"Power: {power}");
            // The warning row stays blank while the suit has power.
            listing.Label(HasPower ? "" : "Out of power");
            listing.Label(new TaggedString($"Hit points: {parent.HitPoints}"));
        }
    }

    public class MechComponent : ThingComp
    {
        /// <summary>The player's toggle for this component.</summary>
        public bool allowUse = true;

        public override void PostDraw() => Draw();

        public void Draw() => Log.Message($"{parent.LabelShortCap} draws its mech component");
    }

    [StaticConstructorOnStartup]
    public static class MechSuitsMod
    {
        static MechSuitsMod()
        {
            new Harmony("taranchuk.mechsuits").Patch(
                AccessTools.PropertySetter(typeof(Pawn_DraftController), "Drafted"),
                postfix: new HarmonyMethod(typeof(MechSuitsMod), nameof(KeepUndraftable)));
        }

        /// <summary>A drafted suit that is not draftable is undrafted again.</summary>
        private static void KeepUndraftable(Pawn_DraftController __instance)
        {
            var suit = __instance.pawn.AllComps.OfType<CompMechSuit>().FirstOrDefault();
            if (__instance.Drafted && suit != null && !suit.IsDraftableMechSuit())
                __instance.Drafted = false;
        }
    }
}
