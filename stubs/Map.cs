/*
 * Stand-in for the game host's map: cells, a grid of the things in each cell, the tick manager,
 * line and path search, and the random helpers the mods call. Only the members the mods and the
 * start call are here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse.AI;

namespace Verse
{
    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
        public bool IsValid => y >= 0;
        public float LengthHorizontal => Mathf.Sqrt(x * x + z * z);
        public Vector2 ToVector2() => new Vector2(x, z);
        public Vector3 ToVector3() => new Vector3(x, y, z);
        public Vector3 ToVector3Shifted() => new Vector3(x + 0.5f, y, z + 0.5f);
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new IntVec3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public override bool Equals(object o) => o is IntVec3 c && c == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class GenGrid
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
        public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.ThingsAt(c);
        public static Pawn GetFirstPawn(this IntVec3 c, Map map) => map.ThingsAt(c).OfType<Pawn>().FirstOrDefault();
        public static Building GetFirstBuilding(this IntVec3 c, Map map) => map.ThingsAt(c).OfType<Building>().FirstOrDefault();
        public static bool Walkable(this IntVec3 c, Map map) => c.InBounds(map) && !map.ThingsAt(c).Any(t => t.def.passability == Traversability.Impassable);
        public static IntVec3 ToIntVec3(this Vector3 v) => new IntVec3((int)Math.Floor(v.x), 0, (int)Math.Floor(v.z));
    }

    public static class Vector2Utility
    {
        /// <summary>Degrees from a to b, clockwise from +x in the map plane (y holds the map z).</summary>
        public static float AngleTo(this Vector2 a, Vector2 b) => -Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg;
    }

    public class Map
    {
        public readonly IntVec3 Size;
        readonly List<Thing>[] grid;
        public readonly List<Thing> spawnedThings = new List<Thing>();
        /// <summary>Flecks thrown on this map; they are drawn only, so they are just recorded.</summary>
        public readonly List<FleckDef> flecks = new List<FleckDef>();
        public readonly ReservationManager reservationManager = new ReservationManager();

        public Map(int size)
        {
            Size = new IntVec3(size, 1, size);
            grid = Enumerable.Range(0, size * size).Select(_ => new List<Thing>()).ToArray();
            Find.Maps.Add(this);
        }

        public List<Thing> ThingsAt(IntVec3 c) => grid[c.z * Size.x + c.x];

        /// <summary>
        /// Breadth-first search over walkable cells, diagonals included, for the nearest cell that
        /// meets the goal: the cells to walk, the start left out, or null when none is reached.
        /// </summary>
        public List<IntVec3> PathTo(IntVec3 start, Predicate<IntVec3> goal)
        {
            var prev = new Dictionary<IntVec3, IntVec3> { [start] = start };
            var open = new Queue<IntVec3>();
            open.Enqueue(start);
            while (open.Count > 0)
            {
                IntVec3 c = open.Dequeue();
                if (goal(c))
                {
                    var path = new List<IntVec3>();
                    for (; c != start; c = prev[c]) path.Insert(0, c);
                    return path;
                }
                for (int dx = -1; dx <= 1; dx++)
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        var n = new IntVec3(c.x + dx, 0, c.z + dz);
                        if (!prev.ContainsKey(n) && n.Walkable(this))
                        {
                            prev[n] = c;
                            open.Enqueue(n);
                        }
                    }
            }
            return null;
        }
    }

    public class TickManager
    {
        public int TicksGame;

        /// <summary>Ticks every thing spawned at the start of the tick, on every map.</summary>
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (Map map in Find.Maps.ToList())
                foreach (Thing thing in map.spawnedThings.ToList())
                    if (thing.Spawned) thing.DoTick();
        }
    }

    /// <summary>Holds no member the mods call; a mod keeps an unused field of this type.</summary>
    public class Game { }

    public static class Find
    {
        public static readonly TickManager TickManager = new TickManager();
        public static readonly List<Map> Maps = new List<Map>();
    }

    public static class Rand
    {
        static System.Random rng = new System.Random(0);
        public static int Seed { set => rng = new System.Random(value); }
        public static float Value => (float)rng.NextDouble();
        public static bool Chance(float chance) => chance >= 1f || Value < chance;
        public static int RangeInclusive(int min, int max) => rng.Next(min, max + 1);
        public static T RandomElement<T>(this IList<T> list) => list[rng.Next(list.Count)];
    }

    public static class GenSight
    {
        /// <summary>The cells of the line from (x0, z0) to (x1, z1), both ends included.</summary>
        public static List<IntVec3> BresenhamCellsBetween(int x0, int z0, int x1, int z1)
        {
            var cells = new List<IntVec3>();
            int dx = Math.Abs(x1 - x0), dz = -Math.Abs(z1 - z0), sx = x0 < x1 ? 1 : -1, sz = z0 < z1 ? 1 : -1, err = dx + dz;
            while (true)
            {
                cells.Add(new IntVec3(x0, 0, z0));
                if (x0 == x1 && z0 == z1) return cells;
                int e2 = 2 * err;
                if (e2 >= dz) { err += dz; x0 += sx; }
                if (e2 <= dx) { err += dx; z0 += sz; }
            }
        }
    }

    public class ThingRequest
    {
        public ThingDef singleDef;
        public static ThingRequest ForDef(ThingDef def) => new ThingRequest { singleDef = def };
    }

    public static class GenClosest
    {
        /// <summary>
        /// The nearest spawned thing of the request within maxDistance that the validator takes and
        /// that can be walked to from root, or null.
        /// </summary>
        public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest req, PathEndMode peMode, TraverseParms traverseParams, float maxDistance = 9999f, Predicate<Thing> validator = null)
        {
            return map.spawnedThings
                .Where(t => t.def == req.singleDef && (t.Position - root).LengthHorizontal <= maxDistance)
                .OrderBy(t => (t.Position - root).LengthHorizontal)
                .FirstOrDefault(t => (validator == null || validator(t)) && map.PathTo(root, PathEnd.Goal(t.Position, peMode)) != null);
        }
    }

    public static class GenCollection
    {
        public static bool NullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
    }

    public static class FleckMaker
    {
        public static void ConnectingLine(Vector3 start, Vector3 end, FleckDef fleckDef, Map map, float width = 1f) => map.flecks.Add(fleckDef);
    }
}
