/*
 * Coordinates the makers so that added symbols are pushed only after the main symbol is complete.
 * CreateMain must run first, because it builds the shared interval provider and every child reads
 * MainKDataMaker. Status events from all makers meet in KDataMaker_StatusChanged, which decides
 * when each history is pushed and then recomputes IsLoading; Release events unhook a maker and
 * drop it from the list.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    /// <summary>
    /// The bar makers of one chart: the main symbol's maker and those of symbols added to it, all
    /// on one interval provider. The main maker's history is made into bars as soon as it arrives;
    /// an added symbol's bars wait for it and are then aligned to the main symbol's bar times.
    /// IsLoading is true while any maker has a request running.
    /// </summary>
    public class KDataMakerGroupController : BindableBase
    {
        private readonly ITradingSessionService tradingSessionService;
        /// <summary>
        /// Guards children and makes the push decisions one at a time; Monitor locks are
        /// re-entrant, so Children() can still be called while this lock is held.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly List<KDataMakerBase> children = new List<KDataMakerBase>();
        private IntervalProvider intervalProvider;
        private bool isLoading;

        public KDataMakerGroupController(ITradingSessionService tradingSessionService)
        {
            this.tradingSessionService = tradingSessionService;
        }

        public IKDataMaker MainKDataMaker { get; private set; }

        public bool IsLoading
        {
            get => isLoading;
            private set => SetProperty(ref isLoading, value);
        }

        public IKDataMaker CreateMain(SymbolInfoBase symbolInfo, int interval, KTypeEnum kType)
        {
            // Each call replaces both the interval provider and MainKDataMaker, while makers made
            // earlier keep the provider they were given.
            intervalProvider = kType == KTypeEnum.Days
                ? (IntervalProvider)new DayKDataIntervalProvider(symbolInfo, tradingSessionService, interval)
                : new MinutesKDataIntervalProvider(symbolInfo, tradingSessionService, interval);
            var maker = KDataMakerBase.Factory(symbolInfo, intervalProvider, kType, tradingSessionService);
            maker.StatusChanged += KDataMaker_StatusChanged;
            maker.Release += KDataMaker_Release;
            MainKDataMaker = maker;
            return maker;
        }

        public IKDataMaker CreateChild(SymbolInfoBase symbolInfo)
        {
            // Throws if CreateMain has not run, because MainKDataMaker is dereferenced here; the
            // child shares the main maker's provider and bar type, so its bars fall into the same
            // buckets.
            var maker = KDataMakerBase.Factory(symbolInfo, intervalProvider, MainKDataMaker.KType, tradingSessionService);
            maker.NeedAlignKDataList = true;
            maker.StatusChanged += KDataMaker_StatusChanged;
            maker.Release += KDataMaker_Release;
            lock (lockObject)
            {
                children.Add(maker);
            }

            // The child is ordered over exactly the main maker's time window, so both histories
            // cover the same bars.
            maker.OrderData(MainKDataMaker.DataStartTime, MainKDataMaker.DataEndTime);
            return maker;
        }

        public void OrderData()
        {
            MainKDataMaker?.OrderData();
        }

        public void ReOrderData()
        {
            MainKDataMaker?.ReOrderData();
            foreach (var child in Children())
            {
                child.ReOrderData();
            }
        }

        public async void ChangeInterval(int interval)
        {
            if (intervalProvider == null)
            {
                return;
            }

            // The buckets are rebuilt first, then the main maker's bar times are added back, and
            // only after that are the bars remade, so the remade bars see the new buckets.
            await intervalProvider.ReExpandDateTime(interval);
            if (MainKDataMaker != null)
            {
                intervalProvider.AddDataDateTime(MainKDataMaker.ResultItems);
                MainKDataMaker.ReMakeKData();
            }

            foreach (var child in Children())
            {
                child.ReMakeKData();
            }
        }

        private List<KDataMakerBase> Children()
        {
            lock (lockObject)
            {
                // Returns a copy, so callers can loop over it while makers are added or released
                // on other threads.
                return children.ToList();
            }
        }

        private void KDataMaker_StatusChanged(IKDataMaker kDataMaker, ProviderStatusEnum status)
        {
            // One decision at a time, so a maker's history is never pushed twice (PushData leaves
            // Reviced at once).
            lock (lockObject)
            {
                if (status == ProviderStatusEnum.Reviced)
                {
                    // The main maker pushes at once; a child that reaches Reviced while the main
                    // maker is still loading waits, and one that arrives after the main maker has
                    // Finished pushes at once.
                    if (kDataMaker == MainKDataMaker || MainKDataMaker.Status == ProviderStatusEnum.Finished)
                    {
                        kDataMaker.PushData();
                    }
                }
                else if (status == ProviderStatusEnum.Finished && kDataMaker == MainKDataMaker)
                {
                    // The main maker's bar times reach the provider before any waiting child is
                    // pushed, so the children align to them.
                    intervalProvider.AddDataDateTime(MainKDataMaker.ResultItems);
                    // The filter is turned into a list before pushing, so any status changes
                    // raised by PushData do not alter the loop.
                    foreach (var child in children.Where(c => c.Status == ProviderStatusEnum.Reviced).ToList())
                    {
                        child.PushData();
                    }
                }
            }

            // Computed outside the lock from the latest statuses: true while the main maker or any
            // child is not Finished.
            IsLoading = MainKDataMaker.Status != ProviderStatusEnum.Finished || Children().Any(c => c.Status != ProviderStatusEnum.Finished);
        }

        private void KDataMaker_Release(IKDataMaker kDataMaker)
        {
            kDataMaker.StatusChanged -= KDataMaker_StatusChanged;
            kDataMaker.Release -= KDataMaker_Release;
            lock (lockObject)
            {
                // For the main maker this removes nothing, since it is never added to children.
                children.Remove(kDataMaker as KDataMakerBase);
            }
        }
    }
}
