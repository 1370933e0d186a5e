/*
 * Stand-in for the game program, which cannot be had here. Its arguments are mod folders in load
 * order; it loads them as the game does at startup, then plays one short scene that reaches each
 * of the mod's jobs. The log, messages and drawing records print as they happen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;

ModLoader.Load(args);
// The game has run a while before the scene starts.
Find.TickManager.TicksGame = 1000;
var map = new Map(10, 10);
Pawn aeug = Spawn(DefDatabase<ThingDef>.GetNamed("MonoeyeGundam_AEUG_Mech"), 2, 2);
Pawn titans = Spawn(DefDatabase<ThingDef>.GetNamed("MonoeyeGundam_Titans_Mech"), 2, 7);
var scoutDef = new ThingDef { defName = "Scout", label = "Scout", thingClass = typeof(Pawn) };
scoutDef.comps.Add(new CompProperties { compClass = typeof(CompProjectileInterceptor) });
Pawn scout = Spawn(scoutDef, 6, 2);

Console.WriteLine("== Rush Strike: AEUG mech on the scout, then on itself");
var rushStrike = new Ability(aeug, DefDatabase<AbilityDef>.GetNamed("MonoeyeGundam_RushStrike"));
Print(aeug, scout);
rushStrike.Activate(scout, scout);
Print(aeug, scout);
rushStrike.Activate(aeug, aeug);

Console.WriteLine("== Draft: AEUG mech powered, Titans mech out of power");
dynamic titansSuit = Comp(titans, "CompMechSuit");
if (titansSuit != null) titansSuit.power = 0f;
aeug.drafter.Drafted = true;
titans.drafter.Drafted = true;
Console.WriteLine($"{aeug.LabelShortCap} drafted: {aeug.drafter.Drafted}; {titans.LabelShortCap} drafted: {titans.drafter.Drafted}");

Console.WriteLine("== Mech component toggled off, then on");
dynamic component = Comp(aeug, "MechComponent");
foreach (bool allowUse in new[] { false, true })
{
    if (component != null) component.allowUse = allowUse;
    Console.WriteLine($"drawing with allowUse={allowUse}");
    aeug.Draw();
}

Console.WriteLine("== Stat block of the powered AEUG mech");
Comp(aeug, "CompMechSuit")?.DrawStatBlock(new Listing_Standard());

Console.WriteLine("== Shield orbs: an intercept on the AEUG mech and on the scout, then both drawn");
foreach (Pawn pawn in new[] { aeug, scout })
{
    var shield = pawn.AllComps.OfType<CompProjectileInterceptor>().First();
    shield.lastInterceptTicks = Find.TickManager.TicksGame;
    pawn.Draw();
    Console.WriteLine($"{pawn.LabelShortCap} lastInterceptTicks after the draw: {shield.lastInterceptTicks}");
}

Pawn Spawn(ThingDef def, int x, int z) => (Pawn)GenSpawn.Spawn(ThingMaker.MakeThing(def), new IntVec3(x, 0, z), map);

void Print(params Pawn[] pawns)
{
    foreach (Pawn pawn in pawns)
        Console.WriteLine($"{pawn.LabelShortCap} at {pawn.Position}, {pawn.HitPoints} hit points");
}

static dynamic Comp(Pawn pawn, string typeName) => pawn.AllComps.Find(c => c.GetType().Name == typeName);

public static class ModLoader
{
    /// <summary>
    /// Loads the mod folders in order as the game does: every folder's Assemblies/*.dll, then all
    /// Defs/**/*.xml, then the static constructor of each [StaticConstructorOnStartup] type.
    /// </summary>
    public static void Load(IEnumerable<string> folders)
    {
        var assemblies = new List<Assembly>();
        var defFiles = new List<string>();
        foreach (string folder in folders)
        {
            string assemblyDir = Path.Combine(folder, "Assemblies");
            if (Directory.Exists(assemblyDir))
                assemblies.AddRange(Directory.GetFiles(assemblyDir, "*.dll").Order().Select(Assembly.LoadFrom));
            string defDir = Path.Combine(folder, "Defs");
            if (Directory.Exists(defDir))
                defFiles.AddRange(Directory.GetFiles(defDir, "*.xml", SearchOption.AllDirectories).Order());
        }
        DirectXmlLoader.LoadDefs(defFiles);
        foreach (Type type in assemblies.SelectMany(a => a.GetTypes()))
            if (type.IsDefined(typeof(StaticConstructorOnStartup)))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
    }
}
