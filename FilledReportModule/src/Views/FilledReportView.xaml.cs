/*
 * Hosts the fill-report detail and summary parts, wiring each to its view model at construction
 * and linking the view to an event channel. Messages on that channel are filtered by channel id.
 * Account-filter messages push a new account list into the detail view model and run its filter
 * update only when the list text has changed. The items source of orderfill_List serves as the
 * collection of visible order ids handed to the detail view model. Dispose unsubscribes from the
 * channel and disposes all three view models.
 */
namespace FilledReportModule.Views
{
    using FilledReportModule.ViewModels;
    using I4Framework;
    using Puzzle.Predefine;
    using Puzzle.Predefine.Interfaces;
    using Predefine.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Utilities;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Enum;
    using static I4Framework.Define;
    using System.Collections.ObjectModel;

    /// <summary>
    /// FilledReportView.xaml 的交互逻辑
    /// </summary>
    public partial class FilledReportView : UserControl, IMasterWidget, IChannelObject, IDisposable
    {
        #region 新增数据集可见订单编号绑定属性
        /// <summary>
        /// Registered without a change callback, so setting this property from a binding runs no
        /// code in this class.
        /// </summary>
        public static readonly DependencyProperty VisibleOrderIDsProperty =
                DependencyProperty.Register("VisibleOrderIDs", typeof(ObservableCollection<string>), typeof(FilledReportView));

        /// <summary>
        /// 可见订单编号绑定属性
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> VisibleOrderIDs
        {
            get
            {
                return (ObservableCollection<string>)GetValue(VisibleOrderIDsProperty);
            }
            set
            {
                SetValue(VisibleOrderIDsProperty, value);
            }
        }
        #endregion

        private IMdiWindow _mdiWindow;
        /// <summary>
        /// 使用的Channel編號
        /// </summary>
        private Guid channel = Guid.Empty;
        FilledReportViewModel _viewModel;
        public FilledReportDetailViewModel _detailViewModel;
        public FilledReportSummaryViewModel _summaryViewModel;
        public IEventPlatform PositionTrackerEventPlatform;
        private IEventPlatform eventPlatform;
        private IEventPlatform eventPlatformFilterAccount;
        /// <summary>
        /// The last account list joined with spaces, which FilterAccount compares against to skip
        /// repeated lists.
        /// </summary>
        private string m_obj;
        public FilledReportView()
        {
            InitializeComponent();

            this.Loaded += FilledReportView_Loaded;
            // Both parts get their back-references before either view model's service is set.
            fillreportDetail.parent = this;
            _viewModel = this.DataContext as FilledReportViewModel;
            _detailViewModel = fillreportDetail.DataContext as FilledReportDetailViewModel;
            _detailViewModel.view = fillreportDetail;
            // The summary is joined before the detail queries, as the detail hands it the same
            // snapshot (FilledReportDetailViewModel.OnQueryCompleted).
            _summaryViewModel = new FilledReportSummaryViewModel { view = fillreportSummary };
            _summaryViewModel.SetService();
            _detailViewModel.SetService();

            // The field initialiser leaves channel as Guid.Empty, so the constructor always tries
            // to join a channel through TryGetChannel.
            if (this.channel == Guid.Empty)
            {
                SetChannelId(this.TryGetChannel());
            }
        }


        private void FilledReportView_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.orderfill_List.ItemsSource != null)
            {
                ObservableCollection<string> Source = this.orderfill_List.ItemsSource as ObservableCollection<string>;
                // Removing before adding keeps a single handler even if Loaded fires more than
                // once.
                Source.CollectionChanged -= Source_CollectionChanged;
                Source.CollectionChanged += Source_CollectionChanged;
            }
        }
        /// <summary>
        /// ItemsSource 里是切换上下两个控件显示 通过这个来切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Source_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            FilledReportDetailViewModel viewmodel = fillreportDetail.DataContext as FilledReportDetailViewModel;
            if (viewmodel != null)
            {
                // The first change hands the collection itself to the view model. Later changes
                // only ask the view model to react to the new contents.
                if (viewmodel.VisibleIds == null)
                {
                    viewmodel.VisibleIds = this.orderfill_List.ItemsSource as ObservableCollection<string>;//视图首次加载
                }
                else
                {
                    viewmodel.OnVisibleIdChanged();//切换视图
                }
            }
        }
        public void Dispose()
        {
            // Unsubscribing first stops channel messages from reaching view models while they are
            // disposed.
            if (this.eventPlatform != null) this.eventPlatform.Unsubscribe(OnEventPlatformMessage);
            _viewModel.Dispose();
            _detailViewModel.Dispose();
            _summaryViewModel.Dispose();
        }

        public string GetSettingString()
        {
            return System.String.Empty;
        }

        public void SetSettingString(string setting)
        {
            if (string.IsNullOrEmpty(setting)) return;
        }

        /// <summary>
        /// 取得使用中的Channel編號
        /// </summary>
        /// <returns></returns>
        public Guid GetChannelId()
        {
            return this.channel;
        }

        /// <summary>
        /// 設定/切換Channel編號,串起組件連線信道
        /// 此方法被主介面調用
        /// </summary>
        /// <param name="channel"></param>
        public void SetChannelId(Guid channel)
        {
            try
            {
                this.channel = channel;
                // Dropping the handler from the old platform before fetching the new one leaves
                // this view subscribed to the current channel only.
                if (this.eventPlatform != null) this.eventPlatform.Unsubscribe(OnEventPlatformMessage);

                this.eventPlatform = FilledReportModuleClass.EventPlatform.FetchEventPlatform(this.channel.ToString());
                this.eventPlatform.Subscribe(OnEventPlatformMessage);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void OnEventPlatformMessage(object obj)
        {
            try
            {
                var o = obj as EventPlatformArgs;

                // Messages that are not EventPlatformArgs, or that carry another channel's Guid,
                // are ignored. Of the rest, only the account-filter kind is acted on.
                if (o == null || o.Guid != this.GetChannelId()) return;

                switch (o.EventPlatformChannel)
                {
                    case EventPlatformChannelEnum.EventPlatformChannel_FilterAccount:
                        this.FilterAccount(obj);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        void FilterAccount(object obj)
        {
            try
            {
                var o = obj as EventPlatformArgs;
                if (o == null) return;
                var account = o.Args as List<string>;
                if (account != null)
                {
                    // Example: ["A","B"] is joined to "A B". Receiving the same list again matches
                    // m_obj and does nothing.
                    if (this.m_obj == null || this.m_obj != string.Join(" ", account)) //只有内容发生变化的时候赋值
                    {
                        this.m_obj = string.Join(" ", account);
                        // The count is read before the list is replaced. A change from empty to
                        // empty can then skip FilterUpdate, while emptying a non-empty filter
                        // still runs it.
                        var previousCount = this._detailViewModel.FilterAccount.Count;
                        this._detailViewModel.FilterAccount = account.ToList();
                        Func.SystemLogger(LogStatus.Trace, "[FilterAccount] [" + this.GetHashCode().ToString() + "] " + this._detailViewModel.FilterAccount.Count.ToString());
                        if (previousCount == 0 && this._detailViewModel.FilterAccount.Count == 0) return;
                        this._detailViewModel.FilterUpdate();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定MdiWindow
        /// </summary>
        /// <param name="mdiWindow"></param>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this._mdiWindow = mdiWindow;
        }

        /// <summary>
        /// 取得MdiWindow
        /// </summary>
        /// <returns></returns>
        public IMdiWindow MdiWindow
        {
            get
            {
                return this._mdiWindow;
            }
        }
    }
}
