using System;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Applies a symbol to the widget on the channel Guid; SymbolSearch's search box shows it as its selection.
    /// </summary>
    public class SymbolApplyEventPlatformArgs : EventPlatformArgs
    {
        public SymbolApplyEventPlatformArgs(object sender, Guid guid) : base(sender, guid)
        {
        }
        public SymbolInfoBase SymbolInfo { get; set; }
    }
}
