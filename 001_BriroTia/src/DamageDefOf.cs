/*
 * Loads the SubterraneanSun damage def by field name; hides RimWorld's DamageDefOf within BriroTia.
 */
using Verse;
using Verse.AI;
using UnityEngine;
using RimWorld;

namespace BriroTia
{
    [DefOf]
    public static class DamageDefOf
    {
		public static DamageDef SubterraneanSun;
	}
}
