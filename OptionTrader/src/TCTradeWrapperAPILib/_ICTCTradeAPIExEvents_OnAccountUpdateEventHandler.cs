/*
 * Declares a delegate tagged with a COM GUID that takes two integers and a string, which interop
 * marshals as a BSTR.
 */
namespace TCTradeWrapperAPILib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("CD78EAC4-AA23-4BEE-A352-C0E917F911D3")]
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, [MarshalAs(UnmanagedType.BStr)] string AcctMask, int nCount);
}
