/*
 * Declares a parameterless delegate tagged with a COM GUID, so its handlers receive no arguments.
 */
namespace TCQuoteWrapperAPILib
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("9994F5E4-BED9-4E8C-9A0E-260E76D7B460")]
    public delegate void _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
}
