/*
 * One bar of quote data held as a struct of plain integer fields: trading and UTC date and time
 * fields, open/high/low/close and volume, a TA-prefixed set of the same, and option volatility,
 * greek, VIX and open-interest values.
 */
using System.Runtime.InteropServices;
using TechLine.Components.Base;

namespace TechLine.Controller
{
    public struct KData
    {
        public int TRADINGDATE;
        public int utcDate;
        public int utcTime;
        public int iOpenTime;
        public int iCloseTime;
        public int Date;
        /// <summary>
        /// When marshalled to unmanaged code, Time is a fixed inline buffer of six characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
        public string Time;
        public long Open;
        public long High;
        public long Low;
        public long Close;
        public long Volume;
        public long todayVolume;
        public int UnchVolume;
        public long TAOPEN;
        public long TAHIGH;
        public long TALOW;
        public long TACLOSE;
        public long TAVOL;
        public long TATRADINGDATE;
        public long ImpVol;
        public long BIV;
        public long SIV;
        public long Delta;
        public long Gamma;
        public long Vega;
        public long Theta;
        public long Rho;
        public long VIX;
        public long VIX1;
        public long VIX2;
        public long CallOI;
        public long PutOI;
        public long CallVol; 
        public long PutVol; 

        /// <summary>
        /// MemberwiseClone boxes the struct and copies every field; the string Time stays shared,
        /// which is harmless because strings are immutable.
        /// </summary>
        public KData Clone()
        {
            return ((KData)this.MemberwiseClone());
        }
    }
}
