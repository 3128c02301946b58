/*
 * Shows one value for one symbol in one matrix column, chosen by the cell's ColumnValueSourceType.
 * Feed records (QuoteData, GreeksData, SimPosition, Position) enter through Update(object), which
 * chains the work onto a thread-pool task and hands each record to a typed DoUpdate that checks
 * the symbol, stores the record and writes Value and ValueChange. PnL and Position are not read
 * from the record but summed from the view model's per-account dictionaries, limited by its
 * account filter. The constructor subscribes to three column events, and Dispose must be called to
 * unsubscribe. A source change from the column reaches the ColumnValueSourceType setter, which
 * redraws from the stored records through Update().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains.Services.Quote;
using OptionsMatrix.Interface;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Interfaces.Infrastructure;
using System.Windows;
using OptionsMatrix.ViewModels;

namespace OptionsMatrix.DataStruct
{
    //内容单元格
    public class QuoteCell : Cell
    {
        /// <summary>
        /// An empty display string is also used as the cleared or "no data" state.
        /// </summary>
        private const string DEFAULT_DISPLAY = "";

        public string Symbol { get; set; }  //合约code
        public string Underlying { get; set; }  //underlying
        public string UnderlyingF { get; set; }  //UnderlyingF
        /// <summary>
        /// The last simulated position whose key matched this cell; Update() replays it, and
        /// CLearData sets it back to null.
        /// </summary>
        public SimPosition simPosition;
        /// <summary>
        /// The last matching records of each kind, kept so that Update() can redraw after a source
        /// switch; each is stored only after its symbol check passes.
        /// </summary>
        Position position;
        GreeksData greeksData;
        QuoteData quoteData;
        /// <summary>
        /// Guards the swap of updateTask, so two threads calling Update at once chain onto each
        /// other's task and neither is lost.
        /// </summary>
        private readonly object updateLock = new object();
        /// <summary>
        /// An already completed task starts the chain, so the first queued update can run at once.
        /// </summary>
        private Task updateTask = Task.FromResult(0);
        /// <summary>
        /// Raised with this cell as the argument when the column raises its own Removed, for
        /// example from DefaultColumn.Dispose.
        /// </summary>
        public event Action<object> Removed;
        /// <summary>
        /// Arguments are the cell, the old text and the new text.
        /// </summary>
        public event Action<object, string, string> ValueChanged;
        /// <summary>
        /// Set once in the constructor; the event subscriptions made there and removed in Dispose
        /// are all on this instance.
        /// </summary>
        public IColumn Column { get; private set; }
        /// <summary>
        /// Width always comes from the column, so every cell in a column shares one width.
        /// </summary>
        public double Width { get { return Column.Width; } }
        /// <summary>
        /// Prefix placed before Symbol to form the key that DoUpdate(SimPosition) expects on a
        /// simulated position.
        /// </summary>
        public string SimPositionPage { get; set; } = "Page1:";
        /// <summary>
        /// Copied from the column in the constructor without the ValueSourceChangeColumn check, so
        /// every cell starts with its column's source even if the column cannot switch.
        /// </summary>
        ColumnValueSourceTypeEnum columnValueSourceType;
        /// <summary>
        /// The DoUpdate switches and UpdatePosition read this property to decide which field of a
        /// record becomes Value.
        /// </summary>
        public ColumnValueSourceTypeEnum ColumnValueSourceType
        {
            get { return columnValueSourceType; }
            set
            {
                // Only switchable columns accept a new source; on any other column the set is
                // ignored.
                if (!(Column is ValueSourceChangeColumn))
                {
                    return;
                }
                // Update runs only when SetProperty reports a change, so setting the current
                // source again queues no work.
                if (SetProperty(ref columnValueSourceType, value, "ColumnValueSourceType"))
                {
                    // Redraws from the data held in the cell, so switching the source needs no new
                    // feed.
                    Update();
                }
            }
        }
        /// <summary>
        /// Parses the display text back to an integer; text that is empty or not an integer, such
        /// as "" or "1.5", reads as 0.
        /// </summary>
        public int IntValue
        {
            get
            {
                // A cell without a symbol is a placeholder and always reads as 0 and ignores
                // writes.
                if (string.IsNullOrEmpty(Symbol))
                {
                    return 0;
                }
                else
                {
                    int v;
                    // For example, Value "12" gives 12 and Value "-3" gives -3.
                    if (int.TryParse(Value, out v))
                    {
                        return v;
                    }
                    return 0;
                }
            }
            set
            {
                if (string.IsNullOrEmpty(Symbol))
                {
                    return;
                }
                // The comparison is on text, so setting 5 while Value is "5" raises no event and
                // no notification.
                if (Value == value.ToString())
                {
                    return;
                }
                // ValueChanged is raised only for simulated position columns, before Value is
                // replaced, so handlers see both the old and new text.
                if (columnValueSourceType == ColumnValueSourceTypeEnum.SimPosition)
                {
                    OnValueChanging(Value, value.ToString());
                }
                Value = value.ToString();
                RaisePropertyChanged("IntValue");
            }
        }

        private readonly ICommonLogs logger = OptionsMatrixModule.Logger;
        private OptionsMatrixViewModel objOptionsMatrixViewModel;

        /// <summary>
        /// The view model supplies the account dictionaries and account filter that the PnL and
        /// Position sums read.
        /// </summary>
        public QuoteCell(IColumn column, OptionsMatrixViewModel _OptionsMatrixViewModel)
        {
            this.objOptionsMatrixViewModel = _OptionsMatrixViewModel;
            Column = column;
            Column.ColumnValueSourceTypeChanged += ColumnDefine_ColumnValueSourceTypeChanged;
            Column.WidthChanged += Column_WidthChanged;
            Column.Removed += Column_Removed;
            this.columnValueSourceType = column.ColumnValueSourceType;
            // Copied once; a later change to the column's group is not carried over to this cell.
            ColumnSharedSizeGroup = column.ColumnSharedSizeGroup;
            // The starting text is written to _Value, not through the Value property.
            _Value = GetDefaultValue(columnValueSourceType);
        }

        /// <summary>
        /// Runs the base handling first, then ValueChanged; in this class it is called only from
        /// the IntValue setter.
        /// </summary>
        protected override void OnValueChanging(string oldValue, string newValue)
        {
            base.OnValueChanging(oldValue, newValue);
            if (ValueChanged != null)
            {
                ValueChanged.Invoke(this, oldValue, newValue);
            }
        }

        /// <summary>
        /// Width is read from the column rather than stored here, so the cell raises its own Width
        /// notification to make bindings read it again.
        /// </summary>
        private void Column_WidthChanged(IColumn column)
        {
            RaisePropertyChanged("Width");
        }

        private void Column_Removed(IColumn column)
        {
            if (Removed != null)
            {
                Removed.Invoke(this);
            }
        }

        /// <summary>
        /// Goes through the property setter, so on a column that is not a ValueSourceChangeColumn
        /// the source stays as it was, yet the position is still cleared.
        /// </summary>
        private void ColumnDefine_ColumnValueSourceTypeChanged(IColumn columnDefine)
        {
            // Position data is dropped after a switch, so PnL and Position are rebuilt by
            // UpdatePosition or a later feed.
            ColumnValueSourceType = columnDefine.ColumnValueSourceType;
            ClearPosition();
        }

        /// <summary>
        /// 更新数据
        /// </summary>
        public void Update(object obj)
        {
            // A null record, such as a stored field that was never set when Update() replays,
            // queues nothing.
            if (obj == null)
            {
                return;
            }

            // Processing runs on a thread-pool task, so property changes are raised off the UI
            // thread; tasks are chained so updates finish in call order.
            lock (updateLock)
            {
            // A continuation with default options runs even if the previous task faulted, so one
            // failing update does not stop the ones queued after it.
            updateTask = updateTask.ContinueWith(_ =>
            {
                // Dispatch is by runtime type; an object of any other type still queues a task,
                // which then does nothing.
                if (obj is QuoteData)
                {
                    DoUpdate(obj as QuoteData);
                }
                else if (obj is GreeksData)
                {
                    DoUpdate(obj as GreeksData);
                }
                else if (obj is SimPosition)
                {
                    DoUpdate(obj as SimPosition);
                }
                else if (obj is Position)
                {
                    DoUpdate(obj as Position);
                }
            }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Until this runs, the column's event lists hold references to this cell and keep calling
        /// its handlers.
        /// </summary>
        public virtual void Dispose()
        {
            Column.ColumnValueSourceTypeChanged -= ColumnDefine_ColumnValueSourceTypeChanged;
            Column.WidthChanged -= Column_WidthChanged;
            Column.Removed -= Column_Removed;
        }

        /// <summary>
        /// Reached only through Update(object), which never passes null.
        /// </summary>
        private void DoUpdate(SimPosition simPosition)
        {
            if (simPosition == null)
            {
                Value = GetDefaultValue(columnValueSourceType);
                ValueChange = DEFAULT_DISPLAY;
            }
            else
            {
                // Simulated positions are keyed with the page prefix, for example "Page1:" plus
                // the symbol.
                if (simPosition.Symbol != this.SimPositionPage + Symbol)
                {
                    return;
                }
                // The record is kept even when the column shows another source, so a later switch
                // to SimPosition can show it through Update().
                this.simPosition = simPosition;
                if (ColumnValueSourceType == ColumnValueSourceTypeEnum.SimPosition)
                {
                    // IntValue goes first so that ValueChanged fires; the Value assignment that
                    // follows is then a no-op.
                    IntValue = this.simPosition.Quantity;
                    Value = this.simPosition.Quantity.ToString();
                    ValueChange = DEFAULT_DISPLAY;
                }
            }
        }

        /// <summary>
        /// The match is on Symbol alone, with no page prefix and no underlying, unlike the other
        /// record kinds.
        /// </summary>
        private void DoUpdate(Position position)
        {
            if (position == null)
            {
                Value = GetDefaultValue(columnValueSourceType);
                return;
            }

            if (position.Symbol != this.Symbol)
            {
                return;
            }
            // From the record only Symbol is used below; the shown numbers come from the view
            // model totals.
            this.position = position;
            switch (ColumnValueSourceType)
            {
                case ColumnValueSourceTypeEnum.PnL:
                    string symbol = position.Symbol;
                    if (!string.IsNullOrEmpty(symbol))
                    {
                        decimal single_pl = 0;
                        // A copy of the keys lets the dictionary change during the loop without
                        // breaking the enumeration.
                        List<string> listaccs = objOptionsMatrixViewModel.dict_acc_pl.Keys.ToList();
                        foreach (string tacc in listaccs)
                        {
                            // An empty account filter means all accounts are included.
                            if (objOptionsMatrixViewModel.list_filter_account.Count == 0 || objOptionsMatrixViewModel.list_filter_account.Contains(tacc) )
                            {
                                if (objOptionsMatrixViewModel.dict_acc_pl[tacc].ContainsKey(symbol))
                                {
                                    // For example, account A holds 120.5 and account B holds -20.5
                                    // for this symbol; with an empty filter the total is 100 and
                                    // Value becomes "100", and with the filter holding only A it
                                    // becomes "120.5".
                                    single_pl += objOptionsMatrixViewModel.dict_acc_pl[tacc][symbol];
                                }
                            }
                        }



                        // A zero total shows blank rather than "0".
                        if (single_pl != 0)
                        {
                            Value = single_pl.ToString();
                        }
                        else
                        {
                            Value = "";
                        }
                        // ValueChange mirrors Value so the colour follows the sign of the total.
                        ValueChange = Value;

                    }
                    break;
                case ColumnValueSourceTypeEnum.Position:
                    // Switches this cell to buy and sell colours for good, even if the source
                    // changes later.
                    ValueChangeType = 1;
                    string symbol2 = position.Symbol;
                    if (!string.IsNullOrEmpty(symbol2))
                    {
                        int single_p = 0;
                        List<string> listaccs = objOptionsMatrixViewModel.dict_acc_position.Keys.ToList();
                        foreach (string tacc in listaccs)
                        {
                            if (objOptionsMatrixViewModel.list_filter_account.Count == 0 || objOptionsMatrixViewModel.list_filter_account.Contains(tacc))
                            {
                                if (objOptionsMatrixViewModel.dict_acc_position[tacc].ContainsKey(symbol2))
                                {
                                    // For example, A holds 3 and B holds -3: with an empty filter
                                    // the total is 0 and the cell shows blank, and with the filter
                                    // holding only B it shows "-3".
                                    single_p += objOptionsMatrixViewModel.dict_acc_position[tacc][symbol2];
                                }
                            }
                        }


                        if (single_p != 0)
                        {
                            Value = single_p.ToString();
                        }
                        else
                        {
                            Value = "";
                        }
                        ValueChange = Value;

                    }
                    break;
            }
        }

        /// <summary>
        /// Matches either the option symbol or the underlying future symbol.
        /// </summary>
        private void DoUpdate(GreeksData greeksData)
        {
            if (greeksData == null)
            {
                Value = GetDefaultValue(columnValueSourceType);
                return;
            }
            // Underlying future data is also accepted so that volatility and STD can be shown in
            // underlying rows.
            if (Symbol != greeksData.Symbol && UnderlyingF != greeksData.Symbol)
            {
                return;
            }
            // Data is stored after the symbol check, so a later Update() redraws only from data
            // that belongs to this cell.
            this.greeksData = greeksData;
            switch (ColumnValueSourceType)
            {
                // Checks the record's own symbol, so a future record reaching an option row takes
                // the first branch.
                case ColumnValueSourceTypeEnum.Impliedvolatility:
                    // Futures and ".mix" symbols show volatility only from "Volatility" records;
                    // other records leave the cell unchanged.
                    if (greeksData.Symbol.Contains(".F.") || greeksData.Symbol.Contains(".mix"))
                    {
                        if (greeksData.GreeksType == "Volatility")
                        {
                            Value = this.greeksData.VolatilityString;
                            ValueChange = this.greeksData.VolatilityChangeString;
                        }
                    }
                    else
                    {
                        Value = this.greeksData.ImpVolString;
                        ValueChange = this.greeksData.ImpVolChangeString;
                    }
                    break;
                case ColumnValueSourceTypeEnum.MIV:
                    Value = this.greeksData.MIVString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.BIV:
                    Value = this.greeksData.BIVString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.SIV:
                    Value = this.greeksData.SIVString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                // CIV and PIV both show CPIVString; which side a column holds is kept in step
                // across columns by DefaultColumn, not here.
                case ColumnValueSourceTypeEnum.CIV:
                    Value = this.greeksData.CPIVString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.PIV:
                    Value = this.greeksData.CPIVString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                // ValueChange takes the value itself, so the colour follows the sign of delta.
                case ColumnValueSourceTypeEnum.Delta:
                    Value = this.greeksData.DeltaString;
                    ValueChange = this.greeksData.DeltaString;
                    break;
                case ColumnValueSourceTypeEnum.Vega:
                    Value = this.greeksData.VegaString;
                    ValueChange = this.greeksData.VegaString;
                    break;
                case ColumnValueSourceTypeEnum.ExtrinsicValue:
                    Value = this.greeksData.ExtValString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.SettlementImpliedvolatility:
                    Value = this.greeksData.PreImpVolString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.ImpliedvolatilityChange:
                    Value = this.greeksData.ImpVolChangeString;
                    ValueChange = this.greeksData.ImpVolChangeString;
                    break;
                // The percentage is shown, but the colour follows the absolute change.
                case ColumnValueSourceTypeEnum.ImpliedvolatilityChangePercent:
                    Value = this.greeksData.ImpVolChangePercentString;
                    ValueChange = this.greeksData.ImpVolChangeString;
                    break;
                // Any record other than "Volatility" leaves the cell unchanged.
                case ColumnValueSourceTypeEnum.STD:
                    if (greeksData.GreeksType == "Volatility")
                    {
                        // Setting 0 shows the straddle in dollars; any other value shows the plain
                        // straddle.
                        if (Views.OptionsMatrixView.gobalSetting.ATMStraddleDisplayType == 0 )
                        {
                            Value = this.greeksData.StraddleDollarString;
                        }
                        else
                        {
                            Value = this.greeksData.StraddleString;
                        }
                        ValueChange = DEFAULT_DISPLAY;
                    }
                    break;
            }
        }

        /// <summary>
        /// Matches either the option symbol or the underlying symbol, so underlying rows take their
        /// prices from here.
        /// </summary>
        private void DoUpdate(QuoteData quoteData)
        {
            if (quoteData == null)
            {
                Value = GetDefaultValue(columnValueSourceType);
                return;
            }
            if (Symbol != quoteData.Symbol && Underlying != quoteData.Symbol)
            {
                return;
            }
            this.quoteData = quoteData;
            switch (ColumnValueSourceType)
            {
                case ColumnValueSourceTypeEnum.MidPrice:
                    Value = this.quoteData.MidPriceString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.Last:
                    Value = this.quoteData.TradingPriceString;
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                case ColumnValueSourceTypeEnum.TradedVolume:
                    // long.MinValue marks a missing volume and is shown as "-".
                    Value = this.quoteData.TradeVolume == long.MinValue ? "-" : this.quoteData.TradeVolume.ToString();
                    ValueChange = DEFAULT_DISPLAY;
                    break;
                // Unlike TradeVolume, no missing-value marker is checked, so the number is always
                // printed.
                case ColumnValueSourceTypeEnum.OpenInterest:
                    Value = this.quoteData.OpenInterest.ToString();
                    ValueChange = DEFAULT_DISPLAY;
                    break;
            }
        }

        /// <summary>
        /// Recomputes PnL and Position from the view model totals without a feed record, for
        /// example after the account filter changes.
        /// </summary>
        public void UpdatePosition()
        {
            // Repeats the sums of DoUpdate(Position) but keys on this.Symbol and needs no record;
            // it runs at once on the caller's thread, not through the update queue, and cells with
            // any other source are left as they are.
            switch (ColumnValueSourceType)
            {
                case ColumnValueSourceTypeEnum.PnL:
                    if (!string.IsNullOrEmpty(Symbol))
                    {
                        decimal single_pl = 0;
                        List<string> listaccs = objOptionsMatrixViewModel.dict_acc_pl.Keys.ToList();
                        foreach (string tacc in listaccs)
                        {
                            if (objOptionsMatrixViewModel.list_filter_account.Count == 0 || objOptionsMatrixViewModel.list_filter_account.Contains(tacc))
                            {
                                if (objOptionsMatrixViewModel.dict_acc_pl[tacc].ContainsKey(this.Symbol))
                                {
                                    single_pl += objOptionsMatrixViewModel.dict_acc_pl[tacc][this.Symbol];
                                }
                            }
                        }
                        if (single_pl != 0)
                        {
                            Value = single_pl.ToString();
                        }
                        else
                        {
                            Value = "";
                        }
                        ValueChange = Value;

                    }
                    break;
                case ColumnValueSourceTypeEnum.Position:
                    // As in DoUpdate(Position), this sets the colour mode for the cell
                    // permanently.
                    ValueChangeType = 1;
                    if (!string.IsNullOrEmpty(Symbol))
                    {

                        int single_p = 0;
                        List<string> listaccs = objOptionsMatrixViewModel.dict_acc_position.Keys.ToList();
                        foreach (string tacc in listaccs)
                        {
                            if (objOptionsMatrixViewModel.list_filter_account.Count == 0 || objOptionsMatrixViewModel.list_filter_account.Contains(tacc))
                            {
                                if (objOptionsMatrixViewModel.dict_acc_position[tacc].ContainsKey(this.Symbol))
                                {
                                    single_p += objOptionsMatrixViewModel.dict_acc_position[tacc][this.Symbol];
                                }
                            }
                        }

                        if (single_p != 0)
                        {
                            Value = single_p.ToString();
                        }
                        else
                        {
                            Value = "";
                        }
                        ValueChange = Value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Redraws from the stored data in a fixed order; each call queues a task, and the tasks
        /// run in call order.
        /// </summary>
        public void Update()
        {
            // The replays queue tasks in the order position, simulated position, quote, greeks,
            // after any updates still pending; records that are null queue nothing.
            Update(position);
            if (simPosition == null)
            {
                // This default is written at once on the calling thread, not through the queue, so
                // it can come before the queued position redraw runs.
                Value = GetDefaultValue(columnValueSourceType);
                ValueChange = DEFAULT_DISPLAY;
            }
            else
            {
                Update(simPosition);
            }
            Update(quoteData);
            Update(greeksData);
        }

        /// <summary>
        /// With every record dropped, a later Update() queues no redraw and only writes the
        /// simulated position default.
        /// </summary>
        public void CLearData()
        {
            simPosition = null;
            position = null;
            greeksData = null;
            quoteData = null;
            Value = GetDefaultValue(columnValueSourceType);
            ValueChange = DEFAULT_DISPLAY;
        }

        /// <summary>
        /// Simulated, quote and greeks records stay, and cells showing other sources keep their
        /// text.
        /// </summary>
        public void ClearPosition()
        {
            position = null;
            switch (ColumnValueSourceType)
            {
                case ColumnValueSourceTypeEnum.PnL:
                case ColumnValueSourceTypeEnum.Position:
                    Value = DEFAULT_DISPLAY;
                    break;
            }
        }

        /// <summary>
        /// Both branches give an empty string at present; the separate SimPosition branch keeps its
        /// own default.
        /// </summary>
        private static string GetDefaultValue(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            if (columnValueSourceType == ColumnValueSourceTypeEnum.SimPosition)
            {
                return string.Empty;
            }
            return DEFAULT_DISPLAY;
        }
    }
}
