/*
 * Provides a borderless settings window whose view model is created by XAML and filled by the
 * constructor from the class type code, the key, the usable months, the usable sub-greeks and an
 * underlying map. Closing and dragging are wired to named parts of the window template when it is
 * applied, instead of relying on standard window chrome.
 */
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VolCurveManager.ViewModels;
using VolCurveManager.Utilities;
using Puzzle.Interfaces.Infrastructure;

namespace VolCurveManager.Views
{
	/// <summary>
	/// Interaction logic for SettingWindow.xaml
	/// </summary>
	public partial class SettingWindow : Window
    {
        #region Private Members

        /// <summary>
        /// Commonservice 共用Log
        /// </summary>
        private ICommonLogs m_objCommonLogs = VolCurveManagerModule.m_objCommonLogs;
        private SettingWindowViewModel objViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// 新增選單
        /// </summary>
        /// <param name="strClassTypeCode">ClassTypeCode</param>
        /// <param name="iUniKey">UniKey</param>
        /// <param name="arrMonth">可用月份</param>
        /// <param name="arrSubGreeks">可用一代隱波</param>
        /// <param name="mapUnderlyingF"></param>
        public SettingWindow(string strClassTypeCode, int iUniKey, List<string> arrMonth, List<string> arrSubGreeks, Dictionary<string, string> mapUnderlyingF)
		{
			InitializeComponent();
            // The view model comes from the XAML DataContext and must receive its data before the
            // window is shown, because the constructor is the only place the arguments are passed
            // on.
            objViewModel = this.DataContext as SettingWindowViewModel;
            objViewModel.Initial(strClassTypeCode, iUniKey, arrMonth, arrSubGreeks, mapUnderlyingF);
        }



		#endregion

		#region Private Function

		/// <summary>
		/// 設定按鈕
		/// </summary>
		public override void OnApplyTemplate()
        {
            // The parts are looked up by name in the applied template. A template lacking either
            // name leaves that behaviour unwired rather than failing.
            Button closeButton = GetTemplateChild("PART_Close") as Button;
            Border titleBar = GetTemplateChild("PART_TITLEBAR") as Border;

            if (closeButton != null)
            {
                closeButton.Click += objBtnClose_Click;
            }
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += objBorder_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// 關閉按鈕
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 按住移動
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button stays down on the custom title bar.
            this.DragMove();
        }

        #endregion
    }
}
