/*
 * The contract a matrix row fulfils for the grid. It covers symbol assignment with future and
 * underlying symbols, the per-column cells, volume, the sim-position page prefix, and clearing or
 * refreshing data and positions.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using OptionsMatrix.DataStruct;
using System;
using System.Collections.ObjectModel;

namespace OptionsMatrix.Interface
{
    public interface IRow : IDisposable
    {
        event Action<IRow, long, long, long> VolumeChanged;
        void SetSymbolInfo(SymbolInfoBase objSymbolInfo, string strFutureSymbol, string strUnderlyingSymbol);
        ObservableCollection<QuoteCell> Cells { get; }
        string Symbol { get; }
        long Volume { get; set; }
        /// <summary>
        /// The prefix is joined to Symbol to form the sim-position key.
        /// </summary>
        string SimPositionPage { get; set; }
        void ClearData();
        void Update();
        void ClearPosition();
    }
}
