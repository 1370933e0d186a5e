/*
 * Stand-in for the game's RimWorld namespace, which cannot be had here: abilities made from their
 * def's comp properties, the draft controller, message types and the projectile interceptor's
 * shield drawing. Only what the mod, the framework stand-in and the host call.
 */
using System;
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public class MessageTypeDef : Def
    {
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }

    public class AbilityDef : Def
    {
        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class CompProperties_AbilityEffect : CompProperties
    {
    }

    public class CompAbilityEffect
    {
        public Ability parent;
        public CompProperties props;

        public CompProperties_AbilityEffect Props => (CompProperties_AbilityEffect)props;

        public virtual void Apply(LocalTargetInfo target, LocalTargetInfo dest)
        {
        }

        public virtual bool Valid(LocalTargetInfo target, bool throwMessages = false) => true;
    }

    public class Ability
    {
        public Pawn pawn;
        public AbilityDef def;
        public List<CompAbilityEffect> comps = new List<CompAbilityEffect>();

        public Ability(Pawn pawn, AbilityDef def)
        {
            this.pawn = pawn;
            this.def = def;
            foreach (CompProperties props in def.comps)
            {
                var comp = (CompAbilityEffect)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }

        /// <summary>Casts on the target when every comp finds it valid; returns whether it did.</summary>
        public bool Activate(LocalTargetInfo target, LocalTargetInfo dest)
        {
            foreach (CompAbilityEffect comp in comps)
                if (!comp.Valid(target, true)) return false;
            foreach (CompAbilityEffect comp in comps)
                comp.Apply(target, dest);
            return true;
        }
    }

    public class Pawn_DraftController
    {
        public Pawn pawn;
        private bool draftedInt;

        public Pawn_DraftController(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public bool Drafted
        {
            get => draftedInt;
            set => draftedInt = value;
        }
    }

    public class CompProjectileInterceptor : ThingComp
    {
        /// <summary>How many ticks the flash of a stopped projectile stays on the shield.</summary>
        private const int FlashTicks = 60;

        /// <summary>The tick of the last stopped projectile.</summary>
        public int lastInterceptTicks = -999999;

        public override void PostDraw()
        {
            if (Find.TickManager.TicksGame - lastInterceptTicks < FlashTicks)
                Log.Message($"{parent.LabelShortCap} shield flash");
        }
    }
}
