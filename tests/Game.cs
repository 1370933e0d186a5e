using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MonoeyeGundam.Tests
{
    /// <summary>Loads the mod folders once, as the host does, and spawns pawns for the tests.</summary>
    internal static class Game
    {
        public static readonly string Root;

        static Game()
        {
            string dir = AppContext.BaseDirectory;
            // Walks up from the test output folder to the first folder that holds About/About.xml,
            // which is taken as the mod root.
            while (!File.Exists(Path.Combine(dir, "About", "About.xml")))
                dir = Path.GetDirectoryName(dir);
            Root = dir;
            ModLoader.Load(new[] { "stubs/RimWorld", "stubs/MechSuits", "." }.Select(f => Path.Combine(Root, f)));
            Find.TickManager.TicksGame = 1000;
        }

        public static Pawn Spawn(ThingDef def, int x, int z, Map map) =>
            (Pawn)GenSpawn.Spawn(ThingMaker.MakeThing(def), new IntVec3(x, 0, z), map);

        public static Pawn Spawn(string defName, int x, int z, Map map) =>
            Spawn(DefDatabase<ThingDef>.GetNamed(defName), x, z, map);

        public static dynamic Comp(Pawn pawn, string typeName) => pawn.AllComps.Find(c => c.GetType().Name == typeName);

        /// <summary>The log lines written while the action runs.</summary>
        public static List<string> Record(Action action)
        {
            // Log.lines is one static list, so this slice holds only the action's own lines
            // because test parallelization is turned off for the assembly.
            int start = Log.lines.Count;
            action();
            return Log.lines.Skip(start).ToList();
        }
    }
}
