/*
 * Two separate helpers live here: static lookups that walk from a WPF DataGrid cell or any element
 * inside a grid back to its cell, row index or owning grid, and a bindable model holding the order
 * panel's displayed Greek values and order parameters. Every setter in the model returns early on
 * an equal value, so PropertyChanged is raised only on a real change. The quantity setter is the
 * one member that reaches back into the main control: after notifying, it asks the main control to
 * recompute order cost and then order Greeks.
 */
using Puzzle.Predefine.Domains;
using System;
using System.ComponentModel;
using Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using OptionSheets.Views;

namespace OptionSheets
{
    public static class DataGridHelper
    {
        /// <summary>
        /// Resolves the visual cell for a row and column pair. The column's generated content
        /// element sits directly inside the DataGridCell, so its Parent is cast to that type.
        /// Returns null for an invalid cell info, or when the column yields no content, which in
        /// WPF happens when the row has no realized container.
        /// </summary>
        public static DataGridCell GetCell(DataGridCellInfo dataGridCellInfo)
        {
            if (!dataGridCellInfo.IsValid)
                return null;



            var cellContent = dataGridCellInfo.Column.GetCellContent(dataGridCellInfo.Item);
            if (cellContent != null)
            {
                var cell = (DataGridCell)cellContent.Parent;
                return cell;
            }
            return null;
        }

        /// <summary>
        /// Finds the DataGridRow that encloses the cell and returns that row's index among the
        /// grid's items.
        /// </summary>
        public static int GetRowIndex(DataGridCell dataGridCell)
        {
            return DataGridRow.GetRowContainingElement(dataGridCell).GetIndex();
        }


        /// <summary>
        /// Walks up the visual tree one parent per recursive call until that parent is a DataGrid.
        /// If the root is reached first, it throws NullReferenceException instead of returning
        /// null. Callers must therefore pass an element that lives inside a grid.
        /// </summary>
        public static DataGrid GetDataGridFromChild(DependencyObject dataGridPart)
        {
            if (VisualTreeHelper.GetParent(dataGridPart) == null)
                throw new NullReferenceException("Control is null.");


            if (VisualTreeHelper.GetParent(dataGridPart) is DataGrid)
            {
                return (DataGrid)VisualTreeHelper.GetParent(dataGridPart);
            }

            else
            {
                return GetDataGridFromChild(VisualTreeHelper.GetParent(dataGridPart));
            }

        }

    }

    /// <summary>
    /// Text Greeks start as "-", so a bound view shows a dash until something assigns a value.
    /// </summary>
    public class MyGreeksData : INotifyPropertyChanged
    {
        /// <summary>
        /// Copied from the UserControl1 given to the constructor. The OrderQty setter checks it for
        /// null before recalculating.
        /// </summary>
        MainControl mainControl;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed in must match the property name exactly, or bindings on that property
        /// will not refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        string _Report_Buy_Delta = "-"; //報價 Delta Buy
        public string Report_Buy_Delta { get { return _Report_Buy_Delta; }
            set
            {
                // An equal value returns here, so repeated assignments raise no event; every
                // setter below follows the same pattern.
                if (_Report_Buy_Delta == value) return;
                _Report_Buy_Delta = value;
                this.Notify("Report_Buy_Delta");

            }
        }
        string _Report_Buy_Vega = "-"; //報價 Vega Buy
        public string Report_Buy_Vega
        {
            get { return _Report_Buy_Vega; }
            set
            {
                if (_Report_Buy_Vega == value) return;
                _Report_Buy_Vega = value;
                this.Notify("Report_Buy_Vega");

            }
        }

        string _Report_Sell_Delta = "-"; //報價 Delta Sell
        public string Report_Sell_Delta
        {
            get { return _Report_Sell_Delta; }
            set
            {
                if (_Report_Sell_Delta == value) return;
                _Report_Sell_Delta = value;
                this.Notify("Report_Sell_Delta");

            }
        }
        string _Report_Sell_Vega = "-"; //報價 Vega Sell
        public string Report_Sell_Vega
        {
            get { return _Report_Sell_Vega; }
            set
            {
                if (_Report_Sell_Vega == value) return;
                _Report_Sell_Vega = value;
                this.Notify("Report_Sell_Vega");

            }
        }



        string _Order_Buy_Delta = "-"; //委託 Delta Buy
        public string Order_Buy_Delta
        {
            get { return _Order_Buy_Delta; }
            set
            {
                if (_Order_Buy_Delta == value) return;
                _Order_Buy_Delta = value;
                this.Notify("Order_Buy_Delta");

            }
        }
        string _Order_Buy_Vega = "-"; //委託 Vega Buy
        public string Order_Buy_Vega
        {
            get { return _Order_Buy_Vega; }
            set
            {
                if (_Order_Buy_Vega == value) return;
                _Order_Buy_Vega = value;
                this.Notify("Order_Buy_Vega");

            }
        }

        string _Order_Sell_Delta = "-"; //委託 Delta Sell
        public string Order_Sell_Delta
        {
            get { return _Order_Sell_Delta; }
            set
            {
                if (_Order_Sell_Delta == value) return;
                _Order_Sell_Delta = value;
                this.Notify("Order_Sell_Delta");

            }
        }
        string _Order_Sell_Vega = "-"; //委託 Vega Sell
        public string Order_Sell_Vega
        {
            get { return _Order_Sell_Vega; }
            set
            {
                if (_Order_Sell_Vega == value) return;
                _Order_Sell_Vega = value;
                this.Notify("Order_Sell_Vega");

            }
        }


        string _Order_Cost = "-"; //委託成本(權利金)
        public string Order_Cost
        {
            get { return _Order_Cost; }
            set
            {
                if (_Order_Cost == value) return;
                _Order_Cost = value;
                this.Notify("Order_Cost");

            }
        }

        /// <summary>
        /// Starts at 1, so a fresh panel has a quantity of one.
        /// </summary>
        int _OrderQty = 1;
        /// <summary>
        /// 數量
        /// </summary>
        public int OrderQty { get { return _OrderQty; }
            set
            {
                if (_OrderQty == value) return;
                _OrderQty = value;
                this.Notify("OrderQty");

                // Recalculation runs after the notification, cost first and then Greeks. It is
                // skipped when the model has no main control.
                if (mainControl != null)
                {
                    mainControl.CalcOrderCost();
                    mainControl.CalcOrderGreeks();
                }
            }
        }
        int _Chase = 0;
        /// <summary>
        /// 追價
        /// </summary>
        public int Chase
        {
            get { return _Chase; }
            set
            {
                if (_Chase == value) return;
                _Chase = value;
                this.Notify("Chase");

            }
        }
        /// <summary>
        /// Decimal counterpart of Chase. The two are stored separately and neither setter changes
        /// the other.
        /// </summary>
        decimal _Chase_d = 0;
        /// <summary>
        /// 追價 - 小數
        /// </summary>
        public decimal Chase_d
        {
            get { return _Chase_d; }
            set
            {
                if (_Chase_d == value) return;
                _Chase_d = value;
                this.Notify("Chase_d");

            }
        }
        int _ChaseType = 0;
        /// <summary>
        /// 追價類型
        /// </summary>
        public int ChaseType
        {
            get { return _ChaseType; }
            set
            {
                if (_ChaseType == value) return;
                _ChaseType = value;
                this.Notify("ChaseType");

            }
        }
        bool _EnableSliced = false;
        /// <summary>
        /// 啟用揭露
        /// </summary>
        public bool EnableSliced
        {
            get { return _EnableSliced; }
            set
            {
                if (_EnableSliced == value) return;
                _EnableSliced = value;
                this.Notify("EnableSliced");

            }
        }
        /// <summary>
        /// Also starts at 1, but unlike OrderQty, changing it triggers no recalculation.
        /// </summary>
        int _DiscloseQty = 1;
        /// <summary>
        /// 顯示量
        /// </summary>
        public int DiscloseQty
        {
            get { return _DiscloseQty; }
            set
            {
                if (_DiscloseQty == value) return;
                _DiscloseQty = value;
                this.Notify("DiscloseQty");

            }
        }
        int _DiscloseType = 0;
        /// <summary>
        /// 揭露類型
        /// </summary>
        public int DiscloseType
        {
            get { return _DiscloseType; }
            set
            {
                if (_DiscloseType == value) return;
                _DiscloseType = value;
                this.Notify("DiscloseType");

            }
        }


        /// <summary>
        /// Only uc1's MainControl is kept, not uc1 itself, so uc1 must be non-null here.
        /// </summary>
        public MyGreeksData(UserControl1 uc1)
        {
            this.mainControl = uc1.MainControl;

        }
    }
}
