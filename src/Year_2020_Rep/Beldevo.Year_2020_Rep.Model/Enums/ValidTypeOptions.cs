namespace Beldevo.Year_2020_Rep.Model.Enums
{
    /// <summary>
    /// 校验结果的保存方式
    /// </summary>
    public enum ValidTypeOptions
    {
        /// <summary>
        /// 删除后更新数据库
        /// </summary>
        UpdateOrDeleteInstensive,
        /// <summary>
        /// 生成插入语句
        /// </summary>
        Insert
    }
}
