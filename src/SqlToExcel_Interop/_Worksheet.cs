/*
 * Declares a COM-imported subset of the Excel worksheet interface: its name, its Cells and Columns
 * ranges, and a two-argument Range indexer. TypeIdentifier together with the GUID lets this type
 * stand in for any other declaration of the same COM interface, so the GUID must stay unchanged.
 */
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    [global::System.Runtime.InteropServices.ComImport, global::System.Runtime.InteropServices.TypeIdentifier, global::System.Runtime.InteropServices.Guid("000208D8-0000-0000-C000-000000000046")]
    public interface _Worksheet
    {
        /// <summary>
        /// The name crosses COM as a BSTR in both directions, and get and set share DispId 110
        /// because they are one COM property.
        /// </summary>
        string Name
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(110)]
            get;

            [global::System.Runtime.InteropServices.DispId(110)]
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        global::Microsoft.Office.Interop.Excel.Range Cells
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            [global::System.Runtime.InteropServices.DispId(238)]
            get;
        }

        global::Microsoft.Office.Interop.Excel.Range Columns { [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)][global::System.Runtime.InteropServices.DispId(241)]get; }

        /// <summary>
        /// IndexerName makes the indexer's property name Range instead of Item; Cell2 is optional,
        /// and both cell arguments are marshaled as VARIANTs.
        /// </summary>
        [global::System.Runtime.CompilerServices.IndexerName("Range")]
        global::Microsoft.Office.Interop.Excel.Range this[[global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] global::System.Object Cell1, [global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.Optional, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] global::System.Object Cell2] { [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)][global::System.Runtime.InteropServices.DispId(197)] get; }
    }
}
