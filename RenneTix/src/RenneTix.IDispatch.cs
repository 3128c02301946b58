/*
 * Declares a private COM interop view of IDispatch nested inside the partial RenneTix class, so
 * only that class's code can use it. Through it, that code can ask a COM object for its type
 * information and map member names to dispatch IDs.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;

namespace RenneTix
{

    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {

        /// <summary>
        /// ComImport with this Guid lets a COM object be cast to the interface through
        /// QueryInterface. Because the type is InterfaceIsIUnknown, the methods map to vtable slots
        /// after IUnknown's in declaration order, so reordering them breaks the calls.
        /// </summary>
        [System.Runtime.InteropServices.ComImport]
        [System.Runtime.InteropServices.Guid("00020400-0000-0000-C000-000000000046")]
        [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDispatch
        {
            /// <summary>
            /// PreserveSig is not set, so a failing HRESULT becomes an exception, and the native
            /// count out-parameter arrives as the int return value.
            /// </summary>
            int GetTypeInfoCount();
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            System.Runtime.InteropServices.ComTypes.ITypeInfo GetTypeInfo(
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int iTInfo,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int lcid);
            /// <summary>
            /// The caller supplies rgDispId with at least cNames slots. The native side fills it
            /// with one dispatch ID per name, in the same order as rgszNames.
            /// </summary>
            void GetIDsOfNames(
                [System.Runtime.InteropServices.In] ref Guid riid,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]
            string[] rgszNames,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int cNames,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int lcid,
                [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray)]
            int[] rgDispId);
        }
    }
}
