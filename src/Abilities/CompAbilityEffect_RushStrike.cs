/*
 * Implements an ability that can dash the caster next to the target and then strikes it. Apply
 * moves the caster to a free adjacent cell found by FindAdjacentDashCell and plays the impact
 * sound. It then either sets off an explosion at the impact cell, when explosionRadius is above
 * zero, or deals a single DamageInfo to the targeted thing. Settings come from
 * CompProperties_AbilityEffect_RushStrike, and Valid rejects the caster as its own target.
 */
using System.Collections.Generic;
using Verse;
using Verse.AI;
using Verse.Sound;
using UnityEngine;
using RimWorld;

namespace MonoeyeGundam.Abilities
{
    public class CompAbilityEffect_RushStrike : CompAbilityEffect
    {
        /// <summary>
        /// Hides the base Props with a typed view of the same props object.
        /// </summary>
        private new CompProperties_AbilityEffect_RushStrike Props =>
            (CompProperties_AbilityEffect_RushStrike)props;

        public override void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
            Pawn caster = parent.pawn;
            if (caster == null || caster.Map == null) return;

            if (Props.damageDef == null)
            {
                Log.Error("[MonoeyeGundam] CompAbilityEffect_RushStrike: damageDef is null. Set <damageDef> in the AbilityDef XML.");
                return;
            }

            // The impact cell starts as the targeted cell, so a strike without a dash lands where
            // the target was picked.
            IntVec3 impactCell     = target.Cell;
            IntVec3 casterOrigin   = caster.Position;

            // --- Dash phase ---
            if (Props.dashToTarget && target.HasThing)
            {
                IntVec3 dashDest = FindAdjacentDashCell(caster, target.Thing);
                // If no cell is found, the caster stays in place and the strike still happens from
                // range.
                if (dashDest.IsValid)
                {
                    if (Props.dashEffecter != null)
                        Props.dashEffecter.Spawn(casterOrigin, dashDest, caster.Map).Cleanup();

                    caster.Position = dashDest;
                    caster.Notify_Teleported(false, true);

                    impactCell = target.HasThing ? target.Thing.Position : target.Cell;
                }
            }

            // --- Impact phase ---
            if (Props.impactSound != null)
                Props.impactSound.PlayOneShot(SoundInfo.InMap(new TargetInfo(impactCell, caster.Map)));

            // Example: radius 2.5 with 250 damage runs an explosion at the impact cell, while
            // radius 0, the default, falls through to a single direct hit.
            if (Props.explosionRadius > 0f)
            {
                GenExplosion.DoExplosion(
                    center: impactCell,
                    map: caster.Map,
                    radius: Props.explosionRadius,
                    damType: Props.damageDef,
                    instigator: caster,
                    damAmount: Props.damageAmount,
                    armorPenetration: Props.armorPenetration,
                    explosionSound: null,
                    weapon: null,
                    projectile: null,
                    intendedTarget: target.Thing,
                    ignoredThings: new List<Thing> { caster }
                );
            }
            else
            {
                Thing targetThing = target.Thing;
                // With no thing targeted and no explosion there is nothing to hit, though the
                // sound has already played.
                if (targetThing == null) return;

                var dinfo = new DamageInfo(
                    Props.damageDef,
                    Props.damageAmount,
                    Props.armorPenetration,
                    -1f,
                    caster,
                    null,
                    null,
                    DamageInfo.SourceCategory.ThingOrUnknown,
                    null);

                targetThing.TakeDamage(dinfo);
                // The camera shakes only on the direct-hit branch.
                Find.CameraDriver.shaker.DoShake(3f);
            }
        }

        private IntVec3 FindAdjacentDashCell(Pawn caster, Thing target)
        {
            // Cardinal neighbours are tried first, and each must be standable, not the caster's
            // own cell, and free of pawns.
            foreach (IntVec3 cell in GenAdj.CellsAdjacentCardinal(target))
            {
                if (cell == caster.Position) continue;
                if (!cell.Standable(caster.Map)) continue;
                if (cell.GetFirstPawn(caster.Map) != null) continue;
                return cell;
            }
            // The fallback over all eight neighbours checks the same three conditions.
            foreach (IntVec3 cell in GenAdj.CellsAdjacent8Way(target))
            {
                if (cell.Standable(caster.Map) && cell != caster.Position && cell.GetFirstPawn(caster.Map) == null)
                    return cell;
            }
            return IntVec3.Invalid;
        }

        public override bool Valid(LocalTargetInfo target, bool throwMessages = false)
        {
            if (!base.Valid(target, throwMessages))
                return false;
            if (target.Thing == parent.pawn)
            {
                if (throwMessages)
                    Messages.Message("Cannot target self.", MessageTypeDefOf.RejectInput, false);
                return false;
            }
            return true;
        }
    }

    public class CompProperties_AbilityEffect_RushStrike : CompProperties_AbilityEffect
    {
        /// <summary>
        /// Defaults are 250 damage at 0.8 armor penetration. damageDef has no default and must be
        /// set, or Apply logs an error and does nothing.
        /// </summary>
        public int damageAmount     = 250;
        public float armorPenetration = 0.8f;
        public DamageDef damageDef  = null;

        public float explosionRadius = 0f;

        // Dash
        public bool dashToTarget    = true;
        public EffecterDef dashEffecter = null;

        // Sound played at the impact point
        public SoundDef impactSound = null;

        public CompProperties_AbilityEffect_RushStrike()
        {
            // Lets the XML use these properties without naming the comp class.
            compClass = typeof(CompAbilityEffect_RushStrike);
        }
    }
}
