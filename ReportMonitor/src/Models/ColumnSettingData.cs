/*
 * Holds a column's name and a checked flag as plain public fields.
 */
using ReportMonitor.ViewModels;
using i = I4Framework;
using Predefine = Predefine;

namespace ReportMonitor.Models
{
    class ColumnSettingData
    {
        public string Name;
        public bool Check;
    }

}
