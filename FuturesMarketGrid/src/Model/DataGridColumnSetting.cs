/*
 * Presents one DataGrid column's width, display index and visibility as bindable properties that
 * read from and write straight to the column, raising PropertyChanged only when a write actually
 * changes the value. The constructor records the column's current state as the defaults for
 * RestoreDefault and subscribes to the grid's ColumnReordered event, which Dispose removes.
 * DataGridColumnSave is the plain record stored per column.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prism.Mvvm;

namespace FuturesMarketGrid.Model
{
    internal class DataGridColumnSetting : BindableBase, IDisposable
    {
        private readonly DataGridColumn dataGridColumn;
        private readonly DataGrid dataGrid;
        public string Header => dataGridColumn.Header.ToString();

        public double DefaultWidth { get; private set; }
        public int DefaultDisplayIndex { get; private set; }

        public bool DefaultIsShow { get; private set; }

        /// <summary>
        /// NaN stands for Auto width. An Auto column reads as NaN, and writing NaN to a 120-pixel
        /// column switches it to Auto. Writing 80 sets a fixed 80-pixel width unless the displayed
        /// width is already 80.
        /// </summary>
        public double Width
        {
            get => dataGridColumn.Width.IsAuto ? double.NaN : dataGridColumn.Width.DisplayValue;
            set
            {
                if (double.IsNaN(value))
                {
                    if (!dataGridColumn.Width.IsAuto)
                    {
                        dataGridColumn.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
                        RaisePropertyChanged(nameof(Width));
                    }
                }
                else if (dataGridColumn.Width.DisplayValue != value)
                {
                    dataGridColumn.Width = new DataGridLength(value);
                    RaisePropertyChanged(nameof(Width));
                }
            }
        }

        public int DisplayIndex
        {
            get => dataGridColumn.DisplayIndex;
            set
            {
                if (dataGridColumn.DisplayIndex != value)
                {
                    dataGridColumn.DisplayIndex = value;
                    RaisePropertyChanged(nameof(DisplayIndex));
                }
            }
        }

        public bool IsShow
        {
            // Only Visible counts as shown. A Hidden column reads false, and writing false to it
            // changes nothing.
            get => dataGridColumn.Visibility == Visibility.Visible;
            set
            {
                if(value)
                {
                    if(dataGridColumn.Visibility != Visibility.Visible)
                    {
                        dataGridColumn.Visibility = Visibility.Visible;
                        RaisePropertyChanged(nameof(IsShow));
                    }
                }
                else
                {
                    if (dataGridColumn.Visibility == Visibility.Visible)
                    {
                        // The column is set to Collapsed rather than Hidden, so it gives up its
                        // space in the layout.
                        dataGridColumn.Visibility = Visibility.Collapsed;
                        RaisePropertyChanged(nameof(IsShow));
                    }
                }
            }
        }

        public DataGridColumnSetting(DataGrid dataGrid, DataGridColumn dataGridColumn)
        {
            this.dataGrid = dataGrid;
            this.dataGrid.ColumnReordered += DataGrid_ColumnReordered;
            this.dataGridColumn = dataGridColumn;
            DefaultDisplayIndex = this.dataGridColumn.DisplayIndex;
            DefaultIsShow = this.dataGridColumn.Visibility == Visibility.Visible;
            // Auto width is stored as NaN, the same value the Width getter returns, so
            // RestoreDefault can pass it back unchanged.
            DefaultWidth = this.dataGridColumn.Width.IsAuto ? double.NaN : this.dataGridColumn.Width.DisplayValue;
        }

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // A user drag changes the column directly, not through the DisplayIndex setter, so
            // bindings would not hear of the new index without this handler.
            if (e.Column == dataGridColumn) RaisePropertyChanged(nameof(DisplayIndex));
        }

        public void RestoreDefault()
        {
            DisplayIndex = DefaultDisplayIndex;
            IsShow = DefaultIsShow;
            Width = DefaultWidth;
        }

        public void Dispose()
        {
            dataGrid.ColumnReordered -= DataGrid_ColumnReordered;
        }

        public void Update(DataGridColumnSave dataGridColumnSave)
        {
            // A null record is ignored.
            if(dataGridColumnSave != null)
            {
                DisplayIndex = dataGridColumnSave.DisplayIndex;
                IsShow = dataGridColumnSave.IsShow;
                Width = dataGridColumnSave.Width;
            }
        }
    }
    /// <summary>
    /// Plain record that Save writes as JSON. DefaultDisplayIndex identifies the column when Apply
    /// runs, and Width may be NaN for Auto.
    /// </summary>
    public class DataGridColumnSave
    {
        public int DefaultDisplayIndex { get; set; }
        public int DisplayIndex { get; set; }

        public bool IsShow { get; set; }

        public double Width { get; set; }
    }
}
