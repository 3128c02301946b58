/*
 * Holds the settings of one implied-volatility smile line (expiry, option type, price type, curve
 * time, colour) and keeps a text Key that identifies and displays it. Changing expiry, option
 * type, price type or curve time rebuilds Key from localized labels. Choosing an expiry found in
 * the begin-date map moves MinTime, which can push CurveTime forward. Colour edits on the brush
 * are relayed as ColorChanged. The line round-trips through JSON, but MinTime and MaxTime are not
 * stored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OptionSkew.Enums;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace OptionSkew.ViewModels
{
    public class SmileLineInfo : BindableBase
    {
        #region Fields
        public string Key;

        private readonly string _varietyName;
        private Dictionary<string, DateTime> _beginDateByDisplayMonthMap = null;
        #endregion

        #region Properities
        public SolidColorBrush Color
        {
            // The old brush is unhooked before the swap so its later edits no longer raise
            // ColorChanged for this line.
            get => _color;
            set
            {
                if (_color != null)
                {
                    _color.Changed -= Color_Changed;
                }
                SetProperty(ref _color, value);
                if (_color != null)
                {
                    _color.Changed += Color_Changed;
                }
            }
        }
        public string ExpiryDate
        {
            get => _expiryDate;
            set
            {
                if (SetProperty(ref _expiryDate, value))
                {
                    // If the expiry has a begin date, MinTime takes it, which may move CurveTime
                    // forward. Key is rebuilt afterwards, so it reflects both the new expiry and
                    // any moved curve time.
                    if (_beginDateByDisplayMonthMap.ContainsKey(value))
                    {
                        MinTime = _beginDateByDisplayMonthMap[value];
                    }
                    Key = GetKey();
                }
            }
        }
        public OptionType OptionType
        {
            get => _optionType;
            set
            {
                if (SetProperty(ref _optionType, value))
                {
                    Key = GetKey();
                }
            }
        }
        public PriceType PriceType
        {
            get => _priceType;
            set
            {
                if (SetProperty(ref _priceType, value))
                {
                    Key = GetKey();
                }
            }
        }
        public DateTime CurveTime
        {
            get => _curveTime;
            set
            {
                if (SetProperty(ref _curveTime, value))
                {
                    Key = GetKey();
                }
            }
        }
        public DateTime? MinTime
        {
            get => _minTime;
            set
            {
                // CurveTime is clamped up to the new minimum. For example, MinTime 10:00 with
                // CurveTime 09:30 sets CurveTime to 10:00, and that setter also refreshes Key.
                if (SetProperty(ref _minTime, value) && value != null)
                {
                    if (CurveTime < value)
                    {
                        CurveTime = value.Value;
                    }
                }
            }
        }
        public DateTime? MaxTime
        {
            get => _maxTime;
            set => SetProperty(ref _maxTime, value);
        }
        #endregion

        public SmileLineInfo(string varietyName, Dictionary<string, DateTime> beginDateByDisplayMonthMap)
        {
            // Fields are set directly, not through the setters, so no change notifications or
            // MinTime lookup happen here. Defaults are mid price, OTM, a curve time of 09:30 today
            // and a MaxTime of 23:59:59 today.
            _beginDateByDisplayMonthMap = beginDateByDisplayMonthMap;
            _priceType = PriceType.Mid;
            _optionType = OptionType.OTM;
            _curveTime = DateTime.Now.Date.AddHours(9).AddMinutes(30);
            _varietyName = varietyName;
            _maxTime = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            Color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF6600"));
            // The expiry is still null here, so it adds no text and Key starts with a space.
            Key = GetKey();
        }

        public event EventHandler ColorChanged;
        /// <summary>
        /// Relays the brush's own Changed event with this line as the sender, so listeners need not
        /// track brush replacement.
        /// </summary>
        private void Color_Changed(object sender, EventArgs e)
        {
            ColorChanged?.Invoke(this, e);
        }
        private string GetOptionTypeText()
        {
            // Varieties whose name contains "ETF" get their own localized call and put labels. OTM
            // is always the literal "OTM", and any other enum value yields "Unknown Type".
            if (_varietyName.Contains("ETF"))
            {
                switch (_optionType)
                {
                    case OptionType.Call:
                        return OptionSkewModule.m_objLanguageSupport.GetString("OptionSkew.ETFCalls");
                    case OptionType.Put:
                        return OptionSkewModule.m_objLanguageSupport.GetString("OptionSkew.ETFPuts");
                    case OptionType.OTM:
                        return "OTM";
                }
            }
            else
            {
                switch (_optionType)
                {
                    case OptionType.Call:
                        return OptionSkewModule.m_objLanguageSupport.GetString("OptionSkew.OptCalls");
                    case OptionType.Put:
                        return OptionSkewModule.m_objLanguageSupport.GetString("OptionSkew.OptPuts");
                    case OptionType.OTM:
                        return "OTM";
                }
            }
            return "Unknown Type";
        }
        private string GetPriceTypeText()
        {
            // The resource key is built from the enum name; for example, PriceType.Bid reads
            // "OptionSkew.PriceType.Bid".
            return OptionSkewModule.m_objLanguageSupport.GetString($"OptionSkew.PriceType.{_priceType}");
        }
        private string GetCurveTimeText()
        {
            return _curveTime.ToString("yyyy-MM-dd, HH:mm");
        }
        private string GetKey()
        {
            // Because two parts are localized labels, the same settings give a different Key under
            // another language.
            return _expiryDate + " " + GetOptionTypeText() + " " + GetPriceTypeText() + " " + GetCurveTimeText();
        }

        public string SerializeJson()
        {
            // Enums are written as numbers by default, which matches the int reads in
            // DeserializeJson. The colour is read back as a string through ColorConverter.
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {nameof(ExpiryDate),_expiryDate},
                {nameof(OptionType),_optionType},
                {nameof(PriceType),_priceType},
                {nameof(CurveTime),_curveTime},
                {nameof(Color),_color.Color},
            });
        }
        public void DeserializeJson(string json)
        {
            // Fields are assigned directly, so there are no property notifications, no MinTime
            // lookup and no clamping. Only Color goes through its setter, so the new brush gets
            // hooked.
            var obj = JObject.Parse(json);
            _expiryDate = obj.Value<string>(nameof(ExpiryDate));
            _optionType = (OptionType)obj.Value<int>(nameof(OptionType));
            _priceType = (PriceType)obj.Value<int>(nameof(PriceType));
            _curveTime = obj.Value<DateTime>(nameof(CurveTime));
            Color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(obj.Value<string>(nameof(Color))));
            Key = GetKey();
        }
        public override string ToString()
        {
            return Key;
        }

        #region Private Fields
        private SolidColorBrush _color;
        private string _expiryDate;
        private OptionType _optionType;
        private PriceType _priceType;
        private DateTime _curveTime;
        private DateTime? _minTime;
        private DateTime? _maxTime;
        #endregion
    }
}
