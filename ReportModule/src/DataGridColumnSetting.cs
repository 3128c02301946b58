/*
 * Wraps one DataGrid column as a bindable settings object whose properties read and write the
 * column directly and raise change notifications only when a value actually changes. The
 * constructor records the column's starting layout for RestoreDefault and subscribes to the grid's
 * reorder event, which Dispose detaches again. Update applies a saved layout on the grid's
 * dispatcher thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Prism.Mvvm;

namespace ReportModule
{
    class DataGridColumnSetting : BindableBase, IDisposable
    {
        private readonly DataGridColumn dataGridColumn;
        private readonly DataGrid dataGrid;
        public string Header => dataGridColumn.Header.ToString();
        public double DefaultWidth { get; private set; }
        public int DefaultDisplayIndex { get; private set; }
        public bool DefaultIsShow { get; private set; }


        /// <summary>
        /// A width of double.NaN stands for auto sizing, and any other value is a fixed width, so a
        /// NaN read here and later set again puts the column back to Auto.
        /// </summary>
        public double Width
        {
            get
            {
                if (dataGridColumn.Width.IsAuto)
                    return double.NaN;
                else
                    return dataGridColumn.Width.DisplayValue;
            }
            set
            {
                if (double.IsNaN(value))
                {
                    if (!dataGridColumn.Width.IsAuto)
                    {
                        dataGridColumn.Width = new DataGridLength(0, DataGridLengthUnitType.Auto);
                        RaisePropertyChanged();
                    }
                }
                else
                {
                    // Comparing with DisplayValue skips columns already at that width, so setting
                    // 120 on a column showing 120 changes nothing and raises no notification.
                    if (!dataGridColumn.Width.DisplayValue.Equals(value))
                    {
                        dataGridColumn.Width = new DataGridLength(value);
                        RaisePropertyChanged();
                    }
                }
            }
        }

        public int DisplayIndex
        {
            get
            {
                return dataGridColumn.DisplayIndex;
            }
            set
            {
                if (dataGridColumn.DisplayIndex != value)
                {
                    dataGridColumn.DisplayIndex = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsShow
        {
            get
            {
                return dataGridColumn.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    if (dataGridColumn.Visibility != Visibility.Visible)
                    {
                        dataGridColumn.Visibility = Visibility.Visible;
                        RaisePropertyChanged();
                    }
                }
                else
                {
                    // Hiding uses Hidden rather than Collapsed, and a column in any non-Visible
                    // state already counts as hidden and is left unchanged.
                    if (dataGridColumn.Visibility == Visibility.Visible)
                    {
                        dataGridColumn.Visibility = Visibility.Hidden;
                        RaisePropertyChanged();
                    }
                }
            }
        }

        public DataGridColumnSetting(DataGrid dataGrid, DataGridColumn dataGridColumn)
        {
            this.dataGrid = dataGrid;
            // The grid holds a reference to this object through this handler until Dispose removes
            // it.
            this.dataGrid.ColumnReordered += DataGrid_ColumnReordered;
            this.dataGridColumn = dataGridColumn;

            // The defaults are captured once here, so they reflect the column's layout at
            // construction rather than any later change.
            DefaultDisplayIndex = this.dataGridColumn.DisplayIndex;
            DefaultIsShow = this.dataGridColumn.Visibility == Visibility.Visible;
            DefaultWidth = this.dataGridColumn.Width.IsAuto ? double.NaN : this.dataGridColumn.Width.DisplayValue;
        }

        private void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // The grid raises this for whichever column was dragged, and a user drag never passes
            // through the DisplayIndex setter, so this is how bindings learn of it.
            if (e.Column == dataGridColumn)
            {
                RaisePropertyChanged("DisplayIndex");
            }
        }

        public void RestoreDefault()
        {
            // Each setter skips unchanged values, so restoring an untouched column raises no
            // notifications.
            this.DisplayIndex = this.DefaultDisplayIndex;
            this.IsShow = this.DefaultIsShow;
            this.Width = this.DefaultWidth;
        }

        public void Dispose()
        {
            this.dataGrid.ColumnReordered -= DataGrid_ColumnReordered;
        }

        public void Update(DataGridColumnSave dataGridColumnSave)
        {
            // Invoke runs the assignments on the grid's UI thread, which owns the column, and
            // blocks the caller until they finish.
            dataGrid.Dispatcher.Invoke(() =>
            {
                this.DisplayIndex = dataGridColumnSave.DisplayIndex;
                this.IsShow = dataGridColumnSave.IsShow;
                this.Width = dataGridColumnSave.Width;
            });
        }
    }
}
