/*
 * A properties class binds CompDanmakuSource to a thing def, and the component carries the launch
 * data a shot reads in SpawnSetup: its start cell, its heading in degrees and the firing pawn its
 * hits skip.
 */
using Verse;

namespace GunMarisa
{
    /// <summary>
    /// 弹幕生成组件属性
    /// </summary>
    public class CompProperties_DanmakuSource : CompProperties
    {
        public CompProperties_DanmakuSource()
        {
            compClass = typeof(CompDanmakuSource);
        }
    }

    /// <summary>
    /// 弹幕生成组件
    /// </summary>
    public class CompDanmakuSource : ThingComp
    {
        #region Public Fields

        /// <summary>
        /// 弹幕起源
        /// </summary>
        public IntVec3 root;
        public IntVec3 core;
        /// <summary>
        /// Heading in degrees; the shots turn it into a step with cos feeding x and sin feeding z,
        /// so 0 points along +x and 90 along +z.
        /// </summary>
        public float angle;
        public Pawn pawn = null;



        #endregion Public Fields
    }
}
