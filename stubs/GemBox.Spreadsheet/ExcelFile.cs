// Stand-in for GemBox.Spreadsheet (no registry serves it): only what setting_jbdbyy reads,
// the cells of an .xlsx file's worksheets, read with the ExcelDataReader package.
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace GemBox.Spreadsheet
{
    public class ExcelFile
    {
        private ExcelFile()
        {
            Worksheets = new List<ExcelWorksheet>();
        }

        public List<ExcelWorksheet> Worksheets { get; private set; }

        public static ExcelFile Load(string path)
        {
            ExcelFile file = new ExcelFile();
            using (FileStream stream = File.OpenRead(path))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    ExcelWorksheet sheet = new ExcelWorksheet();
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = reader.GetValue(i);
                        }
                        sheet.Rows.Add(new ExcelRow(sheet.Rows.Count, values));
                    }
                    file.Worksheets.Add(sheet);
                }
                while (reader.NextResult());
            }
            return file;
        }
    }

    public class ExcelWorksheet
    {
        public ExcelWorksheet()
        {
            Rows = new List<ExcelRow>();
        }

        public List<ExcelRow> Rows { get; private set; }
    }

    public class ExcelRow
    {
        public ExcelRow(int index, object[] values)
        {
            Index = index;
            Cells = new ExcelCellCollection(values);
        }

        /// <summary>
        /// The row's index in its worksheet, from 0.
        /// </summary>
        public int Index { get; private set; }

        public ExcelCellCollection Cells { get; private set; }
    }

    public class ExcelCellCollection
    {
        private readonly object[] _values;

        public ExcelCellCollection(object[] values)
        {
            _values = values;
        }

        /// <summary>
        /// The cell at a column index; its Value is null past the row's last cell.
        /// </summary>
        public ExcelCell this[int index]
        {
            get { return new ExcelCell(index < _values.Length ? _values[index] : null); }
        }
    }

    public class ExcelCell
    {
        public ExcelCell(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
