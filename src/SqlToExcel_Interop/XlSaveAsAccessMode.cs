/*
 * Declares Excel's save-as access modes as an enum matched to Excel's own by the TypeIdentifier
 * name and GUID.
 */
namespace Microsoft.Office.Interop.Excel
{
    [global::System.Runtime.CompilerServices.CompilerGenerated, global::System.Runtime.InteropServices.TypeIdentifier("00020813-0000-0000-C000-000000000046", "Microsoft.Office.Interop.Excel.XlSaveAsAccessMode")]
    public enum XlSaveAsAccessMode
    {
        xlExclusive = 3,
        xlNoChange = 1,
        xlShared = 2
    }
}
