/*
 * Turns ordered market data for one symbol into K bars held in ResultItems and reports changes
 * through events. Callers choose a request with an OrderData overload, can later redo the request
 * or the bar building, and follow progress through Status and StatusChanged.
 */
using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Interface
{
    public interface IKDataMaker : IDisposable
    {
        bool NeedAlignKDataList { get; set; }

        List<KData> ResultItems { get; }

        string ValueFormat { get; }
        int ResultItemsCount { get; }

        SymbolInfoBase SymbolInfo { get; }

        TimeSpan DefaultOrderTimeSpan { get; }

        ProviderStatusEnum Status { get; }

        KTypeEnum KType { get; }

        #region  对齐和展开

        /// <summary>
        /// 间隔
        /// </summary>
        int Interval { get; }

        /// <summary>
        /// 时间对齐的起始时间
        /// </summary>
        DateTime DataStartTime { get; }

        /// <summary>
        /// 时间对齐的结束时间
        /// </summary>
        DateTime DataEndTime { get; }

        #endregion

        #region

        void ReMakeKData();

        void ReOrderData();

        #endregion

        #region 订阅相关

        void OrderData();
        void OrderData(TimeSpan timeSpan);

        void OrderData(DateTime startDateTime, DateTime endDateTime);

        /// <summary>
        /// KDataAdded carries a new bar, KDataUpdate a changed one, HistoryKDataInsert a batch of
        /// history, and KDataClear signals a reset.
        /// </summary>
        event Action<KData> KDataAdded;

        event Action<KData> KDataUpdate;

        event Action<IList<KData>> HistoryKDataInsert;

        event Action KDataClear;
        /// <summary>
        /// Release passes the maker itself, so one handler can serve several makers.
        /// </summary>
        event Action<IKDataMaker> Release;

        /// <summary>
        /// 数据对齐之后 执行推送
        /// 在属性设置之后执行
        /// </summary>
        void PushData();

        event Action<IKDataMaker, ProviderStatusEnum> StatusChanged;

        #endregion
    }
}
