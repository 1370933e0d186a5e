using RimWorld;
using Verse;
using Xunit;

namespace MonoeyeGundam.Tests
{
    public class RushStrikeTests
    {
        private const string Mech = "MonoeyeGundam_AEUG_Mech";

        /// <summary>
        /// Each call builds a new Ability, but its comps share the def's own CompProperties
        /// objects, so a change to props reaches every later ability from that def; the tests that
        /// change props therefore restore them in finally.
        /// </summary>
        private static Ability RushStrike(Pawn caster) =>
            new Ability(caster, DefDatabase<AbilityDef>.GetNamed("MonoeyeGundam_RushStrike"));

        [Fact]
        public void Direct_hit_dashes_next_to_the_target_damages_it_and_shakes_the_camera()
        {
            var map = new Map(10, 10);
            Pawn caster = Game.Spawn(Mech, 2, 2, map);
            Pawn target = Game.Spawn(Mech, 6, 2, map);

            var lines = Game.Record(() => Assert.True(RushStrike(caster).Activate(target, target)));

            // The first cardinal offset is (0, 0, 1), so the caster lands on (6, 3), next to the
            // target at (6, 2).
            Assert.Equal(new IntVec3(6, 0, 3), caster.Position);
            // Hit points start at 100 and the stub lets them go below zero, so 250 damage leaves
            // -150.
            Assert.Equal(100 - 250, target.HitPoints);
            Assert.Contains("Sound Pawn_Melee_Punch_HitPawn at (6, 0, 2)", lines);
            Assert.Contains("Camera shake 3", lines);
        }

        [Fact]
        public void Dash_takes_a_diagonal_cell_when_no_cardinal_one_is_standable_and_stays_put_when_none_is()
        {
            var map = new Map(10, 10);
            Pawn caster = Game.Spawn(Mech, 2, 2, map);
            Pawn target = Game.Spawn(Mech, 6, 2, map);
            var wall = new ThingDef { defName = "Wall", impassable = true };
            foreach (IntVec3 cell in GenAdj.CellsAdjacentCardinal(target))
                GenSpawn.Spawn(ThingMaker.MakeThing(wall), cell, map);

            RushStrike(caster).Activate(target, target);
            // With walls on all four cardinal cells, the first diagonal offset (1, 0, 1) gives (7,
            // 3).
            Assert.Equal(new IntVec3(7, 0, 3), caster.Position);

            var narrow = new Map(2, 1);
            Pawn stuck = Game.Spawn(Mech, 0, 0, narrow);
            Pawn neighbour = Game.Spawn(Mech, 1, 0, narrow);
            // On the 2 by 1 map, every neighbour cell of (1, 0) lies off the map except (0, 0),
            // the caster's own, so the caster ends where it started and the hit still lands.
            RushStrike(stuck).Activate(neighbour, neighbour);
            Assert.Equal(new IntVec3(0, 0, 0), stuck.Position);
            Assert.Equal(100 - 250, neighbour.HitPoints);
        }

        [Fact]
        public void Explosion_hurts_the_things_in_its_radius_and_does_not_shake_the_camera()
        {
            var map = new Map(10, 10);
            Pawn caster = Game.Spawn(Mech, 2, 2, map);
            Pawn target = Game.Spawn(Mech, 6, 2, map);
            Pawn near = Game.Spawn(Mech, 6, 4, map);
            Pawn far = Game.Spawn(Mech, 9, 9, map);
            Ability ability = RushStrike(caster);
            dynamic props = ability.comps[0].props;
            // Radius 2.5 around (6, 2) takes in near at (6, 4), since 4 ≤ 6.25, but not far at (9,
            // 9), whose squared distance is 58; the caster dashes to (6, 3), inside the radius,
            // yet must keep 100 hit points.
            props.explosionRadius = 2.5f;
            try
            {
                var lines = Game.Record(() => ability.Activate(target, target));

                Assert.Contains("Explosion of Blunt at (6, 0, 2), radius 2.5", lines);
                Assert.DoesNotContain("Camera shake 3", lines);
            }
            finally
            {
                props.explosionRadius = 0f;
            }
            Assert.Equal(100 - 250, target.HitPoints);
            Assert.Equal(100 - 250, near.HitPoints);
            Assert.Equal(100, far.HitPoints);
            Assert.Equal(100, caster.HitPoints);
        }

        [Fact]
        public void Casting_on_itself_is_rejected_with_a_message_and_a_null_damageDef_logs_an_error()
        {
            var map = new Map(10, 10);
            Pawn caster = Game.Spawn(Mech, 2, 2, map);
            Pawn target = Game.Spawn(Mech, 6, 2, map);
            Ability ability = RushStrike(caster);

            // Ability.Activate checks every comp's Valid before any Apply, so a rejected self-cast
            // moves nothing and deals no damage.
            var lines = Game.Record(() => Assert.False(ability.Activate(caster, caster)));
            Assert.Contains("Message (RejectInput): Cannot target self.", lines);
            Assert.Equal(100, caster.HitPoints);

            dynamic props = ability.comps[0].props;
            DamageDef damageDef = props.damageDef;
            props.damageDef = null;
            try
            {
                lines = Game.Record(() => ability.Activate(target, target));
            }
            finally
            {
                props.damageDef = damageDef;
            }
            Assert.Contains("Error: [MonoeyeGundam] CompAbilityEffect_RushStrike: damageDef is null. Set <damageDef> in the AbilityDef XML.", lines);
            Assert.Equal(new IntVec3(2, 0, 2), caster.Position);
            Assert.Equal(100, target.HitPoints);
        }
    }
}
