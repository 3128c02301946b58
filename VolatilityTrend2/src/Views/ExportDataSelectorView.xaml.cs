/*
 * Dialog that asks where to export the graph's data. The export handler shows a save dialog for an
 * .xlsx file. On confirmation it stores the chosen path in OutputPath and sets DialogResult to
 * true. The caller reads OutputPath after ShowDialog returns true. GraphViewModel is kept for
 * binding, since the window is its own DataContext.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VolatilityTrend2.Utilities;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Views
{
    public partial class ExportDataSelectorView : Window
    {
        public VTVolatilityGraphViewModel GraphViewModel { get; set; }
        public string OutputPath { get; set; }
        private readonly Puzzle.Predefine.Interfaces.Culture.ILanguageSupport m_objLanguageSupport = VolatilityTrend2Module.m_objLanguageSupport;
        public ExportDataSelectorView(VTVolatilityGraphViewModel graphViewModel)
        {
            this.InitializeComponent();
            this.GraphViewModel = graphViewModel;
            this.DataContext = this;
        }

        public override void OnApplyTemplate()
        {
            var btnClose = (this.GetTemplateChild("PART_Close") as Button);
            var border = (this.GetTemplateChild("PART_TITLEBAR") as Border);
            if (btnClose != null)
            {
                btnClose.Click += this.objBtnClose_Click;
            }

            if (border != null)
            {
                border.MouseLeftButtonDown += this.objBorder_MouseLeftButtonDown;
            }
        }
        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        private void OnExportDataToFile(object sender, RoutedEventArgs e)
        {
            var saveFIleDialog = new Microsoft.Win32.SaveFileDialog();
            // The default name is the localized app name without its last character, followed by a
            // yyyy-MM-dd HHmmss timestamp of the current time.
            string fileName = m_objLanguageSupport.GetString("VolatilityTrend2.AppName");
            fileName = fileName.Remove(fileName.Length - 1);
            saveFIleDialog.FileName = $"{fileName} {DateTime.Now:yyyy-MM-dd HHmmss}";
            saveFIleDialog.Filter = "Excel(*.xlsx)|*.xlsx";
            if (saveFIleDialog.ShowDialog() == true)
            {
                DialogResult = true;
                OutputPath = saveFIleDialog.FileName;
            }
            // If the save dialog is cancelled, DialogResult stays unset and OutputPath is
            // unchanged, so ShowDialog reports false.
            Close();
        }
    }
}
