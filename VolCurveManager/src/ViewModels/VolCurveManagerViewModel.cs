/*
 * Keeps the product variety, exchange, month list and instance key handed in by the host, and tags
 * this view model's log lines with the variety code and that key. Initial must run before the
 * fields hold real values.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// ViewModel 負責管理傳進來的參數
    /// </summary>
    public class VolCurveManagerViewModel : BindableBase
    {
        /// <summary>
        /// These start as empty strings and 0, so a log written before Initial shows the prefix
        /// "[-0]".
        /// </summary>
        public string VarietyName { get; set; } = "";
        public string VarietyNameCode { get; set; } = "";
        public string Exchange { get; set; } = "";
        public int UniKey { get; set; }
        /// <summary>
        /// This holds the caller's list itself, not a copy.
        /// </summary>
        public List<string> MonthList { get; set; }

        public VolCurveManagerViewModel() { }

        /// <summary>
        /// 初始化參數
        /// </summary>
        /// <param name="objInfo">商品小節資訊</param>
        /// <param name="iUniKey">UniKey</param>
        public void Initial(Puzzle.Predefine.Domains.ClassTypeInfo objInfo, int iUniKey)
        {
            MonthList = objInfo.MonthList;
            VarietyNameCode = objInfo.Code;
            VarietyName = objInfo.Name;
            // objInfo and its ExchangeInfo must be non-null, otherwise this throws before UniKey
            // is set.
            Exchange = objInfo.ExchangeInfo.Code;
            UniKey = iUniKey;
            // The log is written after the fields are assigned, so the prefix carries the new code
            // and key.
            WriteLog();
        }

        /// <summary>
        /// 輸出 Log
        /// </summary>
        /// <param name="strMsg">檔案內容</param>
        /// <param name="bIsException">是否為例外錯誤</param>
        /// <param name="strCallerName">Caller名稱</param>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            // CallerMemberName fills in the calling method. For example, the call from Initial
            // with code "ABC" and key 3 logs "[ABC-3][VolCurveManagerViewModel]Initial() ".
            VolCurveManagerModule.WriteLog(string.Format("[{0}-{1}][VolCurveManagerViewModel]{2}() {3}",
                                                         VarietyNameCode,
                                                         UniKey,
                                                         strCallerName,
                                                         strMsg),
                                                         bIsException);
        }
    }
}
