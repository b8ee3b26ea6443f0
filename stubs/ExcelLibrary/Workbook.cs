// Stand-in for ExcelLibrary, the .xls library ExcelToDB was written against, which no registry
// serves. It holds only the members that Excel97to2003Handler calls and hands the reading of the
// file on to ExcelDataReader.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace ExcelLibrary.SpreadSheet
{
    public class Workbook
    {
        private readonly List<Worksheet> worksheets = new List<Worksheet>();

        // 0-based, as in the workbook's tab order.
        public List<Worksheet> Worksheets { get { return worksheets; } }

        public static Workbook Open(string file)
        {
            Workbook book = new Workbook();
            using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateBinaryReader(stream))
            {
                do
                {
                    Worksheet sheet = new Worksheet(reader.Name);
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int column = 0; column < row.Length; column++)
                            row[column] = reader.GetValue(column);
                        sheet.Cells.Add(row);
                    }
                    book.Worksheets.Add(sheet);
                } while (reader.NextResult());
            }
            return book;
        }
    }

    public class Worksheet
    {
        private readonly CellCollection cells = new CellCollection();

        public string Name { get; private set; }
        public CellCollection Cells { get { return cells; } }

        internal Worksheet(string name)
        {
            Name = name;
        }
    }

    public class CellCollection
    {
        private readonly List<object[]> rows = new List<object[]>();

        internal void Add(object[] row)
        {
            rows.Add(row);
            if (Array.Exists(row, value => value != null))
                LastRowIndex = rows.Count - 1;
        }

        // 0-based index of the last row holding a value; -1 for an empty sheet.
        public int LastRowIndex { get; private set; } = -1;

        // row and column are 0-based; an empty cell has the value null.
        public Cell this[int row, int column]
        {
            get
            {
                object value = row < rows.Count && column < rows[row].Length ? rows[row][column] : null;
                return new Cell(value);
            }
        }
    }

    public class Cell
    {
        private readonly object value;

        internal Cell(object value)
        {
            this.value = value;
        }

        public object Value { get { return value; } }

        public DateTime DateTimeValue
        {
            get { return value is DateTime ? (DateTime)value : DateTime.FromOADate(Convert.ToDouble(value)); }
        }
    }
}
