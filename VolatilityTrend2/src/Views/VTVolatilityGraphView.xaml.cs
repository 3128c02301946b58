/*
 * Code-behind for the volatility chart view. It passes initialization, settings, scrolling,
 * resizing and interval changes to the view model read from DataContext. The view model also gets
 * a callback that reports the chart list's actual size. Initial loads the saved theme before
 * initializing the view model, and the first layout with a nonzero size tells the view model the
 * chart is ready. Wheel events scroll a ScrollViewer horizontally one line at a time, and the
 * palette button opens Window1.
 */
using Puzzle.Predefine.Domains;
using System.Windows.Controls;
using System.Windows;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;
using System.Windows.Input;
using System;
using VolatilityTrend2.Converters;
using VolatilityTrend2.Enums;
using Exception = System.Exception;
using TCoreAPI;

namespace VolatilityTrend2.Views
{
    /// <summary>
    /// VTVolatilityGraphView.xaml 的互動邏輯
    /// </summary>
    public partial class VTVolatilityGraphView : UserControl
    {
        private readonly VTVolatilityGraphViewModel m_objViewModel;

        public VTVolatilityGraphView()
        {
            InitializeComponent();

            // Read from the DataContext that InitializeComponent sets.
            m_objViewModel = DataContext as VTVolatilityGraphViewModel;

            // Lets the view model ask for the chart list size on demand. The handler marshals to
            // the UI thread, so the request may come from any thread.
            m_objViewModel.OnGetControllerSize += OnGetControllerSize;

            m_objViewModel.InitalThemeColorMenu();

            // Uses the shared XAML resource instance, so interval changes made through the
            // converter reach this view and then the view model.
            var intervalConverter = FindResource("IntervalConverter") as IntervalConverter;
            intervalConverter.OnIntervalChanged += OnIntervalChanged;
            // The palette button is shown only when the module flag is set.
            Btn_ThemePalette.Visibility = VolatilityTrend2Module.ShowColorPaletteBtn ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// initial
        /// </summary>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            // A missing entry defaults to "Dark", and text that does not parse also falls back to
            // Dark.
            if (!Enum.TryParse(Util.ReadString("VolatilityTrend2", "ThemeColorType", ThemeColor.Dark.ToString(), GlobalDefine.USER_SETTING_PATH), out ThemeColor themeColor))
                themeColor = ThemeColor.Dark;
            // The theme is set before Initial so that the view model initializes with it.
            m_objViewModel.ThemeColor = themeColor;
            m_objViewModel.Initial(objInfo, iUniKey);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            m_objViewModel?.Dispose();
        }

        /// <summary>
        /// 設定初始化
        /// </summary>
        /// <param name="objSetting"></param>
        public void SetSetting(Newtonsoft.Json.Linq.JObject objSetting, ClassTypeInfo objInfo, int iUniKey)
        {
            m_objViewModel.SetSetting(objSetting, objInfo, iUniKey);
        }

        /// <summary>
        /// 取得設定
        /// </summary>
        /// <returns></returns>
        public Newtonsoft.Json.Linq.JObject GetSetting()
        {
            return m_objViewModel?.GetSetting() ?? new Newtonsoft.Json.Linq.JObject();
        }

        /// <summary>
        /// 取得目前window大小
        /// </summary>
        /// <returns></returns>
        private Size OnGetControllerSize()
        {
            Size daSize = new Size();

            // Invoke is synchronous, so the captured size is filled in before the method returns.
            // On the UI thread it simply runs inline.
            this.Dispatcher.Invoke(() =>
            {
                daSize.Width = m_objChartList.ActualWidth;
                daSize.Height = m_objChartList.ActualHeight;
            });

            return daSize;
        }

        /// <summary>
        /// 畫面有移動mwndow大小時，等圖表正式畫完後call
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Either dimension being positive is enough. The handler detaches itself first so the
            // view model is told only once.
            if (m_objChartList.ActualHeight > 0 || m_objChartList.ActualWidth > 0)
            {
                m_objChartList.LayoutUpdated -= OnLayoutUpdated;

                m_objViewModel.OnSciChartInitialized();
            }
        }

        /// <summary>
        /// 表格移動
        /// </summary>
        private void Chart_OnScrolling()
        {
            m_objViewModel.OnChartScrolling();
        }

        /// <summary>
        /// 表格移動結束
        /// </summary>
        private void Chart_OnScrolled()
        {
            m_objViewModel.OnChartScrolled();
        }

        /// <summary>
        /// 尺寸改變
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Passes the chart list's size, read the same way as the callback, rather than the
            // control's new size from e.
            m_objViewModel.OnChartSizeChanged(OnGetControllerSize());
        }

        /// <summary>
        /// changge interval color
        /// </summary>
        /// <param name="iInterval"></param>
        /// <param name="enumIntervalType"></param>
        private void OnIntervalChanged(int iInterval, IntervalType enumIntervalType)
        {
            // The statistics label joins the interval number and the enum name with a hyphen.
            m_objViewModel.SendStatisticsData($"{iInterval}-{enumIntervalType}");
            m_objViewModel.OnIntervalChanged(iInterval, enumIntervalType);
        }

        /// <summary>
        /// 圖表位置設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartPositionSetting_Click(object sender, RoutedEventArgs e)
        {
            // Modal: this blocks until the dialog closes, and the dialog works on the same view
            // model.
            var wndChartPositionSetting = new ChartPositionSettingView(m_objViewModel);
            wndChartPositionSetting.ShowDialog();
        }

        /// <summary>
        /// ScrollViewer滾輪事件
        /// 滾輪向上前進，向下後退
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            // Wheel-down (negative Delta) moves right and wheel-up moves left, one line per event
            // however large Delta is.
            if (e.Delta < 0)
            {
                scrollViewer.LineRight();
            }
            else
            {
                scrollViewer.LineLeft();
            }
            // Handled stops the default vertical scrolling.
            e.Handled = true;
        }

        //調色盤按鈕可以打開調色盤視窗
        private void Btn_ThemePalette_Click(object sender, RoutedEventArgs e)
        {
            // Modeless, so each click opens another window.
            var wndColor = new Window1();
            wndColor.Show();
        }

    }
}
