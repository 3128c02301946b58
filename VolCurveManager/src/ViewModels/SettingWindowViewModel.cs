/*
 * Keeps one product's per-month pricing-model choice and turns each changed choice into an
 * extended greek subscription. Initial must run first: it sets the product code and widget key
 * that form every setting key and log prefix, and loads each month's stored flag into Months.
 * Save, bound through SaveCommand, writes only the months whose flag changed and, for each one
 * that has a mapped future, sends a Sub or Unsub request.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using VolCurveManager.Utilities;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// The settings dialog of the product grid: per option month, whether its greeks use the custom
    /// pricing model. Saved as "PricingModel_{code}_{month}" ("1" custom, "0" default) in the
    /// VolCurveManager section of UserSetting.ini, which ProductInfoViewModel reads; a changed month
    /// is subscribed to (or unsubscribed from) the extended greek calculation of its future.
    /// </summary>
    public class SettingWindowViewModel : BindableBase
    {
        /// <summary>One month of the dialog.</summary>
        public class MonthPricingModel : BindableBase
        {
            private bool m_bIsCustom;
            public string Month { get; set; }
            public bool IsCustom { get => m_bIsCustom; set => SetProperty(ref m_bIsCustom, value); }
            /// <summary>
            /// The flag as last read or written; Save compares against it, so toggling a month and
            /// toggling it back writes nothing.
            /// </summary>
            internal bool SavedIsCustom { get; set; }
        }

        private string m_strClassTypeCode = "";
        private int m_iUniKey;
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();

        public SettingWindowViewModel()
        {
            SaveCommand = new RelayCommand(Save);
        }

        public ObservableCollection<MonthPricingModel> Months { get; } = new ObservableCollection<MonthPricingModel>();

        /// <summary>The greeks symbols the grid subscribes to, shown for reference.</summary>
        public List<string> SubGreeks { get; private set; } = new List<string>();

        public ICommand SaveCommand { get; }

        public void Initial(string strClassTypeCode, int iUniKey, List<string> arrMonth, List<string> arrSubGreeks, Dictionary<string, string> mapUnderlyingF)
        {
            m_strClassTypeCode = strClassTypeCode;
            m_iUniKey = iUniKey;
            // Null arguments become empty collections, so Save's lookup and the month loop below
            // never meet null.
            m_mapUnderlyingF = mapUnderlyingF ?? new Dictionary<string, string>();
            SubGreeks = arrSubGreeks ?? new List<string>();

            Months.Clear();
            foreach (string strMonth in arrMonth ?? new List<string>())
            {
                // Any stored text other than "0" counts as custom, and a missing key reads as the
                // default "0", meaning not custom.
                bool bIsCustom = TCoreAPI.Util.ReadString("VolCurveManager", PricingModelKey(strMonth), "0", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024) != "0";
                Months.Add(new MonthPricingModel { Month = strMonth, IsCustom = bIsCustom, SavedIsCustom = bIsCustom });
            }
            WriteLog("Month:" + string.Join(",", arrMonth ?? new List<string>()));
        }

        private void Save()
        {
            foreach (MonthPricingModel objMonth in Months)
            {
                // Skipping unchanged months means a second Save sends no duplicate Sub or Unsub
                // request.
                if (objMonth.IsCustom == objMonth.SavedIsCustom) continue;

                TCoreAPI.Util.WriteString("VolCurveManager", PricingModelKey(objMonth.Month), objMonth.IsCustom ? "1" : "0", GlobalDefine.USER_SETTING_PATH, "utf-8");
                // Saving first marks the month unchanged for the next Save, even if no request
                // follows.
                objMonth.SavedIsCustom = objMonth.IsCustom;

                // A month without an underlying future in the map keeps its saved flag, but no
                // request is sent.
                if (m_mapUnderlyingF.TryGetValue(objMonth.Month, out string strUnderlyingF))
                {
                    // For a month set to custom with future F, this gives
                    // {"RequestFunc":"Extend","Sub":F}, and for one set back to default it gives
                    // "Unsub" instead of "Sub".
                    JObject objJson = new JObject { ["RequestFunc"] = "Extend", [objMonth.IsCustom ? "Sub" : "Unsub"] = strUnderlyingF };
                    VolCurveManagerModule.m_objGreekServices?.SetCustomGreekSetting(objJson.ToString(Newtonsoft.Json.Formatting.None));
                }
                WriteLog($"Month:{objMonth.Month}, IsCustom:{objMonth.IsCustom}");
            }
        }

        private string PricingModelKey(string strMonth)
        {
            // For example, code "ABC" and month "202505" give "PricingModel_ABC_202505".
            return "PricingModel_" + m_strClassTypeCode + "_" + strMonth;
        }

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog($"[{m_strClassTypeCode}-{m_iUniKey}][SettingWindowViewModel]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
