/*
 * One test a job of each mod, run through the mods' own code as the start joins it, and the rules
 * and branches those jobs rest on.
 */
using System.Linq;
using GunMarisa;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModJobsTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Host.Load runs before each one; the assembly
    /// attribute above makes the tests run one after another rather than side by side.
    /// </summary>
    public ModJobsTests() => Host.Load();

    /// <summary>
    /// Adds up the severity of every hediff with that defName, so stacked copies sum and a pawn
    /// without it gives 0 rather than throwing; three cuts of 5, 10 and 15 give 30.
    /// </summary>
    static float Severity(Pawn pawn, string hediff) => pawn.health.hediffSet.hediffs.Where(h => h.def.defName == hediff).Sum(h => h.Severity);

    [Fact]
    public void BriroTia_ExplosionHediffBlastsPawnsInRadiusAndLowersBothSeverities()
    {
        Map map = Host.NewMap();
        Pawn bearer = Host.NewPawn(map, 10, 10), near = Host.NewPawn(map, 14, 12), far = Host.NewPawn(map, 21, 10);
        Hediff blast = Host.AddHediff(bearer, "SubterraneanSunBlast");
        // The near pawn is about 4.5 cells from the bearer and the far one 11, so the blast radius
        // lies between them; the bearer's own burn ends at 29 and the blast hediff at 1.
        Assert.Equal(30f, Severity(near, "SubterraneanSunBurn"));
        Assert.Equal(0f, Severity(far, "SubterraneanSunBurn"));
        Assert.Equal(29f, Severity(bearer, "SubterraneanSunBurn"));
        Assert.Equal(1f, blast.Severity);
    }

    /// <summary>
    /// Builds a map of the given size, arms a shooter with the GunMarisa gun and writes the mode
    /// straight into the gun's comp, so a test fires in that mode without cycling to it.
    /// </summary>
    static (Map map, Pawn shooter, CompEquippableAbilityWithDifferentMode modes) Range(int mode, int size = 40)
    {
        Map map = Host.NewMap(size);
        var gun = (ThingWithComps)ThingMaker.MakeThing(GunMarisa.ThingDefOf.GunMarisa);
        Pawn shooter = Host.Shooter(map, gun);
        var modes = gun.GetComp<CompEquippableAbilityWithDifferentMode>();
        modes.mode = mode;
        return (map, shooter, modes);
    }

    [Fact]
    public void GunMarisa_SwitchAbilityCyclesTheHeldGunsMode()
    {
        var (_, shooter, modes) = Range(1);
        Ability switchMode = shooter.abilities.abilities.Single();
        // Select is lazy, so each activation happens only as ToArray walks it, and the mode is
        // read right after each one; enumerating seen a second time would activate the ability
        // three more times.
        var seen = Enumerable.Range(0, 3).Select(_ => { switchMode.Activate(shooter, shooter); return modes.mode; });
        Assert.Equal(new[] { 2, 3, 1 }, seen.ToArray());
    }

    [Fact]
    public void GunMarisa_Mode1MeteorPiercesEachPawnOnceSparesShooterAndStopsAtWall()
    {
        var (map, shooter, _) = Range(1);
        // Both pawns and the wall sit on row 20, ahead of the shooter's line of fire; the meteor
        // should hit each pawn for 40 once, leave the shooter untouched and stop at the wall,
        // which keeps 180 hit points.
        Pawn first = Host.NewPawn(map, 9, 20), second = Host.NewPawn(map, 12, 20);
        Thing wall = Host.Spawn<Thing>("Wall", map, 16, 20);
        shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(first);
        // At cast time exactly one meteor is on the map and no TH_Meteorolite projectile, so this
        // mode fires its own shot instead of the verb's usual projectile.
        Assert.Single(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteor);
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteorolite);
        Host.Tick(80);
        Assert.Equal(40f, Severity(first, "MagicalR360"));
        Assert.Equal(40f, Severity(second, "MagicalR360"));
        Assert.Equal(0f, Host.Damage(shooter));
        Assert.Equal(180, wall.HitPoints);
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteor);
        Assert.Contains(GunMarisa.FleckDefOf.MRS_Tail, map.flecks);
    }

    [Fact]
    public void GunMarisa_Mode1MeteorIsGonePast48CellsWithNothingInTheWay()
    {
        // The 70-cell map leaves room for the long flight toward x 60; the meteor is still there
        // after 58 ticks and gone by 66, with nothing in its way.
        var (map, shooter, _) = Range(1, 70);
        shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(new IntVec3(60, 0, 20));
        Host.Tick(58);
        Assert.Contains(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteor);
        Host.Tick(8);
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteor);
    }

    [Fact]
    public void GunMarisa_Mode2CometsEachHitTheFirstThingAndVanish()
    {
        var (map, shooter, _) = Range(2);
        // Seven pawns fill rows 17 to 23 at x 10 and the aim is line[3] on row 20; six comets
        // spawn, each hits the first thing it meets for 35, so the pawns' burns sum to 210 and no
        // comet or fragment is left.
        Pawn[] line = Enumerable.Range(17, 7).Select(z => Host.NewPawn(map, 10, z)).ToArray();
        shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(line[3]);
        Assert.Equal(6, map.spawnedThings.Count(t => t.def == GunMarisa.ThingDefOf.TH_Comet));
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteorolite);
        Host.Tick(40);
        Assert.Equal(6 * 35f, line.Sum(p => Severity(p, "MagicalR360")));
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Comet || t.def == GunMarisa.ThingDefOf.TH_Comet_b);
    }

    [Fact]
    public void GunMarisa_Mode2CometsSplitPast13CellsIntoFragmentsThatDealEleven()
    {
        var (map, shooter, _) = Range(2);
        // Aimed at x 35 with nothing in the way, so the comets fly far enough to split; after 30
        // ticks none remain and there are 36 fragments in all.
        shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(new IntVec3(35, 0, 20));
        Host.Tick(30);
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Comet);
        Assert.Equal(36, map.spawnedThings.Count(t => t.def == GunMarisa.ThingDefOf.TH_Comet_b));
        Host.Tick(80);
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Comet_b);
        // The wall is built only after the earlier fragments are gone, and it spans the whole
        // 40-cell column at x 9, so summing damage over every segment counts the hit wherever it
        // lands.
        Thing[] wall = Enumerable.Range(0, 40).Select(z => Host.Spawn<Thing>("Wall", map, 9, z)).ToArray();
        Thing fragment = ThingMaker.MakeThing(GunMarisa.ThingDefOf.TH_Comet_b);
        // Root and pawn are set before spawning so the hand-made fragment starts with an origin
        // cell and an owning pawn; the expected result is 11 damage in total and a destroyed
        // fragment.
        fragment.TryGetComp<CompDanmakuSource>().root = shooter.Position;
        fragment.TryGetComp<CompDanmakuSource>().pawn = shooter;
        GenSpawn.Spawn(fragment, shooter.Position, map);
        Host.Tick(40);
        Assert.Equal(11, wall.Sum(w => w.def.maxHitPoints - w.HitPoints));
        Assert.True(fragment.Destroyed);
    }

    /// <summary>Saves the shot's looks, destroys it, and spawns a new one loaded from them in its cell.</summary>
    static void SaveAndReload(Thing shot)
    {
        // Map and cell are read first because Destroy despawns the shot, after which neither is
        // available.
        Map map = shot.Map;
        IntVec3 cell = shot.Position;
        // Saving mode makes ExposeData write the shot's fields; LoadingVars then makes the fresh
        // thing of the same def read them back, and Inactive ends the pass so later Scribe use is
        // not left in load mode.
        Scribe.mode = LoadSaveMode.Saving;
        shot.ExposeData();
        shot.Destroy();
        Thing loaded = ThingMaker.MakeThing(shot.def);
        Scribe.mode = LoadSaveMode.LoadingVars;
        loaded.ExposeData();
        Scribe.mode = LoadSaveMode.Inactive;
        // Position is set before SpawnSetup so the reloaded shot spawns in the old cell; true is
        // the respawningAfterLoad flag.
        loaded.Position = cell;
        loaded.SpawnSetup(map, true);
    }

    [Fact]
    public void GunMarisa_ShotsReloadedInFlightKeepTheirCourse()
    {
        var (map, shooter, _) = Range(2);
        // Aimed up the map at x 5; every comet is saved and reloaded after two ticks, and the
        // fragments it later splits into must all lie within x 0 to 10, on the original course.
        shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(new IntVec3(5, 0, 38));
        Host.Tick(2);
        map.spawnedThings.Where(t => t.def == GunMarisa.ThingDefOf.TH_Comet).ToList().ForEach(SaveAndReload);
        Host.Tick(28);
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Comet);
        Assert.All(map.spawnedThings.Where(t => t.def == GunMarisa.ThingDefOf.TH_Comet_b), f => Assert.InRange(f.Position.x, 0, 10));
        (map, shooter, _) = Range(1);
        Pawn target = Host.NewPawn(map, 5, 32);
        shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(target);
        Host.Tick(2);
        SaveAndReload(map.spawnedThings.Single(t => t.def == GunMarisa.ThingDefOf.TH_Meteor));
        Host.Tick(30);
        Assert.Equal(40f, Severity(target, "MagicalR360"));
        Assert.Equal(0f, Host.Damage(shooter));
    }

    [Fact]
    public void GunMarisa_Mode3LaunchesProjectileThatHitsTheTarget()
    {
        var (map, shooter, _) = Range(3);
        Pawn target = Host.NewPawn(map, 15, 20);
        shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(target);
        Host.Tick(30);
        // In mode 3 the verb launches a projectile that hits the target five cells away for 25,
        // and after 30 ticks no TH_Meteorolite is left on the map.
        Assert.Equal(25f, Severity(target, "MagicalR360"));
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteorolite);
    }

    [Fact]
    public void GunMarisa_Mode3WithTheLineBlockedAndStopBurstWithoutLosFiresNothing()
    {
        var (map, shooter, _) = Range(3);
        Pawn target = Host.NewPawn(map, 15, 20);
        // A wall on the line to the target makes TryStartCastOn return false, so no burst starts
        // and no projectile spawns.
        Host.Spawn<Thing>("Wall", map, 10, 20);
        Assert.False(shooter.equipment.PrimaryEq.PrimaryVerb.TryStartCastOn(target));
        Assert.DoesNotContain(map.spawnedThings, t => t.def == GunMarisa.ThingDefOf.TH_Meteorolite);
    }

    [Fact]
    public void PengLai_DeadlessHediffResurrectsItsPawn()
    {
        Pawn pawn = Host.NewPawn(Host.NewMap(), 5, 5);
        Host.AddHediff(pawn, "FabledAbodeImmortals");
        // The kill goes through, but the hediff brings the pawn back, so it is not dead afterward.
        pawn.Kill(null);
        Assert.False(pawn.Dead);
    }

    static Pawn Injured(Map map, string healHediff)
    {
        Pawn pawn = Host.NewPawn(map, 5, 5);
        Host.AddHediff(pawn, healHediff);
        // Three separate cuts of 5, 10 and 15 add up to 30, giving the heal tests a clear worst
        // wound and distinct sizes to track.
        foreach (int amount in new[] { 5, 10, 15 }) pawn.TakeDamage(new DamageInfo(RimWorld.DamageDefOf.Cut, amount));
        return pawn;
    }

    [Fact]
    public void PengLai_MedicineHealCuresWorstOnFirstTickThenAfter2500Less250PerHarmfulHediffAndNotWhenDead()
    {
        Map map = Host.NewMap();
        Pawn pawn = Injured(map, "PengLaiMedicineHeal"), dead = Injured(map, "PengLaiMedicineHeal");
        // The second pawn dies before any tick, so its 30 of cuts must stay untouched.
        dead.Kill(null);
        Host.Tick(1);
        // The first tick removes the worst cut of 15, leaving 5 and 10.
        Assert.Equal(new[] { 5f, 10f }, pawn.health.hediffSet.hediffs.Where(h => h.def.isBad).Select(h => h.Severity));
        Assert.Equal(30f, Severity(dead, "Cut"));
        // With two harmful hediffs left, the next cure falls 2500 minus 2 times 250, that is 2000
        // ticks after the first; at tick 2000 the 15 left is unchanged, and on tick 2001 the 10
        // goes, leaving 5.
        Host.Tick(1999);
        Assert.Equal(15f, Severity(pawn, "Cut"));
        Host.Tick(1);
        Assert.Equal(5f, Severity(pawn, "Cut"));
    }

    [Fact]
    public void PengLai_HealCuresEverySecondTick()
    {
        Pawn pawn = Injured(Host.NewMap(), "PengLaiHeal");
        Host.Tick(2);
        // After two ticks the 15 is gone and on the third tick the 10 follows, so one cure falls
        // within ticks 1 and 2 and the next on tick 3.
        Assert.Equal(15f, Severity(pawn, "Cut"));
        Host.Tick(1);
        Assert.Equal(5f, Severity(pawn, "Cut"));
    }

    [Fact]
    public void SatoriEye_ThoughtTowardSatorisEyeCarrierUnlessPawnCarriesKoishisEye()
    {
        Map map = Host.NewMap();
        Pawn plain = Host.NewPawn(map, 1, 1), satori = Host.NewPawn(map, 2, 1), koishi = Host.NewPawn(map, 3, 1);
        Host.AddHediff(satori, "SatorisEye");
        Host.AddHediff(koishi, "KoishisEye");
        Host.AddHediff(koishi, "SatorisEye");
        ThoughtWorker worker = DefDatabase<ThoughtDef>.GetNamed("SatoriEye_Master").Worker;
        // The first argument holds the thought: a plain pawn has it toward the SatorisEye carrier,
        // not the other way round, and a pawn with KoishisEye lacks it even though it also carries
        // SatorisEye.
        Assert.True(worker.CurrentSocialState(plain, satori).Active);
        Assert.False(worker.CurrentSocialState(satori, plain).Active);
        Assert.False(worker.CurrentSocialState(koishi, satori).Active);
    }

    static string[] Menu(ThingWithComps cup, Pawn pawn) =>
        cup.comps.SelectMany(c => c.CompFloatMenuOptions(pawn)).Select(o => o.Label + (o.Disabled ? " (disabled)" : "")).ToArray();

    [Fact]
    public void Cup_MenuOffersEachReachableUnforbiddenDrinkElseNeedsWine()
    {
        Map map = Host.NewMap(20);
        Pawn pawn = Host.NewPawn(map, 2, 2);
        var cup = Host.Spawn<ThingWithComps>("HoshigumasCup", map, 10, 2);
        // With no drink on the map the only option is a disabled one.
        Assert.Equal(new[] { "需要酒 (disabled)" }, Menu(cup, pawn));
        Thing wine = Host.Spawn<Thing>("OniKillingWine", map, 2, 12);
        Host.Spawn<Thing>("Beer", map, 15, 15);
        Assert.Equal(new[] { "使用星熊杯（鬼杀酒）", "使用星熊杯（啤酒）" }, Menu(cup, pawn));
        wine.SetForbidden(true);
        Assert.Equal(new[] { "使用星熊杯（啤酒）" }, Menu(cup, pawn));
        // This wall crosses the whole 20-cell map on row 10, putting both drinks on the far side
        // from the pawn and the cup, so neither can be reached and the menu falls back to its
        // disabled option.
        foreach (int x in Enumerable.Range(0, 20)) Host.Spawn<Thing>("Wall", map, x, 10);
        Assert.Equal(new[] { "需要酒 (disabled)" }, Menu(cup, pawn));
    }

    [Fact]
    public void Cup_SpawnWineJobTradesTheDrinkForJunmaiDaiGinjoShu()
    {
        Map map = Host.NewMap(20);
        Pawn pawn = Host.NewPawn(map, 2, 2);
        var cup = Host.Spawn<ThingWithComps>("HoshigumasCup", map, 10, 2);
        Thing wine = Host.Spawn<Thing>("OniKillingWine", map, 2, 12);
        // The wine is the only drink, so the first option is for it; running its action gives the
        // pawn the job at once.
        cup.comps.SelectMany(c => c.CompFloatMenuOptions(pawn)).First().action();
        Assert.Equal("filling Hoshiguma's cup", pawn.jobs.curDriver.GetReport());
        // While the job runs, the menu ends with a disabled in-use entry.
        Assert.Equal("正在使用HoshigumasCup (disabled)", Menu(cup, pawn).Last());
        Host.Tick(40);
        Assert.Null(pawn.CurJob);
        Assert.True(wine.Destroyed);
        // After 40 ticks the job is over, the wine is used up and JunmaiDaiGinjoShu lies in the
        // cup's cell.
        Assert.Contains(cup.Position.GetThingList(map), t => t.def == HoshigumasCup.ThingDefOf.JunmaiDaiGinjoShu);
    }

    [Fact]
    public void Koishi_TeleportMovesCasterAndKillsTargetedPawnThroughBreathingPathway()
    {
        Map map = Host.NewMap();
        Pawn caster = Host.NewPawn(map, 5, 5), victim = Host.NewPawn(map, 15, 8);
        Hediff id = Host.AddHediff(caster, "TheLiberationOfTheId");
        caster.abilities.GainAbility(DefDatabase<AbilityDef>.GetNamed("KoishiTeleport"));
        Ability teleport = caster.abilities.abilities.Single();
        // A cell target moves the caster there and lowers TheLiberationOfTheId to 3; a pawn target
        // then puts the caster in the victim's cell, kills it with a neck cut and lowers the
        // hediff to 2.
        teleport.Activate(new IntVec3(10, 0, 5), LocalTargetInfo.Invalid);
        Assert.Equal(new IntVec3(10, 0, 5), caster.Position);
        Assert.Equal(3f, id.Severity);
        teleport.Activate(victim, LocalTargetInfo.Invalid);
        Assert.Equal(new IntVec3(15, 0, 8), caster.Position);
        Assert.True(victim.Dead);
        Assert.Equal("Neck", victim.health.hediffSet.GetFirstHediffOfDef(RimWorld.DamageDefOf.Cut.hediff).Part.def.defName);
        Assert.Equal(2f, id.Severity);
        // Each jump keeps an entry and an exit effecter, so two jumps leave four, in that order.
        Assert.Equal(new[] { "Skip_EntryNoDelay", "Skip_Exit", "Skip_EntryNoDelay", "Skip_Exit" }, teleport.maintainedEffecters.Select(e => e.effecter.def.defName));
    }

    [Fact]
    public void Koishi_AICanTargetOnlyPawnsAndOnlyForNonPlayerCaster()
    {
        Map map = Host.NewMap();
        Pawn caster = Host.NewPawn(map, 5, 5), victim = Host.NewPawn(map, 15, 8);
        caster.abilities.GainAbility(DefDatabase<AbilityDef>.GetNamed("KoishiTeleport"));
        var effect = caster.abilities.abilities.Single().comps.OfType<CompAbilityEffect>().Single();
        // The caster as Host.NewPawn makes it cannot have the AI aim at a pawn; after it joins a
        // fresh Faction it can aim at a pawn but still not at a cell.
        Assert.False(effect.AICanTargetNow(victim));
        caster.SetFaction(new Faction());
        Assert.True(effect.AICanTargetNow(victim));
        Assert.False(effect.AICanTargetNow(new IntVec3(3, 0, 3)));
    }
}
