/*
 * Holds the ATM-volatility pane's saved options and passes them back out unchanged through a
 * DataObject. Initial only records the product code and key that prefix the log lines, and Dispose
 * only logs.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Domains;
using VolCurveManager.Models;

namespace VolCurveManager.Views
{
    /// <summary>
    /// The ATM-volatility pane of the widget. Its chart code is absent; the view keeps the
    /// pane's settings (hidden lines, chart setting, period, percentage and one-day modes) so the
    /// widget's layout saves and restores them unchanged.
    /// </summary>
    public partial class ATMVolatilityGraphView : UserControl
    {
        /// <summary>
        /// ChartPeriod starts at 1 and keeps that value until a saved period parses.
        /// </summary>
        private readonly ATMVolatilityGraph m_objModel = new ATMVolatilityGraph { ChartPeriod = 1 };
        private string m_strHideLine = "";
        private string m_strChartSetting = "";
        private string m_strVarietyNameCode = "";
        private int m_iUniKey;

        public ATMVolatilityGraphView()
        {
            InitializeComponent();
        }

        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;
            WriteLog();
        }

        public DataObject GetSetting()
        {
            DataObject objSetting = new DataObject();
            objSetting.SetData("HideLine", m_strHideLine);
            objSetting.SetData("ChartSetting", m_strChartSetting);
            // Stored as int and bool. SetSetting reads them back through ToString and parses them,
            // so values saved either as typed objects or as text both load.
            objSetting.SetData("ChartPeriod", m_objModel.ChartPeriod);
            objSetting.SetData("IsPercentageMode", m_objModel.IsPercentageMode);
            objSetting.SetData("IsOneDayMode", m_objModel.IsOneDayMode);
            return objSetting;
        }

        public void SetSetting(DataObject objSetting)
        {
            // A missing key gives an empty string rather than null.
            m_strHideLine = objSetting.GetData("HideLine")?.ToString() ?? "";
            m_strChartSetting = objSetting.GetData("ChartSetting")?.ToString() ?? "";
            // A failed parse keeps the current value: a saved "abc" leaves ChartPeriod at 1 on a
            // fresh view.
            if (int.TryParse(objSetting.GetData("ChartPeriod")?.ToString(), out int iPeriod))
                m_objModel.ChartPeriod = iPeriod;
            if (bool.TryParse(objSetting.GetData("IsPercentageMode")?.ToString(), out bool bIsPercentageMode))
                m_objModel.IsPercentageMode = bIsPercentageMode;
            if (bool.TryParse(objSetting.GetData("IsOneDayMode")?.ToString(), out bool bIsOneDayMode))
                m_objModel.IsOneDayMode = bIsOneDayMode;
        }

        public void Dispose(bool bIsWidgetClose)
        {
            // Nothing is released; the flag is only logged.
            WriteLog($"IsWidgetClose:{bIsWidgetClose}");
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            // GetType().Name gives the runtime type name, so a subclass logs under its own name.
            VolCurveManagerModule.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][{GetType().Name}]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
