namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 登录账号
    /// </summary>
    public class ModelAccount
    {
        /// <summary>
        /// 地区代码
        /// </summary>
        public string DQDM { get; set; }
    }
}
