/*
 * Holds validation switches that are shared across the whole process. The static constructor sets
 * the defaults (intermediate results on, automatic split validation off) before first use, and the
 * host may overwrite them at any time.
 */
namespace Beldevo.Year_2020_Rep.Unity
{
    /// <summary>
    /// 校验的公共设置，由宿主程序设置
    /// </summary>
    public class CommentConfig
    {
        static CommentConfig()
        {
            RunIntermediateResults = true;
            SplitAutoValidate = false;
        }

        /// <summary>
        /// 校验不通过时是否计算中间结果
        /// </summary>
        public static bool RunIntermediateResults { get; set; }

        /// <summary>
        /// 拆分学校是否校验自动拆分的公式
        /// </summary>
        public static bool SplitAutoValidate { get; set; }
    }
}
