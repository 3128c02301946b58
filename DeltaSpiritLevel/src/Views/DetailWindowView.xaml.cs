/*
 * Code-behind for a window that shows and edits the parent view's detail rows. The constructor
 * links this window's view model to the parent's view model and binds the grid straight to the
 * parent's detailDatas collection, so checking or deleting rows here changes the parent's data.
 * The close button and title bar come from the window template and are wired in OnApplyTemplate.
 * Delete removes checked rows from the collection and from the parent, then renumbers the rows
 * that remain.
 */
using DeltaSpiritLevel.ViewModels;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;

namespace DeltaSpiritLevel.Views
{
    /// <summary>
    /// DetailWindowView.xaml 的互動邏輯
    /// </summary>
    public partial class DetailWindowView : Window
    {
        /// <summary>
        /// Errors raised while hooking template parts are written to the module's shared log.
        /// </summary>
        private readonly ICommonLogs commonLogs = DeltaSpiritLevelModule.CommonLogs;
        DetailWindowViewModel viewModel;
        DeltaSpiritLevelView parent;
        public DetailWindowView(DeltaSpiritLevelView parent)
        {
            InitializeComponent();

            this.parent = parent;
            // The view model is whatever DataContext InitializeComponent left; if that is not a
            // DetailWindowViewModel the cast yields null and the next line throws.
            this.viewModel = this.DataContext as DetailWindowViewModel;
            this.viewModel.vm = parent.viewModel;
            // The grid shares the parent's collection rather than a copy, so removals in
            // btn_delete_Click appear in both windows.
            this.dataGrid.ItemsSource = parent.viewModel.detailDatas;

            // With the Dark extended-resource setting, the dark window style replaces the default
            // one.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark") {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }
        public override void OnApplyTemplate()
        {
            try
            {
                // The close button and title bar exist only in the custom template; a part that is
                // missing is simply not wired.
                if (this.GetTemplateChild("PART_Close") is Button partclose)
                {
                    partclose.Click += btn_close_Click;
                }
                if (this.GetTemplateChild("PART_TITLEBAR") is Border partTitlebar)
                {
                    partTitlebar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
                
            }
            catch (Exception ex)
            {
                commonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }    
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void SetData(List<OptionData> list_optionData, UnderlyingData underlyingData, DeltaSpiritLevelViewModel deltaSpiritLevelViewModel) {

        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<string> list_string = new List<string>();
                // Iterates a ToList snapshot because rows are removed from detailDatas inside the
                // loop, which would otherwise break the enumeration.
                foreach (var item in this.parent.viewModel.detailDatas.Cast<DetailData>().ToList())
                {
                    if (item.IsChecked)
                    {                        
                        list_string.Add(item.Symbol);
                        this.parent.viewModel.detailDatas.Remove(item);                        
                        this.parent.DeleteSelectProduct(item.Symbol);
                    }
                }
                
                // Renumbers the remaining rows so ID is their one-based position; for example,
                // after deleting the second of three rows, the former third row gets ID 2.
                foreach (DetailData data in this.parent.viewModel.detailDatas)
                {
                    data.ID = this.parent.viewModel.detailDatas.IndexOf(data) + 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 全選按鈕CheckBox事件，IsChecked=true，所有的選擇按鈕都被選中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (DetailData detailData in this.parent.viewModel.detailDatas)
                {
                    // A null (indeterminate) header state counts as unchecked and clears every
                    // row.
                    if (this.checkBox_all.IsChecked == true)
                    {
                        detailData.IsChecked = true;
                    }
                    else {
                        detailData.IsChecked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unticking All also clears the Buy, Sell and Underlying flags; ticking it leaves
                // them as they are.
                if (!viewModel.All)
                {
                    viewModel.Buy = false;
                    viewModel.Sell = false;
                    viewModel.Underlying = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
    }
}
