namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 公式参数类型
    /// </summary>
    public enum FormulaParamType
    {
        /// <summary>
        /// 校验的数值单元格
        /// </summary>
        Validate = 1
    }
}
