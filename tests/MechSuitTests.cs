/*
 * Checks how the mod works with the mech-suit framework: drafting refused without power, a
 * fallback patch on the Drafted setter, the component toggle and the stat block, each on fresh
 * AEUG mechs whose comps are reached by type name.
 */
using System.Linq;
using HarmonyLib;
using Verse;
using Xunit;

namespace MonoeyeGundam.Tests
{
    public class MechSuitTests
    {
        private const string Mech = "MonoeyeGundam_AEUG_Mech";

        [Fact]
        public void Only_a_powered_suit_can_be_drafted()
        {
            var map = new Map(10, 10);
            Pawn powered = Game.Spawn(Mech, 1, 1, map);
            Pawn unpowered = Game.Spawn(Mech, 3, 3, map);
            Game.Comp(unpowered, "CompMechSuit").power = 0f;

            powered.drafter.Drafted = true;
            unpowered.drafter.Drafted = true;

            Assert.True(powered.drafter.Drafted);
            Assert.False(unpowered.drafter.Drafted);
        }

        [Fact]
        public void Fallback_on_the_Drafted_setter_refuses_an_unpowered_suit_with_a_message_and_lets_undrafting_through()
        {
            var harmony = new Harmony("monoeye.gundam.tests.fallback");
            // Applies the fallback by hand under its own Harmony id; the finally block removes
            // only that id, so the patches installed at load stay for the other tests.
            AccessTools.Method("MonoeyeGundam.Patches.Patch_BlockDraftWhenNoPower:PatchSetDrafted")
                .Invoke(null, new object[] { harmony, AccessTools.TypeByName("taranchuk_mechsuits.CompMechSuit") });
            try
            {
                var map = new Map(10, 10);
                Pawn mech = Game.Spawn(Mech, 1, 1, map);
                dynamic suit = Game.Comp(mech, "CompMechSuit");
                suit.power = 0f;

                var lines = Game.Record(() => mech.drafter.Drafted = true);
                Assert.False(mech.drafter.Drafted);
                Assert.Contains("Message (RejectInput): AEUG mech cannot be drafted: out of power.", lines);

                suit.power = 50f;
                mech.drafter.Drafted = true;
                suit.power = 0f;
                mech.drafter.Drafted = false;
                Assert.False(mech.drafter.Drafted);
            }
            finally
            {
                harmony.UnpatchAll(harmony.Id);
            }
        }

        [Fact]
        public void A_toggled_off_component_is_not_drawn()
        {
            Pawn mech = Game.Spawn(Mech, 1, 1, new Map(10, 10));
            dynamic component = Game.Comp(mech, "MechComponent");
            const string drawn = "AEUG mech draws its mech component";

            component.allowUse = false;
            Assert.DoesNotContain(drawn, Game.Record(mech.Draw));
            component.allowUse = true;
            Assert.Contains(drawn, Game.Record(mech.Draw));
        }

        [Fact]
        public void Blank_stat_rows_are_skipped_and_the_others_drawn()
        {
            Pawn mech = Game.Spawn(Mech, 1, 1, new Map(10, 10));

            var rows = Game.Record(() => Game.Comp(mech, "CompMechSuit").DrawStatBlock(new Listing_Standard()))
                .Where(line => line.StartsWith("Row: "));

            // DrawStatBlock writes three rows, and the middle one is blank while the suit has
            // power, so two expected rows mean the blank one is dropped.
            Assert.Equal(new[] { "Row: \"Power: 100\"", "Row: \"Hit points: 100\"" }, rows);
        }
    }
}
