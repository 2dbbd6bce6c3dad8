namespace Beldevo.Model
{
    /// <summary>
    /// These are constants, so their values are built into callers at compile time; changing one
    /// needs dependent assemblies rebuilt.
    /// </summary>
    public  class SplitCommentInt
    {
        /// <summary>
        /// 分割也没有，形式是 
        /// </summary>
        public const int SplitNo = 1;
        /// <summary>
        /// 分割类型是自动生成的，看到这个类型，判断是否需要加入新列
        /// </summary>
        public const int SplitAuto = 2;
        /// <summary>
        /// 代分割，这个类型的公式一定要自动转成自动的
        /// </summary>
        public const int SplitManual = 3;
    }
    /// <summary>
    /// Values are set explicitly so stored numbers stay the same if members are reordered.
    /// </summary>
    public enum CommentSpecialFormula
    {
        /// <summary>
        /// 是sum普通的sum
        /// </summary>
        sum=0,
        sum_1=1,
        sum_2=2
    }
}
