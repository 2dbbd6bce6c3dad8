/*
 * Holds process-wide user settings as a single instance. The constructor defaults the config path
 * to Config/2020 under the application base directory, and the host may overwrite it. CurrentYear
 * is fixed at 2020.
 */
using System;
using System.IO;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.Configuration
{
    /// <summary>
    /// 当前用户的上下文，由宿主程序设置
    /// </summary>
    public class UserContext
    {
        private static readonly UserContext _instance = new UserContext();

        public static UserContext Instance
        {
            get { return _instance; }
        }

        private UserContext()
        {
            CurrentYearConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", CurrentYear.ToString());
        }

        /// <summary>
        /// 当前年度
        /// </summary>
        public int CurrentYear
        {
            get { return 2020; }
        }

        /// <summary>
        /// 当前年度的配置文件目录
        /// </summary>
        public string CurrentYearConfigPath { get; set; }

        /// <summary>
        /// 登录的账号
        /// </summary>
        public ModelAccount Account { get; set; }
    }
}
