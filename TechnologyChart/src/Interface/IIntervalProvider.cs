using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Interface
{
    /// <summary>
    /// Keeps the time grid used to align bar lists. Interval, DataStartTime and DataEndTime
    /// describe the current expansion. The async expand methods must finish before
    /// GetIntervalKDataTime or AlignKDataList rely on that grid. AddDataDateTime is synchronous and
    /// accepts only bars earlier than the current start. AlignKDataList returns new objects rather
    /// than reusing the list passed in.
    /// </summary>
    public interface IIntervalProvider
    {
        /// <summary>
        /// 展开之后的时间间隔
        /// </summary>
        int Interval { get; }

        /// <summary>
        /// 原始数据的起始时间
        /// </summary>
        DateTime DataStartTime { get; }

        /// <summary>
        /// 原始数据的结束时间
        /// </summary>
        DateTime DataEndTime { get; }

        /// <summary>
        /// 原始数据向时间起始方向平移一段时间
        /// </summary>
        Task ExpandDateTime(TimeSpan timeSpan);

        /// <summary>
        /// 原始数据展开 从起始时间到结束时间,如果原始数据已经超出则不展开
        /// </summary>
        Task ExpandDateTime(DateTime dataStartTime, DateTime dataEndTime);

        /// <summary>
        /// 重新展开之前的操作，仅适用于增加数据
        /// </summary>
        /// <param name="interval"></param>
        Task ReExpandDateTime(int interval);

        /// <summary>
        /// 获得指定间隔的K线 数据时间
        /// </summary>
        Task<DateTime> GetIntervalKDataTime(DateTime dateTime);

        /// <summary>
        /// 添加历史数据 仅用于起始时间前的数据
        /// 更新数据的时间间隔 并获得对齐时间的基准序列
        /// </summary>
        void AddDataDateTime(IList<KData> kDataList);

        /// <summary>
        /// 获得对齐的K线数据
        ///  不重用现有数据
        /// </summary>
        Task<List<KData>> AlignKDataList(List<KData> list);
    }
}
