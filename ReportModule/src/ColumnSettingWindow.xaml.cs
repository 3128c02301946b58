using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using ReportModule.Views;

namespace ReportModule
{
    /// <summary>
    /// Column chooser of the order report (context menu "Column Setting"). It lists the grid's
    /// headed columns with a check box each; a click sends the message group
    /// "ReportModule_ChangeColumnShowHide" + the view's hash code, on which ReportView applies
    /// colDatas to its columns (ModifyColumnSetting, saved to UserSetting.ini) and has every report
    /// panel restore the saved setting.
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        public ReportView parent;
        private DataGrid UDataGrid;
        /// <summary>
        /// Static: ReportView.ModifyColumnSetting reads it by class name.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        public ColumnSettingWindow(ReportView p, DataGrid datagrid)
        {
            InitializeComponent();
            this.parent = p;
            this.UDataGrid = datagrid;
            this.myDataGrid.ItemsSource = colDatas;
            this.IsVisibleChanged += (s, e) =>
            {
                if (this.Visibility == Visibility.Visible)
                    SetColumnSetting();
            };
        }

        /// <summary>
        /// Rebuilds the list from the grid in display order: shown columns first, then hidden ones.
        /// Columns without a header are left out.
        /// </summary>
        public void SetColumnSetting()
        {
            try
            {
                var columns = UDataGrid.Columns
                    .Where(c => c.Header != null && !string.IsNullOrEmpty(c.Header.ToString()))
                    .OrderBy(c => c.DisplayIndex)
                    .ToList();
                colDatas.Clear();
                foreach (var c in columns.Where(c => c.Visibility == Visibility.Visible))
                    colDatas.Add(new ColumnData(c.Header.ToString(), true));
                foreach (var c in columns.Where(c => c.Visibility != Visibility.Visible))
                    colDatas.Add(new ColumnData(c.Header.ToString(), false));
                UpdateAllCheckedStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A click that would leave no column checked is undone, so one column always stays shown.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!colDatas.Any(d => d.Check))
                (sender as CheckBox).IsChecked = true;
            SendColumnShowHide();
            UpdateAllCheckedStatus();
        }

        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            bool on = (sender as CheckBox).IsChecked == true;
            foreach (ColumnData data in colDatas)
                data.Check = on;
            SendColumnShowHide();
        }

        private void SendColumnShowHide()
        {
            if (parent != null)
                Func.SendMessage(this, Define.MessageType.Notify, colDatas, "ReportModule_ChangeColumnShowHide" + parent.GetHashCode().ToString());
        }

        private void UpdateAllCheckedStatus()
        {
            if (colDatas.All(d => d.Check))
                checkBox_all.IsChecked = true;
            else if (colDatas.All(d => !d.Check))
                checkBox_all.IsChecked = false;
            else
                checkBox_all.IsChecked = null;
        }
    }

    /// <summary>
    /// One row of the column chooser: a column header and whether it is shown.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Check;

        public event PropertyChangedEventHandler PropertyChanged;

        public ColumnData(string name, bool check)
        {
            Name = name;
            _Check = check;
        }

        public string Name { get; }

        public bool Check
        {
            get { return _Check; }
            set
            {
                if (_Check == value)
                    return;
                _Check = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Check"));
            }
        }
    }
}
