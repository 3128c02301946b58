/*
 * Holds the identity of one variety page (display name, code, exchange code and month list) along
 * with the graph, product-info and view objects it is tied to. Initial copies those values from a
 * ClassTypeInfo, stores the page key, and then logs the call with a prefix built from the code,
 * key and class name.
 */
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Utilities;
using VolatilityTrend2.Views;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Puzzle.Predefine.Domains;

namespace VolatilityTrend2.ViewModels
{
    /// <summary>
    /// ViewModel 
    /// </summary>
    public class VolatilityTrend2ViewModel : BindableBase
    {
        /// <summary>
        /// 頁面的編號，拿來辨識頁面用
        /// </summary>
        public int UniKey { get; set; }

        public string VarietyName { get; set; } = "";
        public string VarietyNameCode { get; set; } = "";
        public string Exchange { get; set; } = "";

        public List<string> MonthList { get; set; }

        public VTVolatilityGraphViewModel GraphViewModel { get; set; }

        public VTProductInfoViewModel ProductInfoViewModel { get; set; }

        public VolatilityTrend2View View { get; set; }

        public VolatilityTrend2ViewModel() { }


        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            MonthList = objInfo.MonthList;
            VarietyNameCode = objInfo.Code;
            VarietyName = objInfo.Name;
            Exchange = objInfo.ExchangeInfo.Code;

            UniKey = iUniKey;

            WriteLog();
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            // CallerMemberName supplies the calling method, so the log line from Initial reads
            // "[code-key][VolatilityTrend2ViewModel]Initial() ".
            VolatilityTrend2Module.WriteLog($"[{VarietyNameCode}-{UniKey}][{nameof(VolatilityTrend2ViewModel)}]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
