/*
 * Dialog that lets the user choose which indicators to export and where to save the Excel file.
 * The constructor shows one checkbox per indicator that is present in the list passed in. The
 * export handler opens a save dialog, and the caller then reads DialogResult and OutputPath after
 * ShowDialog returns. The window style supplies its own close button and title bar, which
 * OnApplyTemplate hooks up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using SpreadTechChart.Enums;

namespace SpreadTechChart.Views
{
    /// <summary>
    /// ExportDataSelectorView.xaml 的互動邏輯
    /// </summary>
    public partial class ExportDataSelectorView : Window
    {
        /// <summary>
        /// Full path chosen in the save dialog. It stays unset unless the user confirms that
        /// dialog.
        /// </summary>
        public string OutputPath { get; set; }

        /// <summary>
        /// Visibility and the check state both come from the same Contains test. A present
        /// indicator therefore starts visible and checked, and an absent one starts hidden and
        /// unchecked. An empty list hides every box.
        /// </summary>
        public ExportDataSelectorView(List<IndicatorType> indicatorTypes)
        {
            this.InitializeComponent();
            this.CB_ATM_IV.Visibility = indicatorTypes.Contains(IndicatorType.ATM_IV) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_BOLL.Visibility = indicatorTypes.Contains(IndicatorType.BOLL) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_DMI.Visibility = indicatorTypes.Contains(IndicatorType.DMI) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_EMA.Visibility = indicatorTypes.Contains(IndicatorType.EMA) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_MACD.Visibility = indicatorTypes.Contains(IndicatorType.MACD) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_OI_PC_Ratio.Visibility = indicatorTypes.Contains(IndicatorType.OI_PC_Ratio) ? Visibility.Visible : Visibility.Collapsed;
            // The candlestick box CB_K is driven by IndicatorType.Price, and CB_Volume below it by
            // IndicatorType.VOL.
            this.CB_K.Visibility = indicatorTypes.Contains(IndicatorType.Price) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_RSI.Visibility = indicatorTypes.Contains(IndicatorType.RSI) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_SKD.Visibility = indicatorTypes.Contains(IndicatorType.SKD) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_SMA.Visibility = indicatorTypes.Contains(IndicatorType.SMA) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_Volume.Visibility = indicatorTypes.Contains(IndicatorType.VOL) ? Visibility.Visible : Visibility.Collapsed;
            this.CB_Volume_PC_Ratio.Visibility = indicatorTypes.Contains(IndicatorType.Volume_PC_Ratio) ? Visibility.Visible : Visibility.Collapsed;

            this.CB_ATM_IV.IsChecked = indicatorTypes.Contains(IndicatorType.ATM_IV);
            this.CB_BOLL.IsChecked = indicatorTypes.Contains(IndicatorType.BOLL);
            this.CB_DMI.IsChecked = indicatorTypes.Contains(IndicatorType.DMI);
            this.CB_EMA.IsChecked = indicatorTypes.Contains(IndicatorType.EMA);
            this.CB_MACD.IsChecked = indicatorTypes.Contains(IndicatorType.MACD);
            this.CB_OI_PC_Ratio.IsChecked = indicatorTypes.Contains(IndicatorType.OI_PC_Ratio);
            this.CB_K.IsChecked = indicatorTypes.Contains(IndicatorType.Price);
            this.CB_RSI.IsChecked = indicatorTypes.Contains(IndicatorType.RSI);
            this.CB_SKD.IsChecked = indicatorTypes.Contains(IndicatorType.SKD);
            this.CB_SMA.IsChecked = indicatorTypes.Contains(IndicatorType.SMA);
            this.CB_Volume.IsChecked = indicatorTypes.Contains(IndicatorType.VOL);
            this.CB_Volume_PC_Ratio.IsChecked = indicatorTypes.Contains(IndicatorType.Volume_PC_Ratio);
        }

        /// <summary>
        /// Looks up the close button and title bar by their part names in the window template, and
        /// skips either one if the template does not provide it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (this.GetTemplateChild("PART_Close") is Button button)
                button.Click += this.objBtnClose_Click;
            if (this.GetTemplateChild("PART_TITLEBAR") is Border titlebar)
                titlebar.MouseLeftButtonDown += this.objBorder_MouseLeftButtonDown;
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the custom title bar move the window, because the template replaces
            // the standard frame.
            this.DragMove();
        }

        private void OnExportDataToFile(object sender, RoutedEventArgs e)
        {
            // The default file name is the localized app name plus a yyyy-MM-dd HHmmss timestamp,
            // so exports made at different seconds get different names.
            var excelFileName = SpreadTechChartModule.LanguageSupport.GetString("SpreadTechChart.AppName");

            var save_file_dialog = new SaveFileDialog();
            excelFileName = $"{excelFileName} {DateTime.Now:yyyy-MM-dd HHmmss}";
            save_file_dialog.FileName = excelFileName;
            save_file_dialog.Filter = "Excel(*.xlsx)|*.xlsx";
            // ShowDialog returns bool?, so comparing with true treats both cancel (false) and null
            // as no choice.
            if (save_file_dialog.ShowDialog() == true)
            {
                this.DialogResult = true;
                this.OutputPath = save_file_dialog.FileName;
            }
            // If the save dialog is cancelled, the window closes without setting DialogResult, so
            // the caller's ShowDialog returns false and OutputPath stays unset.
            this.Close();
        }
    }
}
