/*
 * Decides whether a table column is stored in hundredths, by looking up "table.column" in
 * FenColumn.txt under the current config path. The file is read once, on the first call, under
 * double-checked locking, and cached for the life of the process. Changing CurrentYearConfigPath
 * after that call therefore has no effect. A missing file produces an empty set, so every column
 * reports false. Lines are trimmed and compared without regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Beldevo.Year_2020_Rep.Configuration;

namespace Beldevo.Year_2020_Rep.Unity
{
    /// <summary>
    /// 以分（1/100）保存的字段，配置文件每行一个 表名.字段名
    /// </summary>
    public class FenColumnConfigHelper
    {
        public const string FileName = "FenColumn.txt";

        private static readonly object _padlock = new object();
        private static HashSet<string> _fenColumns;

        public static bool IsFenColumn(string column, string table)
        {
            if (_fenColumns == null)
            {
                lock (_padlock)
                {
                    if (_fenColumns == null)
                    {
                        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        string file = Path.Combine(UserContext.Instance.CurrentYearConfigPath, FileName);
                        if (File.Exists(file))
                        {
                            foreach (string line in File.ReadAllLines(file))
                            {
                                columns.Add(line.Trim());
                            }
                        }
                        _fenColumns = columns;
                    }
                }
            }
            // The arguments are column first and table second, but the key is built as
            // table.column: IsFenColumn("a", "j1_1") looks up "j1_1.a".
            return _fenColumns.Contains(table + "." + column);
        }
    }
}
