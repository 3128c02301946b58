/*
 * Describes the grid that rows live in. It provides the column and row collections and the
 * SynchronizationContext on which rows change their cell collections. It also has methods to load
 * symbols into rows or clear their data.
 */
using OptionsMatrix.DataStruct;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace OptionsMatrix.Interface
{
    public interface IMatrixGrid : IDisposable
    {
        SynchronizationContext SynchronizationContext { get; }
        ObservableCollection<IColumn> Columns { get; }
        ObservableCollection<IRow> Rows { get; }
        void ClearData();
        void InsertOrReplaceSymbolData(IList<SymbolInfoBase> symbolInfos);
        /// <summary>
        /// Sets one symbol with its future and underlying symbols, the same triple that
        /// IRow.SetSymbolInfo takes.
        /// </summary>
        void InsertOrReplaceSymbolData(SymbolInfoBase symbolInfo, string strFutureSymbol, string strUnderlyingSymbol);
        bool IsShow { get; set; }
    }
}
