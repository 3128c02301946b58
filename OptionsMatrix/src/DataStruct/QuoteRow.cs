/*
 * Drives one row of the options matrix. The row owns one cell per grid column and keeps that set
 * in step with the grid's Columns collection. SetSymbolInfo moves quote, greeks and position
 * subscriptions from the old symbol to the new one. Service events for the row's own symbol, or
 * for its future or underlying symbol, are pushed to every cell on the thread pool, and each cell
 * decides what the data means for its column. Cell collection changes are marshalled through the
 * grid's SynchronizationContext. Dispose unhooks everything and drops the subscriptions.
 */
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using OptionsMatrix.Interface;
using OptionsMatrix.ViewModels;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Puzzle.Interfaces.Infrastructure;

namespace OptionsMatrix.DataStruct
{
    /// <summary>
    /// Row 0 is treated as the underlying row: it follows the underlying and future symbols, while
    /// every other row follows its own symbol.
    /// </summary>
    public class QuoteRow: SharedSizeGroupModel, IRow
    {
        private readonly RelayCommand m_objRowClickCommand;

        private IEventPlatform m_objOpenOrderBoxEventPlatform;
        /// <summary>
        /// Not set to null at any point here, so all event handlers publish to the same channel.
        /// </summary>
        private readonly ICommonLogs logger = OptionsMatrixModule.Logger;
        public event Action<IRow, long, long, long> VolumeChanged;
        public ICommand RowClickCommand => m_objRowClickCommand;
        private SymbolInfoBase symbolInfo;
        private string m_strFutureSymbol = "";
        private string m_strUnderlyingSymbol = "";
        /// <summary>
        /// The old symbols are captured before the fields are overwritten, because the background
        /// task needs them to unsubscribe after the new values are stored. Passing null with empty
        /// strings only unsubscribes, which is how ClearData and Dispose release a row.
        /// </summary>
        public void SetSymbolInfo(SymbolInfoBase objSymbolInfo, string strFutureSymbol, string strUnderlyingSymbol)
        {
            var strOldFutureSymbol = m_strFutureSymbol;
            var strOldUnderlyingSymbol = m_strUnderlyingSymbol;
            string  oldSymbol = symbolInfo == null ? string.Empty:symbolInfo.Symbol;
            string strNewSymbol = objSymbolInfo == null ? string.Empty : objSymbolInfo.Symbol;
           var oldSymbolType= symbolInfo == null ? default(SymbolType) : symbolInfo.SymbolType;
            symbolInfo = objSymbolInfo;
            m_strFutureSymbol = strFutureSymbol;
            m_strUnderlyingSymbol = strUnderlyingSymbol;
            // Subscription calls run on the thread pool, and RowIndex and Cells are read when the
            // task runs, not when it is queued.
            Task.Run(() =>
            {

                if (!string.IsNullOrEmpty(oldSymbol))
                {
                    // The underlying row subscribed to the underlying symbol, not its own, so that
                    // symbol is the one dropped.
                    service.QuoteService.UnSubSymbol(RowIndex == 0 ? strOldUnderlyingSymbol : oldSymbol);
                    switch (oldSymbolType)
                    {
                        case SymbolType.Stock:
                        case SymbolType.Option:
                            service.QuoteService.UnSubGreeks(oldSymbol, "");
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(strOldFutureSymbol))
                {
                    // The future symbol is subscribed for greeks under "Volatility", separately
                    // from the "" greeks used for stock and option symbols.
                    service.QuoteService.UnSubGreeks(strOldFutureSymbol, "Volatility");
                }
                if (!string.IsNullOrEmpty(strFutureSymbol))
                {
                    service.QuoteService.SubGreeks(strFutureSymbol, "Volatility");
                }
                // An empty new symbol means the row is only being released: no cells are
                // retargeted and nothing new is subscribed.
                if(!string.IsNullOrEmpty(strNewSymbol))
                {
                    foreach (var QuoteCell in Cells)
                    {
                        if (RowIndex==0)
                        {
                            QuoteCell.UnderlyingF = strFutureSymbol;
                            QuoteCell.Underlying = strUnderlyingSymbol;
                        }
                        else
                        {
                            QuoteCell.Symbol = strNewSymbol;
                        }                            
                    }
                    if(RowIndex == 0)
                    {
                        service.QuoteService.SubSymbol(strUnderlyingSymbol);
                    }
                    else
                    {
                        service.QuoteService.SubSymbol(strNewSymbol);
                    }

                    // Positions are queried for the new symbol only. Replies come back through
                    // OrderService_OnPosition.
                    HashSet<string> specifyPosition = new HashSet<string>();
                    specifyPosition.Add(strNewSymbol);
                    service.OrderService.QueryPosition(string.Empty, string.Empty, string.Empty, specifyPosition, string.Empty);
                    if (RowIndex > 0)
                    {
                        // objSymbolInfo is non-null here because strNewSymbol is non-empty.
                        switch (objSymbolInfo.SymbolType)
                        {
                            case SymbolType.Stock:
                            case SymbolType.Option:
                                service.QuoteService.SubGreeks(objSymbolInfo.Symbol, "");
                                break;
                        }
                    }
                }

            });
        }

        public string Symbol => symbolInfo == null ? string.Empty:symbolInfo.Symbol;
        public int RowIndex { get; set; }
        private ObservableCollection<QuoteCell> cells = new ObservableCollection<QuoteCell>();
        public ObservableCollection<QuoteCell> Cells { get => cells; set => SetProperty(ref cells, value); }
        private long volume;
        public long Volume
        {
            get => volume;
            set
            {
                var old = volume;
                if (SetProperty(ref volume, value))
                {
                }
            }
        }
        private IViewParameter viewParameter;
        public IViewParameter ViewParameter { get => viewParameter; set => SetProperty(ref viewParameter, value); }
        private readonly IMatrixGrid optionMatrixGrid;
        private readonly IService service;
        public OptionsMatrixViewModel objOptionsMatrixViewModel;

        private string simPositionPage = "Page1:";
        public string SimPositionPage
        {
            get { return simPositionPage; }
            set { 
                SetProperty(ref simPositionPage, value); 
            }
        }
        public QuoteRow(IMatrixGrid optionMatrixGrid, IService service, IViewParameter viewParameter, int m_iUniKey)
        {
            this.objOptionsMatrixViewModel = viewParameter as OptionsMatrixViewModel;
            // The handler is attached before AddCells, so editable cells created for the initial
            // columns get their ValueChanged and Removed handlers too. AddCells also needs
            // objOptionsMatrixViewModel, which is set one line earlier.
            Cells.CollectionChanged += Cells_CollectionChanged;
            this.optionMatrixGrid = optionMatrixGrid;
            this.service = service;
            this.viewParameter = viewParameter;
            AddCells(this.optionMatrixGrid.Columns);
            this.optionMatrixGrid.Columns.CollectionChanged += ColumnDefines_CollectionChanged;
            this.service.OrderService.OnPosition += OrderService_OnPosition;
            this.service.OrderService.OnSimPosition += OrderService_OnSimPosition;
            this.service.OrderService.OnQuerySimPosition += OrderService_OnQuerySimPosition;
            this.service.OrderService.OnPositionRemove += OrderService_OnPositionRemove;            
            this.service.QuoteService.OnQuoteData += QuoteService_OnQuoteData;
            this.service.QuoteService.OnGreeksData += QuoteService_OnGreeksData;
            
            m_objRowClickCommand = new RelayCommand(OnRowClick);

            // The channel name includes m_iUniKey, so row clicks reach only the order box of the
            // same matrix instance.
            m_objOpenOrderBoxEventPlatform = OptionsMatrixModule.m_objEventPlatformFactory.FetchEventPlatform(string.Format("OptionsMatrixModule.OpenOrderBox-{0}", m_iUniKey));

        }

        private void OnRowClick()
        {
            // A row with no symbol set publishes nothing.
            if (this.Symbol != "")
            {
                m_objOpenOrderBoxEventPlatform.Publish(this.Symbol);
            }
        }
        private void QuoteService_OnGreeksData(string symbol, GreeksData greeksData)
        {
            // Greeks are accepted for the row's symbol and for its future symbol, which carries
            // the "Volatility" subscription.
            if (Symbol != symbol && m_strFutureSymbol != symbol)
            {
                return;
            }
            Task.Run(() =>
            {
                Update(greeksData);
            });
        }

        private void QuoteService_OnQuoteData(string symbol, QuoteData quoteData)
        {
            if (Symbol != symbol && m_strUnderlyingSymbol != symbol)
            {
                return;
            }
            // Volume is set on the event's thread before the cell update is queued, so the Volume
            // property and the cells can briefly disagree.
            Volume = quoteData.Volume;
            Task.Run(() =>
            {
                Update(quoteData);
            });
        }

        /// <summary>
        /// The arguments are ignored: any position removal clears position data in every cell of
        /// this row.
        /// </summary>
        private void OrderService_OnPositionRemove(string arg1, string arg2, string arg3, List<string> symbolList)
        {
            ClearCellsPosition();
        }

        private void OrderService_OnSimPosition(SimPosition simPosition, bool arg2)
        {
            
            // Sim positions are keyed by page prefix plus symbol. With the default page, symbol X
            // is matched as "Page1:X".
            if (SimPositionPage+ Symbol != simPosition.Symbol)
            {
                return;
            }
            Task.Run(() =>
            {
                // The quantity is compared and stored inside the task, so a push with an unchanged
                // quantity does not update the cells.
                if (simPosition.Quantity != SimPositionQty)
                {
                    SimPositionQty = simPosition.Quantity;
                    Update(simPosition);
                }
            });
        }

        /// <summary>
        /// Query results update matching cells unconditionally and leave SimPositionQty unchanged.
        /// </summary>
        private void OrderService_OnQuerySimPosition(List<SimPosition> list)
        {
            foreach (var simPosition in list)
            {
                if (SimPositionPage + Symbol != simPosition.Symbol)
                {
                    continue;
                }
                Task.Run(() =>
                {
                    Update(simPosition);
                });
            }

        }

        int SimPositionQty = 0;

        private void OrderService_OnPosition(Position position, string arg2, bool arg3)
        {
            if (Symbol != position.Symbol)
            {
                return;
            }
            // Account key is broker and account joined by "-". The nested dictionaries on the view
            // model are created on first sight of an account.
            var accid = position.BrokerID + "-" + position.AccountID;
            if (!objOptionsMatrixViewModel.dict_acc_position.ContainsKey(accid))
            {
                objOptionsMatrixViewModel.dict_acc_position[accid] = new Dictionary<string, int>();
            }
            if (!objOptionsMatrixViewModel.dict_acc_pl.ContainsKey(accid))
            {
                objOptionsMatrixViewModel.dict_acc_pl[accid] = new Dictionary<string, decimal>();
            }
            objOptionsMatrixViewModel.dict_acc_position[accid][position.Symbol] = position.Quantity;
            // If the profit text does not parse, TryParse leaves p at 0, and 0 is stored as the
            // P&L.
            decimal.TryParse(position.FloatProfitByDateString,out var p);
            objOptionsMatrixViewModel.dict_acc_pl[accid][position.Symbol] = p;            
            Task.Run(() =>
            {
                Update(position);
            });
        }


        private void Cells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only QuoteEditCell instances are wired here; other cell types raise no edits this
            // row listens to. Removed editable cells are unhooked and disposed.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is QuoteEditCell cell)
                    {
                        cell.ValueChanged -= Cell_ValueChanged;
                        cell.Removed -= Cell_Remove;
                        cell.Dispose();
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is QuoteEditCell cell)
                    {
                        cell.ValueChanged += Cell_ValueChanged;
                        cell.Removed += Cell_Remove;
                    }
                }
            }
        }

        /// <summary>
        /// Only edits in the SimPosition column are forwarded. Text that is not an integer is
        /// ignored, and a valid number is set under the same page+symbol key that
        /// OrderService_OnSimPosition matches.
        /// </summary>
        private void Cell_ValueChanged(object sender, string oldValue, string newValue)
        {
            if (sender is QuoteCell cell && cell.ColumnValueSourceType == ColumnValueSourceTypeEnum.SimPosition)
            {
                bool bIsNumeric = int.TryParse(newValue, out var iNum);
                if(bIsNumeric)
                {
                    this.service.OrderService.SetSimPosition(SimPositionPage + Symbol, iNum, string.Empty);
                }
            }
        }


        private void Cell_Remove(object sender)
        {
            if (sender is QuoteCell cell)
            {
                // Send runs the removal synchronously on the grid's context. The resulting
                // CollectionChanged then unhooks and disposes the cell.
                optionMatrixGrid.SynchronizationContext.Send(_ =>
                {
                    Cells.Remove(cell);
                }, null);
            }
        }

        /// <summary>
        /// Only added columns create cells here; removed columns are not handled in this method.
        /// </summary>
        private void ColumnDefines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var oldColumnDefines = e.OldItems;
            if (e.NewItems != null)
            {
                AddCells(e.NewItems.OfType<IColumn>());
            }
        }
        /// <summary>
        /// The cell class is chosen from the column's source type, and new cells are appended in
        /// column order.
        /// </summary>
        private void AddCells(IEnumerable<IColumn> columnDefines)
        {
            foreach (var item in columnDefines)
            {
                if(item.ColumnValueSourceType == ColumnValueSourceTypeEnum.SimPosition){
                    Cells.Add(new QuoteEditCell(item, objOptionsMatrixViewModel));
                }else if (item.ColumnValueSourceType == ColumnValueSourceTypeEnum.Impliedvolatility)
                {
                  
                    Cells.Add(new QuoteCell2(item, objOptionsMatrixViewModel));
                }
                else
                {
                    Cells.Add(new QuoteCell(item, objOptionsMatrixViewModel));
                }
            }
        }
        /// <summary>
        /// ObservableCollection.Clear raises a Reset with no OldItems, so Cells_CollectionChanged
        /// cannot dispose these cells. Every cell is unhooked and disposed here before the clear
        /// for that reason.
        /// </summary>
        private void ClearCells()
        {
            foreach (var item in Cells)
            {
                item.Removed -= Cell_Remove;
                item.ValueChanged -= Cell_ValueChanged;
                item.Dispose();
            }
            optionMatrixGrid.SynchronizationContext.Send(_ =>
            {
                Cells.Clear();
            }, null);

        }
        /// <summary>
        /// Each cell receives every payload (quote, greeks, position or sim position) and decides
        /// for itself whether it applies to its column.
        /// </summary>
        public void Update(object data)
        {
            foreach (var item in Cells)
            {
                item.Update(data);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Cells are cleared before SetSymbolInfo(null, …), so the final unsubscribe task finds no
        /// cells to retarget.
        /// </summary>
        public void Dispose()
        {
            ClearCells();
            Cells.CollectionChanged -= Cells_CollectionChanged;
            optionMatrixGrid.Columns.CollectionChanged -= ColumnDefines_CollectionChanged;
            service.OrderService.OnPosition -= OrderService_OnPosition;
            service.OrderService.OnSimPosition -= OrderService_OnSimPosition;
            service.OrderService.OnQuerySimPosition -= OrderService_OnQuerySimPosition;
            service.OrderService.OnPositionRemove -= OrderService_OnPositionRemove;
            service.QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
            service.QuoteService.OnGreeksData -= QuoteService_OnGreeksData;
            SetSymbolInfo(null, string.Empty, string.Empty);
        }

        private void ClearCellsPosition()
        {
            foreach (var item in Cells)
            {
                item.ClearPosition();
            }
        }

        /// <summary>
        /// Drops the row's subscriptions and wipes each cell's values, but keeps the cells
        /// themselves.
        /// </summary>
        public void ClearData()
        {
            SetSymbolInfo(null, string.Empty, string.Empty);
            foreach (var item in Cells)
            {
                item.CLearData();
            }
        }

        /// <summary>
        /// Refreshes each cell's sim position from the shared dictionary under page+symbol,
        /// resetting it to null when the key is absent, then asks the cell to redraw.
        /// </summary>
        public void Update()
        {
            foreach (var item in Cells)
            {
                item.simPosition = null;
                if (OptionsMatrixViewModel.dict_acc_sim_position.ContainsKey(SimPositionPage + Symbol))
                {
                    item.simPosition = OptionsMatrixViewModel.dict_acc_sim_position[SimPositionPage + Symbol];
                }
                item.Update();                    
            }
        }

        public void ClearPosition()
        {
            foreach (var item in Cells)
            {
                item.ClearPosition();
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the shared size group name with change notification, so that rows can bind their
    /// column sizing to it.
    /// </summary>
    public class SharedSizeGroupModel : BindableBase
    {
        private string columnSharedSizeGroup;
        public string ColumnSharedSizeGroup { get => columnSharedSizeGroup; set => SetProperty(ref columnSharedSizeGroup, value); }
    }
}
