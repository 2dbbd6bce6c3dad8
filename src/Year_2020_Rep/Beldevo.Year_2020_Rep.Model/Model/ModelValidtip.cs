/*
 * Holds one validtip row. DataBaseHelper.ToModel can fill it from a query on validtip, because it
 * matches column names to these properties without regard to case. Check records whether the
 * formula passed. CELLField and Fresult record which cells failed and the intermediate values.
 * TipContent holds the school's explanation.
 */
namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 校验提示（validtip）实体：一条公式对一所学校的校验结果
    /// </summary>
    public class ModelValidtip
    {
        /// <summary>
        /// 校验是否通过
        /// </summary>
        public bool Check { get; set; }
        public string DWDM { get; set; }
        public short ZXXCFXXLB { get; set; }
        public short GJCF { get; set; }
        public string Reserved { get; set; }
        public string FormulaID { get; set; }
        public sbyte DWOption { get; set; }
        public string DQDM { get; set; }
        public string Formula { get; set; }
        public sbyte FType { get; set; }
        public string JBDM { get; set; }
        /// <summary>
        /// 学校对校验不通过的说明
        /// </summary>
        public string TipContent { get; set; }
        /// <summary>
        /// 中间计算结果
        /// </summary>
        public string Fresult { get; set; }
        public sbyte DYOption { get; set; }
        public string ERRORINFO { get; set; }
        /// <summary>
        /// 校验不通过的单元格，表名.字段名，逗号分隔
        /// </summary>
        public string CELLField { get; set; }
        public string DWMC { get; set; }
        public string LSGXDM { get; set; }
        public short XXLBDM { get; set; }
    }
}
