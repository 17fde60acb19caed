/*
 * Stand-in for the game host's defs: the def classes and properties the mods read, a def database,
 * a plain XML loader for the host's and each mod's Defs/*.xml, and the filling of every [DefOf]
 * class's static fields by name. Only the members the mods and the start call are here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RimWorld;
using Verse;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
        public override string ToString() => defName;
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public List<CompProperties> comps = new List<CompProperties>();
        public List<VerbProperties> verbs = new List<VerbProperties>();
        public ProjectileProperties projectile;
        public Traversability passability;
        public float fillPercent;
        public int maxHitPoints = 100;
        public List<VerbProperties> Verbs => verbs;
        public bool CanBenefitFromCover => typeof(Pawn).IsAssignableFrom(thingClass);
        public FillCategory Fillage => fillPercent >= 1f ? FillCategory.Full : fillPercent > 0f ? FillCategory.Partial : FillCategory.None;
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class ProjectileProperties
    {
        public DamageDef damageDef;
        public int damageAmountBase;
        /// <summary>Cells per 100 ticks.</summary>
        public float speed = 100f;
        public bool flyOverhead;
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(HediffWithComps);
        public List<HediffCompProperties> comps = new List<HediffCompProperties>();
        public bool isBad = true;
        public float initialSeverity = 1f;
    }

    public class HediffCompProperties
    {
        public Type compClass;
    }

    public class DamageDef : Def
    {
        /// <summary>The injury a pawn gets from this damage.</summary>
        public HediffDef hediff;
    }

    public class FleckDef : Def { }
    public class BodyPartTagDef : Def { }

    public class BodyPartDef : Def
    {
        public List<BodyPartTagDef> tags = new List<BodyPartTagDef>();
    }

    public class SkillDef : Def { }

    public class JobDef : Def
    {
        public Type driverClass;
        public string reportString;
    }

    public class EffecterDef : Def
    {
        public Effecter Spawn(Thing target, Map map) => new Effecter(this, target.Position, map);
        public Effecter Spawn(IntVec3 target, Map map) => new Effecter(this, target, map);
    }

    /// <summary>A running effect; drawn only, so it just remembers where it plays.</summary>
    public class Effecter
    {
        public EffecterDef def;
        public IntVec3 cell;
        public Map map;
        public bool cleanedUp;
        public Effecter(EffecterDef def, IntVec3 cell, Map map) { this.def = def; this.cell = cell; this.map = map; }
        public void Cleanup() => cleanedUp = true;
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => ModLoader.defs.OfType<T>();
        public static T GetNamed(string defName) => (T)ModLoader.Named(typeof(T), defName);
    }

    /// <summary>Loads the host's defs, every mod's assembly and defs, and fills the DefOfs.</summary>
    public static class ModLoader
    {
        internal static readonly List<Def> defs = new List<Def>();
        static readonly List<Action> resolvers = new List<Action>();
        static List<Type> types;

        /// <summary>
        /// root holds stubs/Defs and the numbered mod folders; a mod folder NNN_Name ships the
        /// assembly Name and its Defs/*.xml. Loads once.
        /// </summary>
        public static void LoadAll(string root)
        {
            if (defs.Count > 0) return;
            var files = Directory.GetFiles(Path.Combine(root, "stubs", "Defs"), "*.xml").ToList();
            foreach (string dir in Directory.GetDirectories(root, "0*_*").OrderBy(d => d))
            {
                string folder = Path.GetFileName(dir);
                Assembly.Load(folder.Substring(folder.IndexOf('_') + 1));
                if (Directory.Exists(Path.Combine(dir, "Defs"))) files.AddRange(Directory.GetFiles(Path.Combine(dir, "Defs"), "*.xml"));
            }
            types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == typeof(Def).Assembly || a.GetReferencedAssemblies().Any(n => n.Name == typeof(Def).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes()).ToList();
            foreach (string file in files)
                foreach (XElement e in XDocument.Load(file).Root.Elements())
                    defs.Add((Def)Parse(e, TypeNamed((string)e.Attribute("Class") ?? e.Name.LocalName)));
            resolvers.ForEach(r => r());
            resolvers.Clear();
            foreach (Type t in types.Where(t => t.IsDefined(typeof(DefOf), false)))
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Static))
                    f.SetValue(null, Named(f.FieldType, f.Name));
        }

        internal static Def Named(Type type, string defName) =>
            defs.FirstOrDefault(d => type.IsInstanceOfType(d) && d.defName == defName)
            ?? throw new KeyNotFoundException($"no {type.Name} named {defName}");

        static Type TypeNamed(string name) =>
            types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name)
            ?? throw new TypeLoadException($"no class named {name}");

        /// <summary>
        /// A def, or an object inside one: each child element sets the field of its name. A Class
        /// attribute picks a subclass; a list's items are li elements.
        /// </summary>
        static object Parse(XElement e, Type type)
        {
            if (e.Attribute("Class") != null) type = TypeNamed((string)e.Attribute("Class"));
            if (type == typeof(string)) return e.Value;
            if (type == typeof(Type)) return TypeNamed(e.Value.Trim());
            if (type.IsEnum) return Enum.Parse(type, e.Value.Trim());
            if (type.IsPrimitive) return Convert.ChangeType(e.Value.Trim(), type, CultureInfo.InvariantCulture);
            object obj = Activator.CreateInstance(type);
            if (obj is IList list)
            {
                Type itemType = type.GetGenericArguments()[0];
                foreach (XElement li in e.Elements())
                {
                    int i = list.Add(null);
                    Read(li, itemType, v => list[i] = v);
                }
                return obj;
            }
            foreach (XElement child in e.Elements())
            {
                FieldInfo f = type.GetField(child.Name.LocalName) ?? throw new MissingFieldException(type.Name, child.Name.LocalName);
                Read(child, f.FieldType, v => f.SetValue(obj, v));
            }
            return obj;
        }

        /// <summary>A def named in place of one written out is looked up once all defs are loaded.</summary>
        static void Read(XElement e, Type type, Action<object> set)
        {
            if (typeof(Def).IsAssignableFrom(type) && !e.HasElements && e.Attribute("Class") == null)
                resolvers.Add(() => set(Named(type, e.Value.Trim())));
            else
                set(Parse(e, type));
        }
    }
}

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public static class DefOfHelper
    {
        /// <summary>The loader fills the fields before any mod code runs, so nothing is left to do.</summary>
        public static void EnsureInitializedInCtor(Type defOf) { }
    }

    [DefOf]
    public static class ThingDefOf
    {
        public static ThingDef Beer;
    }

    [DefOf]
    public static class DamageDefOf
    {
        public static DamageDef Cut;
    }

    [DefOf]
    public static class BodyPartTagDefOf
    {
        public static BodyPartTagDef BreathingPathway;
    }

    [DefOf]
    public static class EffecterDefOf
    {
        public static EffecterDef Skip_EntryNoDelay;
        public static EffecterDef Skip_Exit;
    }

    [DefOf]
    public static class SkillDefOf
    {
        public static SkillDef Shooting;
    }
}
