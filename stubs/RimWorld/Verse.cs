/*
 * Stand-in for the game's core (namespaces Verse, Verse.AI, Verse.Sound and UnityEngine), which
 * cannot be had here. It holds only what the mod, the framework stand-in and the host call: a
 * grid of cells with its spawned things, hit points and damage, explosions in a radius, the log
 * and messages. Sounds, effecters, camera shakes, drawn rows and drawn comps are recorded as log
 * lines, so the host prints them and the tests read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public struct Rect
    {
    }
}

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public static class Log
    {
        /// <summary>Every line logged so far, in order.</summary>
        public static readonly List<string> lines = new List<string>();

        public static void Message(string text) => Write(text);
        public static void Warning(string text) => Write("Warning: " + text);
        public static void Error(string text) => Write("Error: " + text);

        private static void Write(string line)
        {
            lines.Add(line);
            UnityEngine.Debug.Log(line);
        }
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef def, bool historical = true) =>
            Log.Message($"Message ({def.defName}): {text}");

        public static void Message(string text, Thing lookTarget, MessageTypeDef def, bool historical = true) =>
            Message(text, def, historical);
    }

    public struct IntVec3
    {
        public int x, y, z;

        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool IsValid => y >= 0;

        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public override bool Equals(object obj) => obj is IntVec3 other && this == other;
        public override int GetHashCode() => (x * 397 + y) * 397 + z;
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public class Map
    {
        public readonly int sizeX, sizeZ;
        public readonly List<Thing> things = new List<Thing>();

        public Map(int sizeX, int sizeZ)
        {
            this.sizeX = sizeX;
            this.sizeZ = sizeZ;
        }
    }

    public struct LocalTargetInfo
    {
        private readonly Thing thing;
        private readonly IntVec3 cell;

        public LocalTargetInfo(Thing thing)
        {
            this.thing = thing;
            cell = IntVec3.Invalid;
        }

        public LocalTargetInfo(IntVec3 cell)
        {
            thing = null;
            this.cell = cell;
        }

        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing);
        public static implicit operator LocalTargetInfo(IntVec3 cell) => new LocalTargetInfo(cell);

        public bool HasThing => thing != null;
        public Thing Thing => thing;
        public IntVec3 Cell => thing != null ? thing.Position : cell;
    }

    public struct TargetInfo
    {
        public readonly IntVec3 Cell;
        public readonly Map Map;

        public TargetInfo(IntVec3 cell, Map map)
        {
            Cell = cell;
            Map = map;
        }
    }

    public class Def
    {
        public string defName;
        public string label;
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(Thing);
        public bool impassable;
        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class DamageDef : Def
    {
    }

    public class SoundDef : Def
    {
    }

    public class EffecterDef : Def
    {
        public Effecter Spawn(IntVec3 from, IntVec3 to, Map map)
        {
            Log.Message($"Effecter {defName} from {from} to {to}");
            return new Effecter();
        }
    }

    public class Effecter
    {
        /// <summary>The stand-in keeps nothing alive, so there is nothing to clean up.</summary>
        public void Cleanup()
        {
        }
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;

        public virtual void PostDraw()
        {
        }
    }

    public class Thing
    {
        public ThingDef def;
        public Map Map;
        public int HitPoints = 100;

        public IntVec3 Position { get; set; }

        /// <summary>
        /// The game's LabelShortCap capitalizes the first letter of the short label; this stub
        /// returns the label as written, or the defName when the label is null.
        /// </summary>
        public string LabelShortCap => def.label ?? def.defName;

        public void TakeDamage(DamageInfo dinfo)
        {
            // Unlike the game, which routes a pawn's damage through armor and health, this stub
            // subtracts the amount from HitPoints and never destroys the thing, so hit points can
            // fall below zero.
            HitPoints -= (int)dinfo.Amount;
            Log.Message($"{LabelShortCap} takes {dinfo.Amount} {dinfo.Def.defName} damage, {HitPoints} hit points left");
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> AllComps = new List<ThingComp>();

        /// <summary>Drawing a thing draws each of its comps.</summary>
        public void Draw()
        {
            foreach (ThingComp comp in AllComps)
                comp.PostDraw();
        }
    }

    public class Pawn : ThingWithComps
    {
        public Pawn_DraftController drafter;

        public Pawn()
        {
            drafter = new Pawn_DraftController(this);
        }

        public void Notify_Teleported(bool endCurrentJob = true, bool resetTweenedPos = true) =>
            Log.Message($"{LabelShortCap} teleported to {Position}");
    }

    public static class ThingMaker
    {
        /// <summary>Makes a thing of the def's class with one comp for each comp properties.</summary>
        public static Thing MakeThing(ThingDef def)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            if (thing is ThingWithComps withComps)
            {
                foreach (CompProperties props in def.comps)
                {
                    var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                    comp.parent = withComps;
                    comp.props = props;
                    withComps.AllComps.Add(comp);
                }
            }
            return thing;
        }
    }

    public static class GenSpawn
    {
        /// <summary>
        /// Unlike the game, this stub only sets the position and map and lists the thing: no
        /// SpawnSetup runs, and nothing checks that the cell lies inside the map.
        /// </summary>
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            thing.Position = cell;
            thing.Map = map;
            map.things.Add(thing);
            return thing;
        }
    }

    public static class GenAdj
    {
        private static readonly IntVec3[] Cardinal =
            { new IntVec3(0, 0, 1), new IntVec3(1, 0, 0), new IntVec3(0, 0, -1), new IntVec3(-1, 0, 0) };

        private static readonly IntVec3[] Diagonal =
            { new IntVec3(1, 0, 1), new IntVec3(1, 0, -1), new IntVec3(-1, 0, -1), new IntVec3(-1, 0, 1) };

        public static IEnumerable<IntVec3> CellsAdjacentCardinal(Thing thing) =>
            Cardinal.Select(offset => thing.Position + offset);

        public static IEnumerable<IntVec3> CellsAdjacent8Way(Thing thing) =>
            Cardinal.Concat(Diagonal).Select(offset => thing.Position + offset);
    }

    public struct DamageInfo
    {
        public enum SourceCategory
        {
            ThingOrUnknown
        }

        public readonly DamageDef Def;
        public readonly float Amount;

        /// <summary>
        /// The stub keeps only the def and the amount and ignores the other arguments, which the
        /// game's DamageInfo stores.
        /// </summary>
        public DamageInfo(DamageDef def, float amount, float armorPenetration = 0f, float angle = -1f,
            Thing instigator = null, object hitPart = null, ThingDef weapon = null,
            SourceCategory category = SourceCategory.ThingOrUnknown, Thing intendedTarget = null)
        {
            Def = def;
            Amount = amount;
        }
    }

    public static class GenExplosion
    {
        /// <summary>Deals the damage once to every thing whose cell lies within the radius.</summary>
        public static void DoExplosion(IntVec3 center, Map map, float radius, DamageDef damType, Thing instigator,
            int damAmount = -1, float armorPenetration = -1f, SoundDef explosionSound = null, ThingDef weapon = null,
            ThingDef projectile = null, Thing intendedTarget = null, List<Thing> ignoredThings = null)
        {
            Log.Message($"Explosion of {damType.defName} at {center}, radius {radius}");
            foreach (Thing thing in map.things.ToList())
            {
                if (ignoredThings != null && ignoredThings.Contains(thing)) continue;
                int dx = thing.Position.x - center.x, dz = thing.Position.z - center.z;
                // The stub compares the squared distance between cell coordinates and damages each
                // thing in range at once, unlike the game, which spreads an explosion over ticks.
                if (dx * dx + dz * dz <= radius * radius)
                    thing.TakeDamage(new DamageInfo(damType, damAmount, armorPenetration, -1f, instigator, null,
                        weapon, DamageInfo.SourceCategory.ThingOrUnknown, intendedTarget));
            }
        }
    }

    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text) => this.text = text;

        public override string ToString() => text;
    }

    public class Listing_Standard
    {
        public UnityEngine.Rect Label(string label, float maxHeight = -1f, string tooltip = null)
        {
            Log.Message($"Row: \"{label}\"");
            return default;
        }

        public UnityEngine.Rect Label(TaggedString label, float maxHeight = -1f, string tooltip = null) =>
            Label(label.ToString(), maxHeight, tooltip);
    }

    public class CameraShaker
    {
        public void DoShake(float mag) => Log.Message($"Camera shake {mag}");
    }

    public class CameraDriver
    {
        public readonly CameraShaker shaker = new CameraShaker();
    }

    public class TickManager
    {
        public int TicksGame;
    }

    public static class Find
    {
        public static readonly CameraDriver CameraDriver = new CameraDriver();
        public static readonly TickManager TickManager = new TickManager();
    }
}

namespace Verse.AI
{
    public static class GridsUtility
    {
        /// <summary>Inside the map, with no impassable thing on the cell.</summary>
        public static bool Standable(this IntVec3 cell, Map map) =>
            cell.x >= 0 && cell.z >= 0 && cell.x < map.sizeX && cell.z < map.sizeZ &&
            !map.things.Any(t => t.Position == cell && t.def.impassable);

        public static Pawn GetFirstPawn(this IntVec3 cell, Map map) =>
            map.things.OfType<Pawn>().FirstOrDefault(p => p.Position == cell);
    }
}

namespace Verse.Sound
{
    public struct SoundInfo
    {
        public TargetInfo Maker;

        public static SoundInfo InMap(TargetInfo maker) => new SoundInfo { Maker = maker };
    }

    public static class SoundStarter
    {
        public static void PlayOneShot(this SoundDef soundDef, SoundInfo info) =>
            Log.Message($"Sound {soundDef.defName} at {info.Maker.Cell}");
    }
}
