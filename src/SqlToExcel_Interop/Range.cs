/*
 * Declares Excel's Range COM interface locally. ComImport and TypeIdentifier with this Guid let it
 * be treated as the same type as Excel's own Range. Only the members declared here can be called
 * on it: the two-argument default indexer and AutoFit.
 */
namespace Microsoft.Office.Interop.Excel
{
    [global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.TypeIdentifier, global::System.Runtime.InteropServices.Guid("00020846-0000-0000-C000-000000000046")]
    public interface Range
    {
        /// <summary>
        /// Dispatch ID 0 binds this indexer to Range's default member, so range[row, column] reads
        /// or sets the cell at that 1-based offset; both arguments are optional and passed as
        /// VARIANT.
        /// </summary>
        [global::System.Runtime.CompilerServices.IndexerName("_Default")]
        global::System.Object this[[global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.Optional, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] global::System.Object RowIndex, [global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.Optional, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] global::System.Object ColumnIndex]
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            [global::System.Runtime.InteropServices.DispId(0)]
            get;

            [global::System.Runtime.InteropServices.DispId(0)]
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }

        /// <summary>
        /// DispId 237 is the dispatch ID Excel gives AutoFit; the result comes back as a VARIANT.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(237)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)]
        global::System.Object AutoFit();
    }
}
