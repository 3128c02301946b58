/*
 * Dialog for choosing which indicators to export. It relies on each child of cbList being a
 * CheckBox named cb_<IndicatorType>. The constructor shows and checks only the boxes whose type is
 * in the given list. Each click re-evaluates whether the export button is enabled. When the user
 * confirms the save dialog, OutputPath and DialogResult are set, and the caller can read the
 * chosen types through GetExportIndicatorType.
 */
using NPOI.XSSF.UserModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TechChart.Enums;
using Microsoft.Win32;
using System.Collections.Generic;
using NPOI.SS.UserModel;
using System;

namespace TechChart.Views
{
    /// <summary>
    /// ExportDataSelectorView.xaml 的交互逻辑
    /// </summary>
    public partial class ExportDataSelectorView
    {
        /// <summary>
        /// Stays null unless the user confirms the save dialog.
        /// </summary>
        public string OutputPath { get; set; }
        public ExportDataSelectorView(List<IndicatorType> indicatorTypes)
        {
            InitializeComponent();
            // The explicit cast in foreach requires every child of cbList to be a CheckBox,
            // otherwise an InvalidCastException is thrown.
            foreach (CheckBox cb in cbList.Children)
            {
                cb.Click += ExportDataSelectorView_Click;
                //the name pattern is cb_<IndicatorType>, take the part after the first "_"
                int underLineIndex = cb.Name.IndexOf('_');
                // For a box named "cb_X", IndexOf gives 2 and the substring is "X". With no
                // underscore, IndexOf gives -1 and the whole name is used.
                var indicatorTypeString = cb.Name.Substring(underLineIndex + 1);
                if (Enum.TryParse<IndicatorType>(indicatorTypeString, out IndicatorType indicatorType))
                {
                    cb.Visibility = indicatorTypes.Contains(indicatorType) ? Visibility.Visible : Visibility.Collapsed;
                    // A shown box starts checked and a hidden one unchecked. btnExport is not
                    // updated here, so its first state comes from the XAML.
                    cb.IsChecked = indicatorTypes.Contains(indicatorType);
                }
                else
                {
                    //Default setting
                    cb.Visibility = Visibility.Collapsed;
                    cb.IsChecked = false;
                }
            }
        }

        private void ExportDataSelectorView_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox cb in cbList.Children)
            {
                // IsChecked is a nullable bool, and comparing with true excludes the indeterminate
                // null state.
                if (cb.Visibility == Visibility.Visible && cb.IsChecked == true)
                {
                    btnExport.IsEnabled = true;
                    return;
                }
            }
            // Reached only when no visible box is checked.
            btnExport.IsEnabled = false;
        }

        public List<IndicatorType> GetExportIndicatorType()
        {
            List<IndicatorType> exportIndicatorType = new List<IndicatorType>();
            foreach (CheckBox cb in cbList.Children)
            {
                //the name pattern is cb_<IndicatorType>, take the part after the first "_"
                int underLineIndex = cb.Name.IndexOf('_');
                var indicatorTypeString = cb.Name.Substring(underLineIndex + 1);
                // Short-circuit evaluation means TryParse runs only for visible, checked boxes.
                // The result follows the order of cbList's children.
                if (cb.Visibility == Visibility.Visible && cb.IsChecked == true
                    && Enum.TryParse<IndicatorType>(indicatorTypeString, out IndicatorType indicatorType))
                {
                    exportIndicatorType.Add(indicatorType);
                }
            }
            return exportIndicatorType;
        }

        /// <summary>
        /// The template parts may be missing, in which case the null checks leave that part
        /// unwired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var btnClose = GetTemplateChild("PART_Close") as Button;
            var objBorder = GetTemplateChild("PART_TITLEBAR") as Border;
            if (btnClose != null)
            {
                btnClose.Click += new RoutedEventHandler(objBtnClose_Click);
            }
            if (objBorder != null)
            {
                objBorder.MouseLeftButtonDown += new MouseButtonEventHandler(objBorder_MouseLeftButtonDown);
            }
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which is true inside a MouseLeftButtonDown
            // handler.
            DragMove();
        }

        private void OnExportDataToFile(object sender, RoutedEventArgs e)
        {
            var stringLocalizer = TechChartModule.LanguageSupport;
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            var dialog_appName = stringLocalizer.GetString("TechChart.AppName");
            // The default name is the localized app name, then a yyyy-MM-dd date, then the time as
            // HHmmss without separators.
            saveFileDialog.FileName = string.Format("{0} {1:yyyy-MM-dd HHmmss}",
                dialog_appName, DateTime.Now);
            saveFileDialog.Filter = "Excel(*.xlsx)|*.xlsx";
            if (saveFileDialog.ShowDialog() == true)
            {
                // If the user cancels, DialogResult is never set, so ShowDialog returns false to
                // the caller.
                DialogResult = true;
                OutputPath = saveFileDialog.FileName;
            }
            Close();
        }
    }
}
