// Stand-in for Microsoft Excel, which doesn't run here: compiled into SqlToExcel_Interop where Windows
// references Excel's interop assembly. A workbook keeps the cells that it is given, and SaveAs writes them
// as text: the sheet's name on the first line, then one tab-separated line per row.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// This stub does nothing; Excel's Quit shuts the Excel application down.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public _Workbook Add(object Template)
        {
            return new Workbook();
        }
    }

    class Workbook : _Workbook
    {
        readonly Worksheet worksheet = new Worksheet();

        public object ActiveSheet => worksheet;

        /// <summary>
        /// This stub ignores its arguments and does nothing; Excel's Close closes the workbook.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup,
            XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            List<string> lines = new List<string> { worksheet.Name };
            for (int row = 1; row <= worksheet.Values.Keys.Select(k => k.Item1).DefaultIfEmpty().Max(); row++)
            {
                int columns = worksheet.Values.Keys.Where(k => k.Item1 == row).Select(k => k.Item2).DefaultIfEmpty().Max();
                lines.Add(string.Join("\t", Enumerable.Range(1, columns).Select(column => worksheet.Values.TryGetValue(System.Tuple.Create(row, column), out object value) ? value : "")));
            }
            File.WriteAllLines((string)Filename, lines);
        }
    }

    class Worksheet : _Worksheet
    {
        public readonly Dictionary<System.Tuple<int, int>, object> Values = new Dictionary<System.Tuple<int, int>, object>();

        public string Name { get; set; } = "Sheet1";

        public Range Cells => new Cells(this, 1, 1);

        public Range Columns => new Cells(this, 1, 1);

        public Range this[object Cell1, object Cell2] => (Range)Cell1;
    }

    class Cells : Range
    {
        readonly Worksheet worksheet;
        readonly int row, column;

        public Cells(Worksheet worksheet, int row, int column)
        {
            this.worksheet = worksheet;
            this.row = row;
            this.column = column;
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get => new Cells(worksheet, row + (int)RowIndex - 1, column + (int)ColumnIndex - 1);
            set => worksheet.Values[System.Tuple.Create(row + (int)RowIndex - 1, column + (int)ColumnIndex - 1)] = value;
        }

        /// <summary>
        /// This stub changes nothing and returns true; Excel's AutoFit resizes the columns to fit
        /// their contents.
        /// </summary>
        public object AutoFit()
        {
            return true;
        }
    }
}
