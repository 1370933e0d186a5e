/*
 * Checks that a pawn which just intercepted draws a shield flash only when it is the plain scout
 * and not the mech, and that drawing leaves the intercept tick untouched in both cases.
 */
using RimWorld;
using Verse;
using Xunit;

namespace MonoeyeGundam.Tests
{
    public class ShieldOrbTests
    {
        [Fact]
        public void A_mech_draws_no_intercept_flash_and_keeps_its_value_while_another_pawn_still_flashes()
        {
            var map = new Map(10, 10);
            var scoutDef = new ThingDef { defName = "Scout", thingClass = typeof(Pawn) };
            scoutDef.comps.Add(new CompProperties { compClass = typeof(CompProjectileInterceptor) });
            foreach (Pawn pawn in new[] { Game.Spawn("MonoeyeGundam_Titans_Mech", 1, 1, map), Game.Spawn(scoutDef, 3, 3, map) })
            {
                var shield = pawn.AllComps.Find(c => c is CompProjectileInterceptor) as CompProjectileInterceptor;
                // Stamping the current tick makes the intercept look fresh, so a flash is due on
                // this very draw.
                shield.lastInterceptTicks = Find.TickManager.TicksGame;

                bool flashed = Game.Record(pawn.Draw).Contains($"{pawn.LabelShortCap} shield flash");

                Assert.Equal(pawn.def == scoutDef, flashed);
                Assert.Equal(Find.TickManager.TicksGame, shield.lastInterceptTicks);
            }
        }
    }
}
