/*
 * Holds one symbol's row for a bindable grid: the symbol, its product display name, its symbol
 * name, an order quantity and the quantity increment. Each setter raises PropertyChanged through
 * Notify, and only when the value actually changes. The constructor copies Symbol and SymbolName
 * from a SymbolInfoBase and derives Product from the symbol with Util.GetProductShowName2. Symbols
 * starting with "TC.S" begin with quantity and increment of 100, and all others with 1. dataobj
 * refers back to the item itself, so a grid cell can bind to the whole row.
 */
using Prism.Commands;
using Puzzle.Predefine.Domains;
using System;
using System.ComponentModel;
using TCoreAPI;

namespace SymbolPicker.DataStruct
{
    public class StrategyItem : INotifyPropertyChanged
    {
        private string _Symbol;
        private string _Product;
        private string _ProductName;

        private object _dataobj;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when no handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }   // END

        public StrategyItem(SymbolInfoBase symbolInfo)
        {
            _dataobj = this;
            _Symbol = symbolInfo.Symbol;
            // Product is computed once here from the symbol text, so a later change to Symbol does
            // not recompute it.
            _Product = Util.GetProductShowName2(_Symbol);
            _ProductName = symbolInfo.SymbolName;

            // The field initializers have already set both values to 1 before this body runs, so
            // only this prefix overrides them.
            if (_Symbol.StartsWith("TC.S"))
            {
                _Qty = 100;
                _QtyIncrement = 100;
            }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value)
                    return;
                _Product = value;
                Notify("Product");
            }
        }

        public string ProductName
        {
            get { return _ProductName; }
            set
            {
                if (_ProductName == value)
                    return;
                _ProductName = value;
                Notify("ProductName");
            }
        }

        private int _Qty = 1;
        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (_Qty == value)
                    return;
                _Qty = value;
                // A zero quantity is replaced by the current increment, so 0 with an increment of
                // 100 becomes 100. Negative values pass unchanged, and Qty is still announced
                // either way.
                if (_Qty == 0)
                {
                    _Qty = QtyIncrement;
                }
                Notify("Qty");
            }
        }

        private int _QtyIncrement = 1;
        /// <summary>
        /// 交易量增量
        /// </summary>
        public int QtyIncrement
        {
            get { return _QtyIncrement; }
            set
            {
                if (_QtyIncrement == value)
                    return;
                // Changing the increment leaves an existing Qty as it is.
                _QtyIncrement = value;
                Notify("QtyIncrement");
            }
        }

        /// <summary>
        /// 通过dataobj获取自已，为了在datagrid绑定时提供对应的value使用  UI Test
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value;}
        }   // END

        /// <summary>
        /// fixed for datagrid UI Test
        /// </summary>
        public string RowTitle
        {
            // Always reads as empty and discards writes.
            get { return ""; }
            set { }
        }
    }
}
