/*
 * Checks that DataTableToExcel writes plain text: the table name, then tab-separated column names,
 * then one tab-separated line per row.
 */
using System.Data;
using System.IO;
using Xunit;

namespace Calleria.Tests
{
    public class ExcelTests
    {
        [Fact]
        public void DataTableIsExportedWithSheetNameHeaderAndValues()
        {
            DataTable dt = new DataTable("Stock");
            dt.Columns.Add("Item");
            dt.Columns.Add("Quantity", typeof(int));
            dt.Rows.Add("Rice", 40);
            dt.Rows.Add("Salt", 7);
            // Despite the .xls extension, the content is read back as text lines.
            string fileName = Path.Combine(Path.GetTempPath(), "calleria-stock.xls");

            new SqlToExcel_Interop.SqlToExcel().DataTableToExcel(dt, fileName);

            Assert.Equal(new[] { "Stock", "Item\tQuantity", "Rice\t40", "Salt\t7" }, File.ReadAllLines(fileName));
        }
    }
}
