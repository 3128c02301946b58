/*
 * Holds one named reading with the time it was taken and its value, all set by the constructor and
 * kept in public, writable fields.
 */
using System;

namespace VolatilityTrend2.ViewModels
{
    // 実時間を保管するクラスを作成し、実データオブジェクトでそれらを保持する。
    class HoldRealData
    {
        public HoldRealData(string strName, DateTime daTime, double dValue)
        {
            // インスタンス変数初期化
            Name = strName;
            Time = daTime;
            Value = dValue;
        }

        public String Name;             // 名前
        public DateTime Time;           // 取得日時
        public double Value;            // 取得値
    }
}
