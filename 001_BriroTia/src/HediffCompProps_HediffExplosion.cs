/*
 * Lets a hediff explode on creation: the comp blasts the pawn's cell with the mod's damage type,
 * then lowers its own severity and a configured second hediff's by one each.
 */
using Verse;
using Verse.AI;
using UnityEngine;
using RimWorld;

namespace BriroTia
{
	public class HediffCompProperties_HediffExplosion : HediffCompProperties
	{
		public HediffCompProperties_HediffExplosion()
		{
			this.compClass = typeof(HediffComp_HediffExplosion);
		}
		public HediffDef hediffDef;
	}
	public class HediffComp_HediffExplosion : HediffComp
	{
		public new HediffCompProperties_HediffExplosion Props
		{
			get
			{
				return (HediffCompProperties_HediffExplosion)this.props;
			}
		}
		public override void CompPostMake()
		{
			IntVec3 position = this.parent.pawn.Position;
			Map map = this.parent.pawn.MapHeld;
			DamageDef subterraneanSun = DamageDefOf.SubterraneanSun;
			// Radius 10 cells, 30 damage, with the pawn as instigator.
			GenExplosion.DoExplosion(position, map, 10f, subterraneanSun, this.parent.pawn, 30);
			this.parent.Severity -= 1f;
			this.parent.pawn.health.hediffSet.GetFirstHediffOfDef(Props.hediffDef).Severity -= 1f;
		}
	}
}
