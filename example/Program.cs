/*
 * The start: does the game host's part, with the stand-in in stubs/. It loads the host's and every
 * mod's defs and assemblies, fills the DefOfs, builds small maps, spawns pawns and things, and
 * drives each mod's jobs, printing what happened.
 */
using System;
using System.IO;
using System.Linq;
using GunMarisa;
using RimWorld;
using Verse;
using Verse.AI;

/// <summary>
/// Scene helpers shared by every Program scene. Each one works on the map that NewMap made last.
/// </summary>
public static class Host
{
    /// <summary>
    /// Walks up parent folders from the build output until one holds stubs/Defs, so the run works
    /// from a nested bin folder. It then loads everything from there.
    /// </summary>
    public static void Load()
    {
        string root = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(root, "stubs", "Defs"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
        // A second call returns at once, because LoadAll skips when defs are already loaded.
        ModLoader.LoadAll(root);
    }

    public static Map NewMap(int size = 40)
    {
        // The tick manager ticks every map in Find.Maps, and the Map constructor adds itself
        // there. Clearing first keeps the pawns and things of earlier scenes from ticking in later
        // ones.
        Find.Maps.Clear();
        return new Map(size);
    }

    /// <summary>
    /// The cast throws if the def's thingClass is not a T. For example, Spawn&lt;Pawn&gt; on "Wall"
    /// fails rather than returning null.
    /// </summary>
    public static T Spawn<T>(string defName, Map map, int x, int z) where T : Thing =>
        (T)GenSpawn.Spawn(DefDatabase<ThingDef>.GetNamed(defName), new IntVec3(x, 0, z), map);

    public static Pawn NewPawn(Map map, int x, int z)
    {
        Pawn pawn = Spawn<Pawn>("Human", map, x, z);
        // Every pawn made here belongs to the player faction, so scenes never mix factions.
        pawn.SetFaction(Faction.OfPlayer);
        return pawn;
    }

    public static Hediff AddHediff(Pawn pawn, string defName) => pawn.health.AddHediff(DefDatabase<HediffDef>.GetNamed(defName));

    public static void Tick(int ticks)
    {
        // Each step ticks every spawned thing on the current maps once, so Tick(120) is 120 full
        // game ticks.
        for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
    }

    /// <summary>A pawn holding the gun, with the gun's switch ability, aiming at targets toward +x.</summary>
    public static Pawn Shooter(Map map, ThingWithComps gun)
    {
        Pawn shooter = NewPawn(map, 5, 20);
        // Level 20 is set before the gun is added.
        shooter.skills.GetSkill(SkillDefOf.Shooting).Level = 20;
        shooter.equipment.AddEquipment(gun);
        return shooter;
    }

    /// <summary>
    /// Sums the severity of every hediff, not only injuries.
    /// </summary>
    public static float Damage(Pawn pawn) => pawn.health.hediffSet.hediffs.Sum(h => h.Severity);
    /// <summary>
    /// Lists each hediff's ToString, or "none" when the set is empty, so printed lines never end
    /// blank.
    /// </summary>
    public static string Hediffs(Pawn pawn) => pawn.health.hediffSet.hediffs.Count == 0 ? "none" : string.Join(", ", pawn.health.hediffSet.hediffs);
}

public static class Program
{
    public static void Main()
    {
        // Must come first: every later scene looks defs up by name and reads DefOf fields that
        // Load fills.
        Host.Load();
        BriroTia();
        GunMarisa();
        PengLaiMedicine();
        SatorisEye();
        HoshigumasCup();
        KoishiTeleport();
    }

    static void BriroTia()
    {
        Console.WriteLine("== 001 BriroTia: a hediff that explodes when it is made");
        Map map = Host.NewMap();
        // The bearer is on (10, 10). The near pawn on (14, 12) is sqrt(4² + 2²) ≈ 4.47 cells off,
        // and the far pawn on (30, 30) is sqrt(20² + 20²) ≈ 28.3 cells off.
        Pawn bearer = Host.NewPawn(map, 10, 10), near = Host.NewPawn(map, 14, 12), far = Host.NewPawn(map, 30, 30);
        Host.AddHediff(bearer, "SubterraneanSunBlast");
        foreach (var (name, pawn) in new[] { ("bearer", bearer), ("pawn 4.5 cells off", near), ("pawn 28 cells off", far) })
            Console.WriteLine($"  {name}: {Host.Hediffs(pawn)}");
    }

    static void GunMarisa()
    {
        Console.WriteLine("== 002 GunMarisa: three fire modes and the mode switch");
        var gun = (ThingWithComps)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("GunMarisa"));
        var modes = gun.GetComp<CompEquippableAbilityWithDifferentMode>();
        // One gun object is carried through three fresh maps. The mode set by the switch cast at
        // the end of one pass is the mode fired in the next.
        for (int shot = 0; shot < 3; shot++)
        {
            Map map = Host.NewMap();
            Pawn shooter = Host.Shooter(map, gun);
            // Range(18, 5) gives z = 18..22, so line[2] stands on (10, 0, 20). That is straight
            // along +x from the shooter on (5, 0, 20), with the wall on (14, 0, 20) behind it.
            Pawn[] line = Enumerable.Range(18, 5).Select(z => Host.NewPawn(map, 10, z)).ToArray();
            Thing wall = Host.Spawn<Thing>("Wall", map, 14, 20);
            Console.WriteLine($"  mode {modes.mode}: fired at the pawn on {line[2].Position}, in a line of pawns across the shot with a wall behind");
            shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(line[2]);
            // Printed right after the cast and before any tick. It groups the non-pawn things the
            // shot left, without the wall, by def.
            Console.WriteLine("    spawned: " + string.Join(", ", map.spawnedThings.Where(t => !(t is Pawn) && t != wall).GroupBy(t => t.def).Select(g => $"{g.Count()} {g.Key}")));
            // Gives what was fired 120 ticks to act before the pawns and the wall are read.
            Host.Tick(120);
            foreach (Pawn pawn in line) Console.WriteLine($"    pawn on {pawn.Position}: {Host.Hediffs(pawn)}");
            Console.WriteLine($"    wall: {wall.HitPoints}/{wall.def.maxHitPoints} hit points; trail flecks: {map.flecks.Count}");
            // Takes the shooter's first ability as the mode switch.
            Ability switchMode = shooter.abilities.abilities[0];
            // The caster is both target and destination of the switch.
            switchMode.Activate(shooter, shooter);
            Console.WriteLine($"  cast {switchMode.def.defName}: mode is now {modes.mode}");
        }
    }

    static void PengLaiMedicine()
    {
        Console.WriteLine("== 003 PengLaiMedicine: the deadless hediff and the heal comps");
        Map map = Host.NewMap();
        Pawn immortal = Host.NewPawn(map, 5, 5);
        Host.AddHediff(immortal, "FabledAbodeImmortals");
        // Killed with no damage info. The printed Dead flag shows whether the hediff kept the pawn
        // alive.
        immortal.Kill(null);
        Console.WriteLine($"  killed a pawn with FabledAbodeImmortals: dead = {immortal.Dead}");
        // Each heal hediff is paired with the ticks it is given, 1 and 3, before its effect is
        // read.
        foreach (var (hediff, ticks) in new[] { ("PengLaiMedicineHeal", 1), ("PengLaiHeal", 3) })
        {
            Pawn pawn = Host.NewPawn(map, 10, 10);
            Host.AddHediff(pawn, hediff);
            // Three separate cuts of 5, 10 and 15 give the heal comps several injuries to work on.
            foreach (int amount in new[] { 5, 10, 15 }) pawn.TakeDamage(new DamageInfo(RimWorld.DamageDefOf.Cut, amount));
            Console.WriteLine($"  {hediff} before: {Host.Hediffs(pawn)}");
            Host.Tick(ticks);
            Console.WriteLine($"  {hediff} after {ticks} tick(s): {Host.Hediffs(pawn)}");
            // Both pawns spawn on (10, 10). Destroying the first keeps it from being ticked during
            // the second pass.
            pawn.Destroy();
        }
    }

    static void SatorisEye()
    {
        Console.WriteLine("== 004 PRIVONIXHediff: the Satori's eye social thought");
        Map map = Host.NewMap();
        Pawn plain = Host.NewPawn(map, 1, 1), satori = Host.NewPawn(map, 2, 1), koishi = Host.NewPawn(map, 3, 1);
        Host.AddHediff(satori, "SatorisEye");
        Host.AddHediff(koishi, "KoishisEye");
        // The worker is made once per def and reused for all three checks.
        ThoughtWorker worker = DefDatabase<ThoughtDef>.GetNamed("SatoriEye_Master").Worker;
        foreach (var (name, pawn, other) in new[] { ("plain toward Satori's eye", plain, satori), ("plain toward plain", plain, koishi), ("Koishi's eye toward Satori's eye", koishi, satori) })
            Console.WriteLine($"  {name}: active = {worker.CurrentSocialState(pawn, other).Active}");
    }

    static void HoshigumasCup()
    {
        Console.WriteLine("== 005 HoshigumasCup: the cup's menu and its SpawnWine job");
        // A 20-cell map holds the pawn on (2, 2), the cup on (10, 2) and both drinks.
        Map map = Host.NewMap(20);
        Pawn pawn = Host.NewPawn(map, 2, 2);
        ThingWithComps cup = Host.Spawn<ThingWithComps>("HoshigumasCup", map, 10, 2);
        // Collects the options every comp of the cup offers this pawn and tags the disabled ones.
        // It is called before the drinks exist, after they spawn, and once the job is ordered.
        void Menu() => Console.WriteLine("  menu: " + string.Join(" | ", cup.comps.SelectMany(c => c.CompFloatMenuOptions(pawn)).Select(o => o.Label + (o.Disabled ? " (disabled)" : ""))));
        Menu();
        Host.Spawn<Thing>("OniKillingWine", map, 2, 12);
        Host.Spawn<Thing>("Beer", map, 15, 15);
        Menu();
        // Runs the action of the first option offered, which is what puts the job on the pawn.
        cup.comps.SelectMany(c => c.CompFloatMenuOptions(pawn)).First().action();
        Console.WriteLine($"  ordered {pawn.CurJob.def.defName}: {pawn.jobs.curDriver.GetReport()}");
        Menu();
        int ticks = 0;
        // Ticks one at a time until the job ends, with 200 ticks as a cap so a stuck job cannot
        // hang the run.
        while (pawn.CurJob != null && ticks < 200) { Host.Tick(1); ticks++; }
        Console.WriteLine($"  job over after {ticks} ticks; at the cup's cell: {string.Join(", ", cup.Position.GetThingList(map))}");
        Console.WriteLine("  left on the map: " + string.Join(", ", map.spawnedThings.Where(t => t != pawn)));
    }

    static void KoishiTeleport()
    {
        Console.WriteLine("== 006 KoishiTeleport: teleport to the target and kill a targeted pawn");
        Map map = Host.NewMap();
        Pawn caster = Host.NewPawn(map, 5, 5), victim = Host.NewPawn(map, 15, 8);
        // The hediff is kept so its severity can be read after each cast.
        Hediff id = Host.AddHediff(caster, "TheLiberationOfTheId");
        caster.abilities.GainAbility(DefDatabase<AbilityDef>.GetNamed("KoishiTeleport"));
        Ability teleport = caster.abilities.abilities[0];
        // The first cast targets a cell with no destination.
        teleport.Activate(new IntVec3(10, 0, 5), LocalTargetInfo.Invalid);
        Console.WriteLine($"  cast at the empty cell (10, 0, 5): caster on {caster.Position}, severity {id.Severity}");
        // The second targets a pawn, and victim.Position is read after the cast.
        teleport.Activate(victim, LocalTargetInfo.Invalid);
        Console.WriteLine($"  cast at the pawn on {victim.Position}: caster on {caster.Position}, target dead = {victim.Dead} ({Host.Hediffs(victim)}), severity {id.Severity}");
        // Lists the effecters the ability still maintains, with the cells they play on.
        Console.WriteLine("  effecters: " + string.Join(", ", teleport.maintainedEffecters.Select(e => $"{e.effecter.def} on {e.cell}")));
    }
}
