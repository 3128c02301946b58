/*
 * Declares the COM event delegate for command messages. It carries a message type, a message code
 * and a BSTR string marshalled to a .NET string.
 */
using System.Runtime.InteropServices;

namespace TCQuoteAdvAPILib
{
    [TypeIdentifier("5cc906ff-398c-4f6a-bb7b-7069a0cc1b17", "TCQuoteAdvAPILib._IQuoteAdvAPIEvents_OnCommandMsgEventHandler")]
    public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In] [MarshalAs(UnmanagedType.BStr)] string MsgString);
}
