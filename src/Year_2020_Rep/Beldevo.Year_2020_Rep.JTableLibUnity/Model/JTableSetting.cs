namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 当前学校的信息
    /// </summary>
    public class JTableSetting
    {
        /// <summary>
        /// 单位代码
        /// </summary>
        public string DWDM { get; set; }
        /// <summary>
        /// 地区代码
        /// </summary>
        public string DQDM { get; set; }
        /// <summary>
        /// 单位名称
        /// </summary>
        public string DWMC { get; set; }
        public string PHX { get; set; }
        /// <summary>
        /// 民族信息
        /// </summary>
        public string MZXX { get; set; }
        /// <summary>
        /// 隶属关系代码
        /// </summary>
        public string LSGXDM { get; set; }
        /// <summary>
        /// 分列代码
        /// </summary>
        public string CXFLDM { get; set; }
        /// <summary>
        /// 学校类别代码
        /// </summary>
        public short XXLBDM { get; set; }
        public sbyte DWOption { get; set; }
        /// <summary>
        /// 单位级数
        /// </summary>
        public int JGS { get; set; }
    }
}
