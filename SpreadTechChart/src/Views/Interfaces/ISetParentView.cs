/*
 * Exposes a settable Control-typed ParentView together with a SetParentView method taking a
 * Control.
 */
using System.Windows;
using System.Windows.Controls;

namespace SpreadTechChart.Views.Interfaces
{
    /// <summary>
    /// 設定串連到母檢視父類
    /// </summary>
    interface ISetParentView
    {
        Control ParentView { get; set; }

        void SetParentView(Control control);
    }
}
