/*
 * Declares the parameterless delegate for the COM symbol-classifications-update event, matched to
 * the library's type by the GUID and name in TypeIdentifier.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace TCQuoteWrapperAPILib
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "TCQuoteWrapperAPILib._ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler")]
	public delegate void _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
}
