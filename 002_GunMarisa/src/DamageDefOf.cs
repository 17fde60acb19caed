/*
 * Holds MagicalR360, the damage def both star shots deal when they hit.
 */
using RimWorld;
using Verse;

namespace GunMarisa
{
	[DefOf]
	public static class DamageDefOf
	{
		public static DamageDef MagicalR360;

		static DamageDefOf()
		{
			DefOfHelper.EnsureInitializedInCtor(typeof(DamageDefOf));
		}
	}
}
