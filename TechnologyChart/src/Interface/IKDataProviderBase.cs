/*
 * Shared by K data providers: a symbol string and its SymbolInfo.
 */
using System;
using Puzzle.Predefine.Domains;

namespace TechnologyChart.Interface
{
    internal interface IKDataProviderBase : IDisposable
    {
        string Symbol { get; }

        SymbolInfoBase SymbolInfo { get; }
    }
}
