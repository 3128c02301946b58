/*
 * Live K data for one symbol: start and stop the feed, and new bars arrive through KDataAdded
 * along with the provider.
 */
using System;
using Puzzle.Predefine.Domains;
using TechnologyChart.DataStruct;

namespace TechnologyChart.Interface
{
    internal interface IQuoteKDataProvider : IKDataProviderBase, IDisposable
    {
        void StartQuoteData();
        void StopQuoteData();

        event Action<IQuoteKDataProvider, KData> KDataAdded;
    }
}
