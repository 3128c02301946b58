/*
 * Provides a toolbar whose view model comes from the XAML DataContext and is filled with months
 * for one class type through Initial. User settings pass through unchanged, and log lines are
 * prefixed with the class code and key stored by Initial.
 */
using Puzzle.Predefine.Domains;
using System;
using System.Windows;
using System.Windows.Controls;
using VolCurveManager.ViewModels;
using VolCurveManager.Utilities;
using System.Runtime.CompilerServices;

namespace VolCurveManager.Views
{
    public partial class VCMToolbarView : UserControl
    {
        #region Private Members

        /// <summary>
        /// ViewModel
        /// </summary>
        private VCMToolbarViewModel m_objViewModel;

        /// <summary>
        /// m_iUniKey
        /// </summary>
        private int m_iUniKey;

        #endregion

        #region Public Members

        /// <summary>
        /// m_strVarietyNameCode
        /// </summary>
        private String m_strVarietyNameCode = "";

        #endregion

        #region Constructor

        public VCMToolbarView()
        {
            InitializeComponent();
            // The as-cast gives null if the XAML DataContext is not a VCMToolbarViewModel.
            m_objViewModel = this.DataContext as VCMToolbarViewModel;
        }

        #endregion

        #region Private Function

        private void CB_OptionMonth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection change resets the option-month combo box to its first entry, so that
            // entry stays shown. Once the index is already 0, the assignment causes no further
            // change.
            CB_OptionMonth.SelectedIndex = 0;
        }

        /// <summary>
        /// 初始化 ClassTypeInfo UniKey
        /// </summary>
        /// <param name="objInfo"></param>
        /// <param name="iUniKey"></param>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            // The code and key are stored before WriteLog, so this first log line already carries
            // the "[code-key]" prefix. With no message, the line reads just the prefix and
            // "Initial()".
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            WriteLog();
            m_objViewModel.InitialMonth(objInfo, iUniKey);
        }

        /// <summary>
        /// 設定User Setting
        /// </summary>
        /// <returns></returns>
        public void SetSetting(DataObject objSetting)
        {
            m_objViewModel.SetSetting(objSetting);
        }

        /// <summary>
        /// 取得User Setting
        /// </summary>
        /// <returns></returns>
        public DataObject GetSetting()
        {
            return m_objViewModel.GetSetting();
        }

        /// <summary>
        /// 寫入VolCurveManager Widgets Log
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        /// <param name="strCallerName"></param>
        private void WriteLog(String strMsg = "", bool bIsException = false, [CallerMemberName] String strCallerName = "")
        {
            // The caller's member name is filled in by the compiler attribute, so each log line
            // names the method that wrote it.
            VolCurveManagerModule.WriteLog($@"[{m_strVarietyNameCode}-{m_iUniKey}][{this.GetType().Name}]" + $@"{strCallerName}() {strMsg}", bIsException);
        }

       
        #endregion
    }
}
