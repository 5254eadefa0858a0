/*
 * Writes a DataTable to a new Excel workbook. The sheet is named after the table, with a header
 * row of column names followed by each row's values as text. Columns are then auto-fitted and the
 * workbook is saved. The finally block closes the workbook and quits Excel even when a step fails.
 */
using System.Data;
using Microsoft.Office.Interop.Excel;

namespace SqlToExcel_Interop
{
    public class SqlToExcel
    {
        public void DataTableToExcel(DataTable dt, string fileName)
        {
            Application excel = new Application();
            _Workbook workbook = excel.Workbooks.Add(System.Type.Missing);
            try
            {
                _Worksheet worksheet = (_Worksheet)workbook.ActiveSheet;
                worksheet.Name = dt.TableName;

                for (int column = 0; column < dt.Columns.Count; column++)
                {
                    worksheet.Cells[1, column + 1] = dt.Columns[column].ColumnName;
                }

                for (int row = 0; row < dt.Rows.Count; row++)
                {
                    for (int column = 0; column < dt.Columns.Count; column++)
                    {
                        // Excel counts from 1 and row 1 holds headers, so table row 0, column 0
                        // goes to cell (2,1); DBNull becomes "".
                        worksheet.Cells[row + 2, column + 1] = dt.Rows[row][column].ToString();
                    }
                }

                worksheet.Columns.AutoFit();
                workbook.SaveAs(fileName);
            }
            finally
            {
                // Close(false) discards changes without prompting; SaveAs has already written the
                // file.
                workbook.Close(false);
                excel.Quit();
            }
        }
    }
}
