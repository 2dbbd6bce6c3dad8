/*
 * Writes DataTable rows to a UTF-8 text file without a byte order mark, and SplitLine reads such
 * lines back. Each record is one line ending in '\n', with fields joined by the chosen separator.
 * Only the first WriteAuto call writes the header of table name and column names; rows from later
 * tables follow with no header of their own. Escape turns backslash, tab, newline and carriage
 * return into two-character escapes and null into \N, and SplitLine reverses these escapes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Beldevo.Year_2020_Rep.DataAccess.DataHelper
{
    /// <summary>
    /// 把DataTable的行写到文本文件，供 DataBaseHelper.WriteDataBySqlBulkCopy 批量导入。
    /// 第一行是表名和字段名；值按 mysql LOAD DATA 的方式转义（\t \n \r \\，空值为 \N）
    /// </summary>
    public class FileDataWriter
    {
        private readonly StreamWriter _writer;
        private readonly string _separator;
        private bool _hasHeader;

        public FileDataWriter(string filePath, string separator)
        {
            FilePath = filePath;
            _separator = separator;
            // GetFullPath lets a bare file name resolve to the current directory, where
            // GetDirectoryName alone would give an empty path; CreateDirectory does nothing if the
            // folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            // The second argument, false, overwrites an existing file, and UTF8Encoding(false)
            // leaves out the byte order mark, so the file starts directly with the table name.
            _writer = new StreamWriter(filePath, false, new UTF8Encoding(false));
        }

        public string FilePath { get; private set; }

        public void WriteAuto(DataTable table)
        {
            if (!_hasHeader)
            {
                WriteLine(new[] { table.TableName }.Concat(table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                _hasHeader = true;
            }
            foreach (DataRow row in table.Rows)
            {
                // DBNull becomes null and is written as \N. Bools become 1 or 0. Other values use
                // the invariant culture, so 1.5 is always written "1.5", never "1,5".
                WriteLine(row.ItemArray.Select(v => v == DBNull.Value ? null : v is bool ? ((bool)v ? "1" : "0") : Convert.ToString(v, CultureInfo.InvariantCulture)));
            }
        }

        public void Flush()
        {
            _writer.Flush();
        }

        public void Close()
        {
            _writer.Close();
        }

        private void WriteLine(IEnumerable<string> values)
        {
            _writer.Write(string.Join(_separator, values.Select(Escape)));
            // The line ends in a bare '\n' rather than Environment.NewLine, so the line end is the
            // same on every platform.
            _writer.Write('\n');
        }

        private string Escape(string value)
        {
            if (value == null)
            {
                return "\\N";
            }
            value = value.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
            // A tab separator is already covered by the \t escape. Any other separator gets a
            // backslash before each occurrence; for example, with "," the value "a,b" becomes
            // "a\,b".
            return _separator == "\t" ? value : value.Replace(_separator, "\\" + _separator);
        }

        /// <summary>
        /// 读回一行的值，空值为null
        /// </summary>
        public static List<string> SplitLine(string line, string separator)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool isNull = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                // A backslash at the very end of the line has no following character, so it is
                // treated as ordinary text.
                if (c == '\\' && i + 1 < line.Length)
                {
                    char next = line[++i];
                    // \N marks the whole field as null. Any other escaped character is kept as
                    // written, after t, n and r are mapped back; this includes the separator and
                    // the backslash itself.
                    isNull = next == 'N';
                    if (!isNull)
                    {
                        field.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                    }
                }
                else if (string.CompareOrdinal(line, i, separator, 0, separator.Length) == 0)
                {
                    fields.Add(isNull ? null : field.ToString());
                    field.Clear();
                    isNull = false;
                    // This skips the rest of a multi-character separator; the loop's own i++ moves
                    // past the last character.
                    i += separator.Length - 1;
                }
                else
                {
                    field.Append(c);
                }
            }
            // The last field has no separator after it. An empty line gives one empty field, and
            // "a\t\N" with a tab separator gives "a" and null.
            fields.Add(isNull ? null : field.ToString());
            return fields;
        }
    }
}
