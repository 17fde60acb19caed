/*
 * Stand-in for the game host's things: spawning on a map cell, moving, ticking, taking damage and
 * being destroyed, comps made from the def's comps, motes, saving in memory, and the no-op drawing
 * helpers the mods call. Only the members the mods and the start call are here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public enum DestroyMode { Vanish, KillFinalize }
    public enum WipeMode { Vanish }
    public enum Traversability { Standable, PassThroughOnly, Impassable }
    public enum FillCategory { None, Partial, Full }
    public enum AltitudeLayer { MoteOverhead = 20, Projectile = 22 }

    public class Thing
    {
        public ThingDef def;
        public int HitPoints;
        internal bool forbidden;
        IntVec3 position = IntVec3.Invalid;
        Map map;

        public Map Map => map;
        public Map MapHeld => map;
        public bool Spawned => map != null;
        public bool Destroyed { get; private set; }
        public virtual Vector3 DrawPos => position.ToVector3Shifted();
        public virtual Vector2 DrawSize => new Vector2(1f, 1f);

        /// <summary>Moving a spawned thing moves it in the map's cell grid too.</summary>
        public IntVec3 Position
        {
            get => position;
            set
            {
                if (Spawned) map.ThingsAt(position).Remove(this);
                position = value;
                if (Spawned) map.ThingsAt(position).Add(this);
            }
        }

        public virtual void PostMake() => HitPoints = def.maxHitPoints;

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            this.map = map;
            map.spawnedThings.Add(this);
            map.ThingsAt(position).Add(this);
        }

        public void DeSpawn()
        {
            map.ThingsAt(position).Remove(this);
            map.spawnedThings.Remove(this);
            map = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Destroyed) return;
            if (Spawned) DeSpawn();
            Destroyed = true;
        }

        /// <summary>Loses hit points by the amount and is destroyed at none left.</summary>
        public virtual void TakeDamage(DamageInfo dinfo)
        {
            // Damage here comes straight off hit points, truncated to a whole number, ignoring
            // armour penetration and angle, which the game's damage handling takes into account.
            HitPoints -= (int)dinfo.Amount;
            if (HitPoints <= 0) Destroy(DestroyMode.KillFinalize);
        }

        public void DoTick() => Tick();
        protected virtual void Tick() { }
        public virtual void ExposeData() { }
        protected virtual void DrawAt(Vector3 drawLoc, bool flip = false) { }
        public override string ToString() => def.defName;
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();

        public override void PostMake()
        {
            base.PostMake();
            foreach (CompProperties props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }

        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            foreach (ThingComp comp in comps) comp.PostSpawnSetup(respawningAfterLoad);
        }

        protected override void Tick()
        {
            foreach (ThingComp comp in comps) comp.CompTick();
        }
    }

    public class Building : ThingWithComps { }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void CompTick() { }
        public virtual void Notify_Equipped(Pawn pawn) { }
        public virtual IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn) => Enumerable.Empty<FloatMenuOption>();
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.GetComp<T>();
        public static bool TryGetComp<T>(this Thing thing, out T comp) where T : ThingComp => (comp = thing.TryGetComp<T>()) != null;
    }

    public static class ThingMaker
    {
        /// <summary>
        /// stuff is ignored in this stub, while the game sets the thing's material from it.
        /// </summary>
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.PostMake();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(ThingDef def, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(ThingMaker.MakeThing(def), loc, map, wipeMode);

        /// <summary>
        /// wipeMode is ignored here, so things already on the cell stay, unlike the game, which
        /// clears conflicting things.
        /// </summary>
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish)
        {
            newThing.Position = loc;
            newThing.SpawnSetup(map, false);
            return newThing;
        }
    }

    public class Mote : ThingWithComps
    {
        public Vector3 exactPosition;
        public float Scale = 1f;
        public float rotationRate;
        protected int age;
        public override Vector3 DrawPos => exactPosition;

        /// <summary>A mote fades after a second (60 ticks).</summary>
        protected override void Tick()
        {
            if (++age > 60) Destroy();
        }
    }

    public class MoteThrown : Mote
    {
        Vector3 velocity;

        public void SetVelocity(float angle, float speed)
        {
            float rad = angle * Mathf.PI / 180f;
            velocity = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad)) * speed;
        }

        protected override void Tick()
        {
            exactPosition += velocity;
            base.Tick();
        }
    }

    public static class Altitudes
    {
        public static float AltitudeFor(this AltitudeLayer layer) => (int)layer * 0.385f;
    }

    public static class MaterialPool
    {
        /// <summary>
        /// Every call gives a new blank material, ignoring texture path, shader and queue, where
        /// the game loads the texture and hands back a cached material.
        /// </summary>
        public static Material MatFrom(string texPath, Shader shader, int renderQueue) => new Material();
    }

    public static class ShaderDatabase
    {
        public static readonly Shader Transparent = new Shader();
    }

    public static class MapMaterialRenderQueues
    {
        public const int Tornado = 3000;
    }

    public static class MeshPool
    {
        /// <summary>
        /// The size is ignored and a new mesh made each call, where the game returns a cached plane
        /// of that size.
        /// </summary>
        public static Mesh GridPlane(Vector2 size) => new Mesh();
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    /// <summary>
    /// The save file: while saving, each look stores its value under its label; while loading, it
    /// reads the value back, or the default when the label was not saved. Otherwise looks do nothing.
    /// </summary>
    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static readonly Dictionary<string, object> saved = new Dictionary<string, object>();
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default, bool forceSave = false)
        {
            // Values equal to the default are stored too, where the game leaves them out unless
            // forceSave is set; all labels share one flat dictionary, so equal labels from
            // different things overwrite each other.
            if (Scribe.mode == LoadSaveMode.Saving) Scribe.saved[label] = value;
            else if (Scribe.mode == LoadSaveMode.LoadingVars) value = Scribe.saved.TryGetValue(label, out object v) ? (T)v : defaultValue;
        }
    }

    public enum LookMode { Reference }

    /// <summary>Saves a copy of the list; references load as the same things.</summary>
    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            List<T> copy = list?.ToList();
            Scribe_Values.Look(ref copy, label);
            if (Scribe.mode == LoadSaveMode.LoadingVars) list = copy;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class MustTranslateAttribute : Attribute { }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;
        public FloatMenuOption(string label, Action action) { Label = label; this.action = action; }
        public bool Disabled => action == null;
    }
}

namespace Verse.Sound
{
    public class Sustainer
    {
        public void Maintain() { }
    }
}
