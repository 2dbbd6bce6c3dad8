namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 学校信息
    /// </summary>
    public class ModelSchoolInfo
    {
        public string DWDM { get; set; }
        /// <summary>
        /// 中小学类别
        /// </summary>
        public int ZXXLB { get; set; }
    }
}
