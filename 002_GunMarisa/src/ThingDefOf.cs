/*
 * Holds the weapon, shot and trail mote defs looked up by field name; the comet spawns TH_Comet_b
 * as its split fragments, and both shots pick trail sparks from the three Mote_StarTail defs.
 */
using RimWorld;
using Verse;

namespace GunMarisa
{
	[DefOf]
	public static class ThingDefOf
	{
#pragma warning disable CS1591 // 缺少对公共可见类型或成员的 XML 注释

		//weapon
		public static ThingDef GunMarisa;

		//bullet
		public static ThingDef TH_Meteor;
		public static ThingDef TH_Comet;
		public static ThingDef TH_Comet_b;
		public static ThingDef TH_Meteorolite;
		
		//trail
		public static ThingDef Mote_StarTail;
		public static ThingDef Mote_StarTaila;
		public static ThingDef Mote_StarTailb;
		#pragma warning restore CS1591 // 缺少对公共可见类型或成员的 XML 注释
		static ThingDefOf()
		{
			DefOfHelper.EnsureInitializedInCtor(typeof(ThingDefOf));
		}
	}
}
