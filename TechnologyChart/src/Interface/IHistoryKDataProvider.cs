/*
 * Requests past K data for one symbol asynchronously, by date range, by time span or with no
 * arguments; results arrive in batches through HistoryDataAdd, tagged with the sending provider.
 */
using System;
using System.Collections.Generic;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Interface
{
    internal interface IHistoryKDataProvider : IKDataProviderBase, IDisposable
    {
        void OrderHistoryDataAsync(DateTime startDate, DateTime endDate);
        void OrderHistoryDataAsync(TimeSpan timeSpan);
        void OrderHistoryDataAsync();

        ProviderStatusEnum Status { get; }

        event Action<IHistoryKDataProvider, IList<KData>> HistoryDataAdd;
    }
}
