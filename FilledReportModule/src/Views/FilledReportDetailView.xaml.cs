using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace FilledReportModule.Views
{
    /// <summary>
    /// The fills list inside FilledReportView (x:Name fillreportDetail); its data context is the
    /// FilledReportDetailViewModel, which fills dataGrid through sync (the UI thread's context,
    /// taken when the view is created) and reaches the outer view through parent. Its context menu
    /// opens the ColumnSettingWindow, whose choices come back on the message group
    /// "FilledReportModule_ChangeColumnShowHide" + this view's hash code.
    /// </summary>
    public partial class FilledReportDetailView : UserControl
    {
        public FilledReportView parent;
        public SynchronizationContext sync;

        public FilledReportDetailView()
        {
            sync = SynchronizationContext.Current;
            InitializeComponent();
            Func.RegisterMessage(this, "FilledReportModule_ChangeColumnShowHide" + this.GetHashCode().ToString(), false);
        }

        private void ColumnSetting_Click(object sender, RoutedEventArgs e)
        {
            new ColumnSettingWindow(this, dataGrid).ShowDialog();
        }

        /// <summary>
        /// Shows or hides each column whose header is listed in the column window's choices.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            var colDatas = MsgData as ObservableCollection<ColumnData>;
            if (colDatas == null || Group.ToString() != "FilledReportModule_ChangeColumnShowHide" + this.GetHashCode().ToString())
                return;
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                ColumnData data = colDatas.FirstOrDefault(d => column.Header != null && d.Name == column.Header.ToString());
                if (data != null)
                    column.Visibility = data.Check ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
