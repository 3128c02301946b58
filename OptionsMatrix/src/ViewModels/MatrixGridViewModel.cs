/*
 * Backs one grid of quote rows, holding the column and row collections a view binds to. Callers
 * feed symbol data through the two InsertOrReplaceSymbolData overloads. Each overload blanks every
 * row, adds rows when there are too few, then hands each row its symbol and asks it to update.
 * Changes to the bound collections are passed synchronously through the SynchronizationContext
 * captured at construction. Row and column disposal runs on the calling thread before the
 * collections are emptied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using OptionsMatrix.DataStruct;
using OptionsMatrix.Interface;
using OptionsMatrix.Views;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Mvvm;

namespace OptionsMatrix.ViewModels
{
    public class MatrixGridViewModel : SharedSizeGroupModel, IMatrixGrid, IDisposable, IService
    {
        public IOrderService OrderService { get; private set; }
        public IQuoteService QuoteService { get; private set; }

        /// <summary>
        /// Passed unchanged to every QuoteRow this grid creates.
        /// </summary>
        private int m_iUniKey = 0;
        public MatrixGridView view = null;
        private readonly SynchronizationContext synchronizationContext;
        private bool isShow;
        public bool IsShow
        {
            set
            {
                SetProperty(ref isShow, value);
            }
            get
            {
                return isShow;
            }
        }

        public SynchronizationContext SynchronizationContext
        {
            get
            {
                return this.synchronizationContext;
            }
        }

        private IViewParameter viewParameter;
        public IViewParameter ViewParameter
        {
            get
            {
                return this.viewParameter;
            }
            set
            {
                SetProperty(ref viewParameter, value);
            }
        }
        public ObservableCollection<IColumn> Columns { get; } = new ObservableCollection<IColumn>();
        public ObservableCollection<IRow> Rows { get; } = new ObservableCollection<IRow>();

        public MatrixGridViewModel(IViewParameter viewParameter, int iUniKey)
        {
            // Captured from the constructing thread, and every Send below runs on this context.
            // The instance must therefore be built on the thread that owns the bound collections.
            this.synchronizationContext = SynchronizationContext.Current;
            this.viewParameter = viewParameter;
            // Both services are read once from the module's static properties, so a later change
            // there does not reach this instance.
            this.OrderService = OptionsMatrixModule.OrderService;
            this.QuoteService = OptionsMatrixModule.QuoteService;
            this.m_iUniKey = iUniKey;
        }

        private void ClearColumns()
        {
            // Items are disposed here on the caller's thread. Only the Clear itself runs through
            // the context, and Send blocks until it has run.
            foreach (var item in Columns)
            {
                item.Dispose();
            }

            synchronizationContext.Send(_ =>
            {
                Columns.Clear();
            }, null);
        }

        private void ClearRows()
        {
            foreach (var item in Rows)
            {
                item.Dispose();
            }

            synchronizationContext.Send(_ =>
            {
                Rows.Clear(); 
            }, null);
        }

        public void Dispose()
        {
            // Columns go first, then rows; each helper disposes its items before clearing its
            // collection.
            ClearColumns();
            ClearRows();
        }

        public void ClearData()
        {
            // Rows are blanked but kept, so the next fill reuses them instead of rebuilding the
            // grid.
            foreach (var item in this.Rows)
            {
                item.ClearData();
            }
        }

        private IRow NewRow(int row_index)
        {
            return new QuoteRow(this, this, ViewParameter,m_iUniKey)
            {
                RowIndex = row_index,
            };
        }

        public void AddRows(IEnumerable<IRow> optionMatrixRows)
        {
            synchronizationContext.Send(_ =>
            {
                Rows.AddRange(optionMatrixRows);
            }, null);
        }

        public void InsertOrReplaceSymbolData(IList<SymbolInfoBase> symbolInfos)
        {
            ClearData();

            // Only the shortfall is created: with 3 rows and 5 symbols, two rows are added in one
            // batch. Surplus rows are never removed here.
            if (this.Rows.Count < symbolInfos.Count)
            {
                var newRows = new List<IRow>();
                for (int i = 0; i < symbolInfos.Count - this.Rows.Count; i++)
                {
                    newRows.Add(this.NewRow(newRows.Count()));
                }

                this.AddRows(newRows);
            }
            // Rows are paired with symbols by position. Rows past the end of the list keep the
            // blank state ClearData left, and this overload passes empty future and underlying
            // symbols.
            for (int i = 0; i < this.Rows.Count && i < symbolInfos.Count; i++)
            {
                this.Rows[i].SetSymbolInfo(symbolInfos[i],"","");
                this.Rows[i].Update();
            }
        }
        public void InsertOrReplaceSymbolData(SymbolInfoBase symbolInfo, string strFutureSymbol, string strUnderlyingSymbol)
        {
            ClearData();

            // At least one row is guaranteed before row 0 is written; any further rows stay
            // cleared.
            if (this.Rows.Count < 1)
            {
                synchronizationContext.Send(_ =>
                {
                    this.Rows.Add(this.NewRow(this.Rows.Count()));
                }, null);
            }
            this.Rows[0].SetSymbolInfo(symbolInfo, strFutureSymbol, strUnderlyingSymbol);
            this.Rows[0].Update();
        }

        private ObservableCollection<ComboBoxItem> _listComboboxItem;
        public ObservableCollection<ComboBoxItem> ListComboboxItem
        {
            get { return this._listComboboxItem; }
            set
            {
                SetProperty(ref this._listComboboxItem, value);
            }
        }
    }
}
