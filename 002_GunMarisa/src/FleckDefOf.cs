/*
 * Holds the trail fleck defs, filled in by the game's DefOf loading; both shots draw MRS_Tail as a
 * line between successive positions.
 */
using RimWorld;
using Verse;

namespace GunMarisa
{
	[DefOf]
	public static class FleckDefOf
	{
#pragma warning disable CS1591 // 缺少对公共可见类型或成员的 XML 注释

		//trail
		public static FleckDef MRS_Tail;
		public static FleckDef MRS_Taila;
		public static FleckDef MRS_Tailb;



		#pragma warning restore CS1591 // 缺少对公共可见类型或成员的 XML 注释
		static FleckDefOf()
		{
			DefOfHelper.EnsureInitializedInCtor(typeof(FleckDefOf));
		}
	}
}
