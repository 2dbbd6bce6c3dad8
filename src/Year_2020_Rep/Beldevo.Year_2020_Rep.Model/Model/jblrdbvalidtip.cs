namespace Beldevo.Year_2020_Rep.Model
{
    /// <summary>
    /// 校校同比增减异常变更（jblrdbvalidtip）实体，也是同比校验的设置项
    /// </summary>
    public class jblrdbvalidtip
    {
        public string DWDM { get; set; }
        public string DQDM { get; set; }
        /// <summary>
        /// 本年表名
        /// </summary>
        public string JBDM { get; set; }
        /// <summary>
        /// 本年字段名
        /// </summary>
        public string ZBDM { get; set; }
        /// <summary>
        /// 指标名称
        /// </summary>
        public string ZBMC { get; set; }
        public double CurrentValue { get; set; }
        public double LastValue { get; set; }
        /// <summary>
        /// 增减比例，万分之一
        /// </summary>
        public long ZengJian { get; set; }
        /// <summary>
        /// 1 增加，2 减少
        /// </summary>
        public int ChangeType { get; set; }
        public int State { get; set; }
        public string ChangeReason { get; set; }
        public string ChangeExplain { get; set; }
        /// <summary>
        /// 上一年表名
        /// </summary>
        public string LastJBDM { get; set; }
        /// <summary>
        /// 上一年字段名
        /// </summary>
        public string LastZBDM { get; set; }
        /// <summary>
        /// 增减比例下限
        /// </summary>
        public double Minvalue { get; set; }
        /// <summary>
        /// 增减比例上限
        /// </summary>
        public double Maxvalue { get; set; }
    }
}
