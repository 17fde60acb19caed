/*
 * Stand-in for the game host's jobs: jobs and their drivers, toils run on ticks, walking along a
 * searched path, carrying, and reservations. Only the members the mods and the start call are here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Verse.AI
{
    public enum PathEndMode { OnCell, Touch, ClosestTouch }
    public enum TargetIndex { None, A, B }
    public enum JobTag { NoTag }
    public enum ToilCompleteMode { Instant, PatherArrival }

    public struct TraverseParms
    {
        public Pawn pawn;
        public static TraverseParms For(Pawn pawn) => new TraverseParms { pawn = pawn };
    }

    public static class PathEnd
    {
        /// <summary>On the cell itself, or for a touch, on it or next to it.</summary>
        public static Predicate<IntVec3> Goal(IntVec3 dest, PathEndMode mode) =>
            c => mode == PathEndMode.OnCell ? c == dest : Math.Abs(c.x - dest.x) <= 1 && Math.Abs(c.z - dest.z) <= 1;
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA, targetB;
        public LocalTargetInfo GetTarget(TargetIndex ind) => ind == TargetIndex.A ? targetA : targetB;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, LocalTargetInfo targetA, LocalTargetInfo targetB) => new Job { def = def, targetA = targetA, targetB = targetB };
    }

    public class Toil
    {
        public Pawn actor;
        public Action initAction;
        public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
    }

    public abstract class JobDriver
    {
        public Pawn pawn;
        public Job job;
        List<Toil> toils;
        int curToilIndex = -1;

        public Map Map => pawn.Map;
        public LocalTargetInfo TargetA => job.targetA;
        public Thing TargetThingA => job.targetA.Thing;
        public abstract bool TryMakePreToilReservations(bool errorOnFailed);
        protected abstract IEnumerable<Toil> MakeNewToils();
        /// <summary>
        /// Returns reportString exactly as written. The game's driver fills in the job's targets in
        /// the report.
        /// </summary>
        public virtual string GetReport() => job.def.reportString;

        internal void Start()
        {
            toils = MakeNewToils().ToList();
            ReadyForNextToil();
        }

        /// <summary>Starts the next toil, runs on through instant and arrived ones, and ends the job after the last.</summary>
        public void ReadyForNextToil()
        {
            while (pawn.jobs.curDriver == this)
            {
                if (++curToilIndex >= toils.Count)
                {
                    pawn.jobs.EndCurrentJob();
                    return;
                }
                Toil toil = toils[curToilIndex];
                toil.actor = pawn;
                toil.initAction?.Invoke();
                if (toil.defaultCompleteMode == ToilCompleteMode.PatherArrival && !pawn.pather.Arrived) return;
            }
        }

        internal void DriverTick()
        {
            if (toils[curToilIndex].defaultCompleteMode == ToilCompleteMode.PatherArrival && pawn.pather.Arrived) ReadyForNextToil();
        }
    }

    public class Pawn_JobTracker
    {
        readonly Pawn pawn;
        public Job curJob;
        public JobDriver curDriver;
        public Pawn_JobTracker(Pawn pawn) => this.pawn = pawn;

        /// <summary>Ends the current job and starts this one; false when its reservations fail.</summary>
        public bool TryTakeOrderedJob(Job job, JobTag tag = JobTag.NoTag)
        {
            EndCurrentJob();
            var driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
            driver.pawn = pawn;
            driver.job = job;
            curJob = job;
            curDriver = driver;
            if (!driver.TryMakePreToilReservations(true))
            {
                EndCurrentJob();
                return false;
            }
            driver.Start();
            return true;
        }

        public void EndCurrentJob()
        {
            pawn.Map?.reservationManager.ReleaseAllClaimedBy(pawn);
            pawn.pather.StopDead();
            curJob = null;
            curDriver = null;
        }

        public void JobTrackerTick() => curDriver?.DriverTick();
    }

    public class Pawn_PathFollower
    {
        readonly Pawn pawn;
        List<IntVec3> path;
        public Pawn_PathFollower(Pawn pawn) => this.pawn = pawn;
        public bool Arrived => path != null && path.Count == 0;

        /// <summary>Searches a path to the target; a pawn with none to take ends its job.</summary>
        public void StartPath(LocalTargetInfo dest, PathEndMode peMode)
        {
            path = pawn.Map.PathTo(pawn.Position, PathEnd.Goal(dest.Cell, peMode));
            if (path == null) pawn.jobs.EndCurrentJob();
        }

        public void StopDead() => path = null;

        /// <summary>One cell a tick.</summary>
        public void PatherTick()
        {
            if (path == null || path.Count == 0) return;
            // Moves a full cell every tick. In the game a pawn takes several ticks per cell, set
            // by its move speed.
            pawn.Position = path[0];
            path.RemoveAt(0);
        }
    }

    public static class Toils_Goto
    {
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
        {
            var toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
            toil.initAction = () => toil.actor.pather.StartPath(toil.actor.CurJob.GetTarget(ind), peMode);
            return toil;
        }
    }

    public static class Toils_Haul
    {
        public static Toil StartCarryThing(TargetIndex haulableInd)
        {
            var toil = new Toil();
            toil.initAction = () => toil.actor.carryTracker.TryStartCarry(toil.actor.CurJob.GetTarget(haulableInd).Thing);
            return toil;
        }
    }

    public class Pawn_CarryTracker
    {
        public Thing CarriedThing;

        public bool TryStartCarry(Thing item)
        {
            // Always succeeds and overwrites whatever was carried before. The game's carry tracker
            // can refuse when the pawn already carries something else.
            if (item.Spawned) item.DeSpawn();
            CarriedThing = item;
            return true;
        }

        public void DestroyCarriedThing()
        {
            CarriedThing.Destroy();
            CarriedThing = null;
        }
    }

    public class ReservationManager
    {
        readonly List<(LocalTargetInfo target, Pawn claimant)> reservations = new List<(LocalTargetInfo, Pawn)>();
        public bool CanReserve(Pawn claimant, LocalTargetInfo target) => !reservations.Any(r => r.target == target && r.claimant != claimant);

        public bool Reserve(Pawn claimant, LocalTargetInfo target)
        {
            if (!CanReserve(claimant, target)) return false;
            reservations.Add((target, claimant));
            return true;
        }

        public void ReleaseAllClaimedBy(Pawn claimant) => reservations.RemoveAll(r => r.claimant == claimant);
    }

    public static class ReservationUtility
    {
        public static bool CanReserve(this Pawn p, LocalTargetInfo target) => p.Map.reservationManager.CanReserve(p, target);
        /// <summary>
        /// Ignores job and errorOnFailed: a failed reservation just returns false. With
        /// errorOnFailed the game also logs an error.
        /// </summary>
        public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, bool errorOnFailed = true) => p.Map.reservationManager.Reserve(p, target);
    }
}
