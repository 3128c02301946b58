/*
 * Keeps an option strike three ways: as its source text, as a parsed decimal for numeric ordering,
 * and as a separate display text for lists. The constructor fills only StrikeString and Strike.
 * DisplayStrike and SetPRIADJ are not set here, and ToString returns DisplayStrike.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace SymbolPicker.DataStruct
{
    class StrikeItem : BindableBase, IComparer<StrikeItem>
    {
        /// <summary>
        /// 行权价
        /// </summary>
        public decimal Strike { get; private set; }

        /// <summary>
        /// 行权价
        /// </summary>
        private string strikeString;
        public string StrikeString
        {
            get { return strikeString; }
            set
            {
                if (strikeString == value)
                    return;
                strikeString = value;
                RaisePropertyChanged("StrikeString");
            }
        }
        /// <summary>
        /// 调整前
        /// </summary>
        public string SetPRIADJ { get; set; }

        /// <summary>
        /// 展示行权价，美股列表使用
        /// <para>相同行权价否调整前标记表达</para>
        /// </summary>
        private string displayStrike;
        public string DisplayStrike
        {
            get { return displayStrike; }
            set
            {
                if (displayStrike == value)
                    return;
                displayStrike = value;
                RaisePropertyChanged("DisplayStrike");
            }
        }

        public StrikeItem(string strike)
        {
            StrikeString = strike;
            decimal tmp = 0;
            // Parses the whole text first, then retries without its last character, so "105A"
            // gives 105. If both attempts fail, Strike stays 0.
            if (decimal.TryParse(strike, out tmp))
            {
                this.Strike = tmp;
                return;
            }

            if (decimal.TryParse(strike.Substring(0, strike.Length - 1), out tmp))
            {
                this.Strike = tmp;
                return;
            }
        }

        /// <summary>
        /// Orders by parsed value, so "95" sorts before "100".
        /// </summary>
        public int Compare(StrikeItem x, StrikeItem y)
        {
            // Uses only its two arguments, not this instance, and equal strikes give 0 whatever
            // their text.
            return x.Strike.CompareTo(y.Strike);
        }

        public override string ToString()
        {
            // Returns null until DisplayStrike is assigned, because the constructor sets only
            // StrikeString.
            return DisplayStrike;
        }

    }
}
