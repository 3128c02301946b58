/*
 * Declares a delegate tagged with a COM GUID that takes two integer codes and a message string,
 * which interop marshals as a BSTR.
 */
namespace TCTradeWrapperAPILib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("CD78EAC4-AA23-4BEE-A352-C0E917F911D3")]
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, [MarshalAs(UnmanagedType.BStr)] string strMsgString);
}
