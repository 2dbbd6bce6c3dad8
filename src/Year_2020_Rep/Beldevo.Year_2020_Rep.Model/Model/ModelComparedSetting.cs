namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 上一年数据库的设置
    /// </summary>
    public class ModelComparedSetting
    {
        /// <summary>
        /// 上一年的数据库名（mysql、sqlserver）
        /// </summary>
        public string LastDataBase { get; set; }
        /// <summary>
        /// 上一年的数据库连接串（sqlite）
        /// </summary>
        public string LastConnectionString { get; set; }
    }
}
