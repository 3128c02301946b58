/*
 * Aggregates per-account greeks and position statistics into the month-greeks summary rows for the
 * currently selected product, and loads new per-account data into the store that aggregation
 * reads. updateMonthGreeks copies the entries of PositionTrackerView.mapMonthGreeks into the
 * shared _mapAccToMonthGreeks store while holding a lock on that store. When month greeks are
 * enabled and an update is asked for, it also enqueues a request on UpdateMonthGreeksQueue and
 * starts or resumes the MonthGreeks_Update worker. DoUpdateMonthGreeks reads the same store under
 * the same lock and keeps only entries that pass the view's account filter and match the selected
 * product's key. It sums those entries as raw values in Ori mode, or divided by each account's
 * market premium in Per mode, and writes the sums into MonthGreekSummaries rows through
 * setMonthData. Changes to UI elements go through the application dispatcher, and exceptions
 * during aggregation are logged instead of propagated.
 */
using CommonServiceLocator;
using PositionTracker.DataModels;
using PositionTracker.Views;
using Prism.Mvvm;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using TcoreAPI = TCoreAPI;

namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel : BindableBase
    {
        /// <summary>
        /// Rebuilds the month rows and the "Total" rows of MonthGreekSummaries for the selected
        /// product. mapMonth maps a month key to the product it belongs to. When it is null, it is
        /// rebuilt from _mapMonList for the selected product. The method resolves the product,
        /// toggles the no-data border, sums matching per-account entries into a local dictionary,
        /// and then pushes each month's sum and the underlying's total into the summary rows.
        /// </summary>
        private void DoUpdateMonthGreeks(Dictionary<string, string> mapMonth)
        {
            // Stays null when nothing is selected. Later steps treat null as "nothing to show" and
            // return early.
            String sSelectProduct = null;

            try
            {
                // Without a selected summary row there is no Section or GroupName to fall back on,
                // so nothing is updated.
                if (SubTitleSelectedSummary == null)
                    return;

                // With exactly one entry in _mapSelect, that entry's key wins over the summary
                // row. The foreach just reads out the single key. With zero or several entries,
                // the summary row's Section is used instead.
                if (_mapSelect.Count == 1)
                {
                    foreach (string sSelect in _mapSelect.Keys)
                        sSelectProduct = sSelect;
                }
                else
                    sSelectProduct = SubTitleSelectedSummary.Section;

                // Applies only on the Section fallback path, not when _mapSelect has one entry. A
                // summary row that is not a group is identified by its GroupName rather than its
                // Section.
                if (!SubTitleSelectedSummary.IsGroup && _mapSelect.Count != 1)
                    sSelectProduct = SubTitleSelectedSummary.GroupName;

                // A dictionary passed in by the caller is kept as is, even when it is empty. Only
                // a null one is rebuilt here. Each month listed for the product in _mapMonList
                // becomes a key whose value is the product name. If the product has no month list,
                // the result stays empty.
                if (!string.IsNullOrEmpty(sSelectProduct) && mapMonth == null)
                {
                    mapMonth = new Dictionary<string, string>();

                    if (_mapMonList.ContainsKey(sSelectProduct))
                    {
                        foreach (string sMon in _mapMonList[sSelectProduct])
                            mapMonth.Add(sMon, sSelectProduct);
                    }
                }

                // An Option product with no months has no month rows to fill, so the method stops
                // here. Any other non-null product continues, even with an empty month map, so its
                // "Total" rows can still be updated.
                if (sSelectProduct == null || (sSelectProduct.StartsWith("Option") && mapMonth.Count == 0))
                    return;

                // Stock products only show the no-data border and stop. Other products hide it.
                // Both changes run through Dispatcher.Invoke because WPF elements may only be
                // touched on their UI thread, and Invoke blocks until the change has been applied.
                if (sSelectProduct.StartsWith("Stock"))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        view.border_noData.Visibility = Visibility.Visible;
                    });

                    return;
                }
                else
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    view.border_noData.Visibility = Visibility.Collapsed;
                }));

                // Collects one summed SumPosGreeks per greeks key across all accounts that pass
                // the filter. It is local to this call, so each call starts from zero.
                Dictionary<string, SumPosGreeks> _month_dicSumPosGreek = new Dictionary<string, SumPosGreeks>();

                // Uses the same lock as updateMonthGreeks, so this loop never runs while that
                // method is replacing entries in the shared store.
                lock (PositionTrackerViewModel._mapAccToMonthGreeks)
                {
                    foreach (KeyValuePair<string, Dictionary<string, SumPosGreeks>> greeks1 in _mapAccToMonthGreeks)
                    {
                        // An empty account filter means every account in the store is included.
                        // Otherwise only accounts listed in view.list_filter_account are summed.
                        if (view.list_filter_account.Count == 0 || view.list_filter_account.IndexOf(greeks1.Key) >= 0)
                        {
                            foreach (KeyValuePair<string, SumPosGreeks> greeks in greeks1.Value)
                            {
                                // The match key is the second and third dot-separated parts of the
                                // product name, so the name needs at least three parts. For
                                // example, "Option.AB.CD" gives "AB.CD". Any exception from a
                                // shorter name ends up in the catch below and is logged.
                                string[] sArr = sSelectProduct.Split('.');
                                string sKey = sArr[1] + "." + sArr[2];

                                // An entry in view.selectKeyMap for the exact product name
                                // replaces the derived key entirely.
                                if (view.selectKeyMap.ContainsKey(sSelectProduct))
                                    sKey = view.selectKeyMap[sSelectProduct];

                                // This is a substring test, not an equality test. Any greeks key
                                // containing the match key anywhere is included, such as a
                                // per-month key and a "-Total" key that share the same prefix.
                                if (greeks.Key.Contains(sKey))
                                {
                                    // The first account to supply a key seeds the aggregate. Later
                                    // accounts with the same key are added to it in the else
                                    // branch. The seed starts from greeks.Value.Clone(), and its
                                    // greek fields are then assigned explicitly according to the
                                    // greeks mode.
                                    if (!_month_dicSumPosGreek.ContainsKey(greeks.Key))
                                    {
                                        _month_dicSumPosGreek.Add(greeks.Key, greeks.Value.Clone());

                                        // In Ori mode the greek fields are assigned unchanged from
                                        // the source entry, so later accounts simply add to them.
                                        if(m_GreeksType == GreeksType.Ori)
                                        {
                                            _month_dicSumPosGreek[greeks.Key].D_Delta = greeks.Value.D_Delta;
                                            _month_dicSumPosGreek[greeks.Key].D_SkewDelta = greeks.Value.D_SkewDelta;
                                            _month_dicSumPosGreek[greeks.Key].D_Gamma = greeks.Value.D_Gamma;
                                            _month_dicSumPosGreek[greeks.Key].D_1PctGamma = greeks.Value.D_1PctGamma;
                                            _month_dicSumPosGreek[greeks.Key].D_Theta = greeks.Value.D_Theta;
                                            _month_dicSumPosGreek[greeks.Key].D_Vega = greeks.Value.D_Vega;
                                            _month_dicSumPosGreek[greeks.Key].D_Rho = greeks.Value.D_Rho;
                                            _month_dicSumPosGreek[greeks.Key].D_Charm = greeks.Value.D_Charm;
                                            _month_dicSumPosGreek[greeks.Key].D_Vanna = greeks.Value.D_Vanna;
                                            _month_dicSumPosGreek[greeks.Key].D_1PctVanna = greeks.Value.D_1PctVanna;
                                            _month_dicSumPosGreek[greeks.Key].D_1PctTdVanna = greeks.Value.D_1PctTdVanna;
                                            _month_dicSumPosGreek[greeks.Key].D_Vomma = greeks.Value.D_Vomma;
                                            _month_dicSumPosGreek[greeks.Key].D_Speed = greeks.Value.D_Speed;
                                            _month_dicSumPosGreek[greeks.Key].D_Zomma = greeks.Value.D_Zomma;
                                            _month_dicSumPosGreek[greeks.Key].D_SqrtVega = greeks.Value.D_SqrtVega;
                                            _month_dicSumPosGreek[greeks.Key].Underlying_D_Delta = greeks.Value.Underlying_D_Delta;
                                            _month_dicSumPosGreek[greeks.Key].Underlying_D_SkewDelta = greeks.Value.Underlying_D_SkewDelta;

                                            _month_dicSumPosGreek[greeks.Key].D_TdDelta = greeks.Value.D_TdDelta;
                                            _month_dicSumPosGreek[greeks.Key].D_TdSkewDelta = greeks.Value.D_TdSkewDelta;
                                            _month_dicSumPosGreek[greeks.Key].D_TdGamma = greeks.Value.D_TdGamma;
                                            _month_dicSumPosGreek[greeks.Key].D_1PctTdGamma = greeks.Value.D_1PctTdGamma;
                                            _month_dicSumPosGreek[greeks.Key].D_TdVega = greeks.Value.D_TdVega;
                                            _month_dicSumPosGreek[greeks.Key].D_TdTheta = greeks.Value.D_TdTheta;
                                            _month_dicSumPosGreek[greeks.Key].D_TdRho = greeks.Value.D_TdRho;
                                            _month_dicSumPosGreek[greeks.Key].D_TdCharm = greeks.Value.D_TdCharm;
                                            _month_dicSumPosGreek[greeks.Key].D_TdVanna = greeks.Value.D_TdVanna;
                                            _month_dicSumPosGreek[greeks.Key].D_TdVomma = greeks.Value.D_TdVomma;
                                            _month_dicSumPosGreek[greeks.Key].D_TdSpeed = greeks.Value.D_TdSpeed;
                                            _month_dicSumPosGreek[greeks.Key].D_TdZomma = greeks.Value.D_TdZomma;
                                            _month_dicSumPosGreek[greeks.Key].Underlying_D_TdDelta = greeks.Value.Underlying_D_TdDelta;
                                            _month_dicSumPosGreek[greeks.Key].Underlying_D_TdSkewDelta = greeks.Value.Underlying_D_TdSkewDelta;

                                            _month_dicSumPosGreek[greeks.Key].D_YdOrgDelta = greeks.Value.D_YdOrgDelta;
                                            _month_dicSumPosGreek[greeks.Key].D_YdOrgSkewDelta = greeks.Value.D_YdOrgSkewDelta;
                                            _month_dicSumPosGreek[greeks.Key].D_YdOrgGamma = greeks.Value.D_YdOrgGamma;
                                            _month_dicSumPosGreek[greeks.Key].D_1PctYdOrgGamma = greeks.Value.D_1PctYdOrgGamma;
                                            _month_dicSumPosGreek[greeks.Key].D_YdOrgVega = greeks.Value.D_YdOrgVega;
                                            _month_dicSumPosGreek[greeks.Key].D_YdOrgTheta = greeks.Value.D_YdOrgTheta;
                                            _month_dicSumPosGreek[greeks.Key].D_YdOrgRho = greeks.Value.D_YdOrgRho;

                                            _month_dicSumPosGreek[greeks.Key].Underlying_D_YdOrgDelta = greeks.Value.Underlying_D_YdOrgDelta;
                                            _month_dicSumPosGreek[greeks.Key].Underlying_D_YdOrgSkewDelta = greeks.Value.Underlying_D_YdOrgSkewDelta;
                                        }
                                        else
                                        {
                                            // Outside Ori mode the greek fields are rescaled only
                                            // in Per mode, and only when the account has a usable
                                            // premium. In any other case the seeded entry keeps
                                            // whatever Clone produced.
                                            decimal dAccMktPrice = 0;

                                            // The account's market premium from
                                            // m_dicAccountMarketPremium is the divisor. An account
                                            // without an entry is not rescaled.
                                            if (m_GreeksType == GreeksType.Per && m_dicAccountMarketPremium.ContainsKey(greeks1.Key) && m_dicAccountMarketPremium.TryGetValue(greeks1.Key, out dAccMktPrice))
                                            {
                                                // long.MinValue marks a premium with no value. Zero
                                                // is excluded to avoid a division by zero, which
                                                // decimal.Divide would throw.
                                                if (dAccMktPrice != long.MinValue && dAccMktPrice != 0)
                                                {
                                                    // Each greek is expressed per unit of premium. For
                                                    // example, D_Delta 500 with a premium of 1000
                                                    // becomes 0.5. The today (Td) and yesterday-origin
                                                    // (YdOrg) variants and the underlying variants below
                                                    // get the same treatment.
                                                    _month_dicSumPosGreek[greeks.Key].D_Delta = decimal.Divide(greeks.Value.D_Delta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_SkewDelta = decimal.Divide(greeks.Value.D_SkewDelta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Gamma = decimal.Divide(greeks.Value.D_Gamma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_1PctGamma = decimal.Divide(greeks.Value.D_1PctGamma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Theta = decimal.Divide(greeks.Value.D_Theta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Vega = decimal.Divide(greeks.Value.D_Vega, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Rho = decimal.Divide(greeks.Value.D_Rho, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Charm = decimal.Divide(greeks.Value.D_Charm, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Vanna = decimal.Divide(greeks.Value.D_Vanna, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_1PctVanna = decimal.Divide(greeks.Value.D_1PctVanna, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_1PctTdVanna = decimal.Divide(greeks.Value.D_1PctTdVanna, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Vomma = decimal.Divide(greeks.Value.D_Vomma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Speed = decimal.Divide(greeks.Value.D_Speed, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_Zomma = decimal.Divide(greeks.Value.D_Zomma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_SqrtVega = decimal.Divide(greeks.Value.D_SqrtVega, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].Underlying_D_Delta = decimal.Divide(greeks.Value.Underlying_D_Delta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].Underlying_D_SkewDelta = decimal.Divide(greeks.Value.Underlying_D_SkewDelta, dAccMktPrice);

                                                    _month_dicSumPosGreek[greeks.Key].D_TdDelta = decimal.Divide(greeks.Value.D_TdDelta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdSkewDelta = decimal.Divide(greeks.Value.D_TdSkewDelta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdGamma = decimal.Divide(greeks.Value.D_TdGamma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_1PctTdGamma = decimal.Divide(greeks.Value.D_1PctTdGamma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdVega = decimal.Divide(greeks.Value.D_TdVega, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdTheta = decimal.Divide(greeks.Value.D_TdTheta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdRho = decimal.Divide(greeks.Value.D_TdRho, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdCharm = decimal.Divide(greeks.Value.D_TdCharm, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdVanna = decimal.Divide(greeks.Value.D_TdVanna, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdVomma = decimal.Divide(greeks.Value.D_TdVomma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdSpeed = decimal.Divide(greeks.Value.D_TdSpeed, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_TdZomma = decimal.Divide(greeks.Value.D_TdZomma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].Underlying_D_TdDelta = decimal.Divide(greeks.Value.Underlying_D_TdDelta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].Underlying_D_TdSkewDelta = decimal.Divide(greeks.Value.Underlying_D_TdSkewDelta, dAccMktPrice);

                                                    _month_dicSumPosGreek[greeks.Key].D_YdOrgDelta = decimal.Divide(greeks.Value.D_YdOrgDelta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_YdOrgSkewDelta = decimal.Divide(greeks.Value.D_YdOrgSkewDelta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_YdOrgGamma = decimal.Divide(greeks.Value.D_YdOrgGamma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_1PctYdOrgGamma = decimal.Divide(greeks.Value.D_1PctYdOrgGamma, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_YdOrgVega = decimal.Divide(greeks.Value.D_YdOrgVega, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_YdOrgTheta = decimal.Divide(greeks.Value.D_YdOrgTheta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].D_YdOrgRho = decimal.Divide(greeks.Value.D_YdOrgRho, dAccMktPrice);

                                                    _month_dicSumPosGreek[greeks.Key].Underlying_D_YdOrgDelta = decimal.Divide(greeks.Value.Underlying_D_YdOrgDelta, dAccMktPrice);
                                                    _month_dicSumPosGreek[greeks.Key].Underlying_D_YdOrgSkewDelta = decimal.Divide(greeks.Value.Underlying_D_YdOrgSkewDelta, dAccMktPrice);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A later account with the same key is merged in place
                                        // into the aggregate already seeded for that key.
                                        SumPosGreeks tmp = _month_dicSumPosGreek[greeks.Key];

                                        // In Ori mode the raw greeks are summed across accounts.
                                        // For example, D_Gamma of 3 and 4 from two accounts gives
                                        // 7.
                                        if (m_GreeksType == GreeksType.Ori)
                                        {
                                            tmp.D_Delta += greeks.Value.D_Delta;
                                            tmp.D_SkewDelta += greeks.Value.D_SkewDelta;
                                            tmp.D_Gamma += greeks.Value.D_Gamma;
                                            tmp.D_1PctGamma += greeks.Value.D_1PctGamma;
                                            tmp.D_Theta += greeks.Value.D_Theta;
                                            tmp.D_Vega += greeks.Value.D_Vega;
                                            tmp.D_Rho += greeks.Value.D_Rho;
                                            tmp.D_Charm += greeks.Value.D_Charm;
                                            tmp.D_Vanna += greeks.Value.D_Vanna;
                                            tmp.D_1PctVanna += greeks.Value.D_1PctVanna;
                                            tmp.D_1PctTdVanna += greeks.Value.D_1PctTdVanna;
                                            tmp.D_Vomma += greeks.Value.D_Vomma;
                                            tmp.D_Speed += greeks.Value.D_Speed;
                                            tmp.D_Zomma += greeks.Value.D_Zomma;
                                            tmp.Underlying_D_Delta += greeks.Value.Underlying_D_Delta;
                                            tmp.Underlying_D_SkewDelta += greeks.Value.Underlying_D_SkewDelta;
                                            tmp.D_SqrtVega += greeks.Value.D_SqrtVega;

                                            tmp.D_TdDelta += greeks.Value.D_TdDelta;
                                            tmp.D_TdSkewDelta += greeks.Value.D_TdSkewDelta;
                                            tmp.D_TdGamma += greeks.Value.D_TdGamma;
                                            tmp.D_1PctTdGamma += greeks.Value.D_1PctTdGamma;
                                            tmp.D_TdVega += greeks.Value.D_TdVega;
                                            tmp.D_TdTheta += greeks.Value.D_TdTheta;
                                            tmp.D_TdRho += greeks.Value.D_TdRho;
                                            tmp.D_TdCharm += greeks.Value.D_TdCharm;
                                            tmp.D_TdVanna += greeks.Value.D_TdVanna;
                                            tmp.D_TdVomma += greeks.Value.D_TdVomma;
                                            tmp.D_TdSpeed += greeks.Value.D_TdSpeed;
                                            tmp.D_TdZomma += greeks.Value.D_TdZomma;
                                            tmp.Underlying_D_TdDelta += greeks.Value.Underlying_D_TdDelta;
                                            tmp.Underlying_D_TdSkewDelta += greeks.Value.Underlying_D_TdSkewDelta;

                                            tmp.D_YdOrgDelta += greeks.Value.D_YdOrgDelta;
                                            tmp.D_YdOrgSkewDelta += greeks.Value.D_YdOrgSkewDelta;
                                            tmp.D_YdOrgGamma += greeks.Value.D_YdOrgGamma;
                                            tmp.D_1PctYdOrgGamma += greeks.Value.D_1PctYdOrgGamma;
                                            tmp.D_YdOrgVega += greeks.Value.D_YdOrgVega;
                                            tmp.D_YdOrgTheta += greeks.Value.D_YdOrgTheta;
                                            tmp.D_YdOrgRho += greeks.Value.D_YdOrgRho;

                                            tmp.Underlying_D_YdOrgDelta += greeks.Value.Underlying_D_YdOrgDelta;
                                            tmp.Underlying_D_YdOrgSkewDelta += greeks.Value.Underlying_D_YdOrgSkewDelta;
                                        }
                                        else
                                        {
                                            // Mirrors the seeding branch. In Per mode each
                                            // account's greeks are divided by that account's own
                                            // premium before being added, so accounts with
                                            // different premiums add up on a common per-premium
                                            // scale. For example, 500/1000 + 300/600 gives 1.0.
                                            // When the premium is missing, zero or long.MinValue,
                                            // this account's greeks are not added at all.
                                            decimal dAccMktPrice = 0;

                                            if (m_GreeksType == GreeksType.Per && m_dicAccountMarketPremium.ContainsKey(greeks1.Key) && m_dicAccountMarketPremium.TryGetValue(greeks1.Key, out dAccMktPrice))
                                            {
                                                if (dAccMktPrice != long.MinValue && dAccMktPrice != 0)
                                                {
                                                    tmp.D_Delta += decimal.Divide(greeks.Value.D_Delta, dAccMktPrice);
                                                    tmp.D_SkewDelta += decimal.Divide(greeks.Value.D_SkewDelta, dAccMktPrice);
                                                    tmp.D_Gamma += decimal.Divide(greeks.Value.D_Gamma, dAccMktPrice);
                                                    tmp.D_1PctGamma += decimal.Divide(greeks.Value.D_1PctGamma, dAccMktPrice);
                                                    tmp.D_Theta += decimal.Divide(greeks.Value.D_Theta, dAccMktPrice);
                                                    tmp.D_Vega += decimal.Divide(greeks.Value.D_Vega, dAccMktPrice);
                                                    tmp.D_Rho += decimal.Divide(greeks.Value.D_Rho, dAccMktPrice);
                                                    tmp.D_Charm += decimal.Divide(greeks.Value.D_Charm, dAccMktPrice);
                                                    tmp.D_Vanna += decimal.Divide(greeks.Value.D_Vanna, dAccMktPrice);
                                                    tmp.D_1PctVanna += decimal.Divide(greeks.Value.D_1PctVanna, dAccMktPrice);
                                                    tmp.D_1PctTdVanna += decimal.Divide(greeks.Value.D_1PctTdVanna, dAccMktPrice);
                                                    tmp.D_Vomma += decimal.Divide(greeks.Value.D_Vomma, dAccMktPrice);
                                                    tmp.D_Speed += decimal.Divide(greeks.Value.D_Speed, dAccMktPrice);
                                                    tmp.D_Zomma += decimal.Divide(greeks.Value.D_Zomma, dAccMktPrice);
                                                    tmp.D_SqrtVega += decimal.Divide(greeks.Value.D_SqrtVega, dAccMktPrice);
                                                    tmp.Underlying_D_Delta += decimal.Divide(greeks.Value.Underlying_D_Delta, dAccMktPrice);
                                                    tmp.Underlying_D_SkewDelta += decimal.Divide(greeks.Value.Underlying_D_SkewDelta, dAccMktPrice);

                                                    tmp.D_TdDelta += decimal.Divide(greeks.Value.D_TdDelta, dAccMktPrice);
                                                    tmp.D_TdSkewDelta += decimal.Divide(greeks.Value.D_TdSkewDelta, dAccMktPrice);
                                                    tmp.D_TdGamma += decimal.Divide(greeks.Value.D_TdGamma, dAccMktPrice);
                                                    tmp.D_1PctTdGamma += decimal.Divide(greeks.Value.D_1PctTdGamma, dAccMktPrice);
                                                    tmp.D_TdVega += decimal.Divide(greeks.Value.D_TdVega, dAccMktPrice);
                                                    tmp.D_TdTheta += decimal.Divide(greeks.Value.D_TdTheta, dAccMktPrice);
                                                    tmp.D_TdRho += decimal.Divide(greeks.Value.D_TdRho, dAccMktPrice);
                                                    tmp.D_TdCharm += decimal.Divide(greeks.Value.D_TdCharm, dAccMktPrice);
                                                    tmp.D_TdVanna += decimal.Divide(greeks.Value.D_TdVanna, dAccMktPrice);
                                                    tmp.D_TdVomma += decimal.Divide(greeks.Value.D_TdVomma, dAccMktPrice);
                                                    tmp.D_TdSpeed += decimal.Divide(greeks.Value.D_TdSpeed, dAccMktPrice);
                                                    tmp.D_TdZomma += decimal.Divide(greeks.Value.D_TdZomma, dAccMktPrice);
                                                    tmp.Underlying_D_TdDelta += decimal.Divide(greeks.Value.Underlying_D_TdDelta, dAccMktPrice);
                                                    tmp.Underlying_D_TdSkewDelta += decimal.Divide(greeks.Value.Underlying_D_TdSkewDelta, dAccMktPrice);

                                                    tmp.D_YdOrgDelta += decimal.Divide(greeks.Value.D_YdOrgDelta, dAccMktPrice);
                                                    tmp.D_YdOrgSkewDelta += decimal.Divide(greeks.Value.D_YdOrgSkewDelta, dAccMktPrice);
                                                    tmp.D_YdOrgGamma += decimal.Divide(greeks.Value.D_YdOrgGamma, dAccMktPrice);
                                                    tmp.D_1PctYdOrgGamma += decimal.Divide(greeks.Value.D_1PctYdOrgGamma, dAccMktPrice);
                                                    tmp.D_YdOrgVega += decimal.Divide(greeks.Value.D_YdOrgVega, dAccMktPrice);
                                                    tmp.D_YdOrgTheta += decimal.Divide(greeks.Value.D_YdOrgTheta, dAccMktPrice);
                                                    tmp.D_YdOrgRho += decimal.Divide(greeks.Value.D_YdOrgRho, dAccMktPrice);

                                                    tmp.Underlying_D_YdOrgDelta += decimal.Divide(greeks.Value.Underlying_D_YdOrgDelta, dAccMktPrice);
                                                    tmp.Underlying_D_YdOrgSkewDelta += decimal.Divide(greeks.Value.Underlying_D_YdOrgSkewDelta, dAccMktPrice);
                                                }
                                            }
                                        }

                                        // From here on the fields are summed the same way in every
                                        // greeks mode. They do not depend on the premium, so only
                                        // the greek fields above are rescaled. These sums run only
                                        // in the merge branch, so the seed account's values come
                                        // from the seeded copy.
                                        tmp.TotalTimeValue += greeks.Value.TotalTimeValue;
                                        tmp.D_BSFill += greeks.Value.D_BSFill;
                                        tmp.D_BuyFill += greeks.Value.D_BuyFill;
                                        tmp.D_SellFill += greeks.Value.D_SellFill;

                                        // int.MinValue marks open interest with no value. Two real
                                        // values are added. A missing aggregate takes the incoming
                                        // value. A missing incoming value leaves the aggregate
                                        // untouched. For example, MinValue with 5 gives 5, 3 with
                                        // 5 gives 8, and 3 with MinValue stays 3.
                                        if (tmp.D_CallOI != int.MinValue && greeks.Value.D_CallOI != int.MinValue)
                                        {
                                            tmp.D_CallOI += greeks.Value.D_CallOI;
                                        }
                                        else if (greeks.Value.D_CallOI != int.MinValue)
                                        {
                                            tmp.D_CallOI = greeks.Value.D_CallOI;
                                        }

                                        // The put open interest follows the same int.MinValue rule
                                        // as the call open interest above.
                                        if (tmp.D_PutOI != int.MinValue && greeks.Value.D_PutOI != int.MinValue)
                                        {
                                            tmp.D_PutOI += greeks.Value.D_PutOI;
                                        }
                                        else if (greeks.Value.D_PutOI != int.MinValue)
                                        {
                                            tmp.D_PutOI = greeks.Value.D_PutOI;
                                        }

                                        // The today call and put open interest use the same rule,
                                        // so a missing value never gets added in as a huge
                                        // negative number.
                                        if (tmp.D_TdCallOI != int.MinValue && greeks.Value.D_TdCallOI != int.MinValue)
                                        {
                                            tmp.D_TdCallOI += greeks.Value.D_TdCallOI;
                                        }
                                        else if (greeks.Value.D_TdCallOI != int.MinValue)
                                        {
                                            tmp.D_TdCallOI = greeks.Value.D_TdCallOI;
                                        }

                                        if (tmp.D_TdPutOI != int.MinValue && greeks.Value.D_TdPutOI != int.MinValue)
                                        {
                                            tmp.D_TdPutOI += greeks.Value.D_TdPutOI;
                                        }
                                        else if (greeks.Value.D_TdPutOI != int.MinValue)
                                        {
                                            tmp.D_TdPutOI = greeks.Value.D_TdPutOI;
                                        }

                                        // Each PnL figure is summed first, and its display string
                                        // is then regenerated from the new total through
                                        // DecimalToDisplay. The string and the number stay
                                        // consistent only because each pair is updated together.
                                        tmp.TotalPnL += greeks.Value.TotalPnL;
                                        tmp.TotalPnLString = DecimalToDisplay(tmp.TotalPnL);
                                        tmp.TotalTheoPnL += greeks.Value.TotalTheoPnL;
                                        tmp.TotalTheoPnLString = DecimalToDisplay(tmp.TotalTheoPnL);
                                        // Long and short open interest, today's open quantity and
                                        // the order, deal and delete counters are plain sums with
                                        // no sentinel check.
                                        tmp.D_LongOI += greeks.Value.D_LongOI;
                                        tmp.D_ShortOI += greeks.Value.D_ShortOI;
                                        tmp.D_TdOpenQty += greeks.Value.D_TdOpenQty;
                                        tmp.OrderNumbers += greeks.Value.OrderNumbers;
                                        tmp.DealNumbers += greeks.Value.DealNumbers;
                                        tmp.DeleteNumbers += greeks.Value.DeleteNumbers;
                                        tmp.D_CallPos += greeks.Value.D_CallPos;
                                        tmp.D_PutPos += greeks.Value.D_PutPos;
                                        // The today time value and the BS PnL pair follow the same
                                        // sum-then-format pattern as the total PnL above.
                                        tmp.TdTimeValue += greeks.Value.TdTimeValue;
                                        tmp.TdBSPnL += greeks.Value.TdBSPnL;
                                        tmp.TdBSPnLString = DecimalToDisplay(tmp.TdBSPnL);
                                        tmp.TdBSTheoPnL += greeks.Value.TdBSTheoPnL;
                                        tmp.TdBSTheoPnLString = DecimalToDisplay(tmp.TdBSTheoPnL);
                                        tmp.YdOrgTimeValue += greeks.Value.YdOrgTimeValue;

                                        // Yesterday-origin call and put open interest use the same
                                        // int.MinValue rule as the other open interest fields.
                                        if (tmp.D_YdOrgCallOI != int.MinValue && greeks.Value.D_YdOrgCallOI != int.MinValue)
                                        {
                                            tmp.D_YdOrgCallOI += greeks.Value.D_YdOrgCallOI;
                                        }
                                        else if (greeks.Value.D_YdOrgCallOI != int.MinValue)
                                        {
                                            tmp.D_YdOrgCallOI = greeks.Value.D_YdOrgCallOI;
                                        }

                                        if (tmp.D_YdOrgPutOI != int.MinValue && greeks.Value.D_YdOrgPutOI != int.MinValue)
                                        {
                                            tmp.D_YdOrgPutOI += greeks.Value.D_YdOrgPutOI;
                                        }
                                        else if (greeks.Value.D_YdOrgPutOI != int.MinValue)
                                        {
                                            tmp.D_YdOrgPutOI = greeks.Value.D_YdOrgPutOI;
                                        }

                                        // The yesterday-origin PnL and theoretical PnL strings are
                                        // refreshed from their new totals, like the other PnL
                                        // pairs.
                                        tmp.YdOrgPnL += greeks.Value.YdOrgPnL;
                                        tmp.YdOrgPnLString = DecimalToDisplay(tmp.YdOrgPnL);
                                        tmp.YdOrgTheoPnL += greeks.Value.YdOrgTheoPnL;
                                        tmp.YdOrgTheoPnLString = DecimalToDisplay(tmp.YdOrgTheoPnL);
                                        tmp.D_YdOrgLongOI += greeks.Value.D_YdOrgLongOI;
                                        tmp.D_YdOrgShortOI += greeks.Value.D_YdOrgShortOI;

                                        // Estimated commission is a plain sum across accounts.
                                        tmp.EstCommission += greeks.Value.EstCommission;
                                    }
                                }
                            }
                        }
                    }
                }

                // When no greeks key matched the product, the summary rows are not touched and
                // keep their previous values.
                if (_month_dicSumPosGreek.Count > 0)
                {
                    string sUnderlying = null;

                    if (sSelectProduct.StartsWith("Stock"))
                        sUnderlying = sSelectProduct.Replace("Stock", "TC.S");

                    // Month rows are filled only for products that have an underlying mapping in
                    // PositionTrackerModule._mapUnderlying. Without one, sUnderlying stays null
                    // and the Total block below is skipped as well.
                    if (PositionTrackerModule._mapUnderlying.ContainsKey(sSelectProduct))
                    {
                        foreach (KeyValuePair<string, string> item in mapMonth)
                        {
                            // The underlying is looked up from the first month whose product has a
                            // mapping. It is then reused for every later month and for the Total
                            // block. Months are skipped until such a mapping is found.
                            if (Utility.IsNullOrEmpty(sUnderlying))
                            {
                                if (!PositionTrackerModule._mapUnderlying.ContainsKey(item.Value))
                                    continue;

                                sUnderlying = PositionTrackerModule._mapUnderlying[item.Value];
                            }

                            SumPosGreeks sumPosGreeks = null;

                            // A futures underlying is cut down to its first four dot-separated
                            // parts. For example, "TC.F.X.Y.Z" becomes "TC.F.X.Y". The shortened
                            // value is written back into sUnderlying, so later months and the
                            // Total key use it too.
                            if (sUnderlying.IndexOf("TC.F.") == 0)
                            {
                                string[] arrKey = sUnderlying.Split('.');
                                sUnderlying = string.Format("TC.F.{0}.{1}", arrKey[2], arrKey[3]);
                            }

                            // Aggregated keys are read here in the form "underlying-month". For
                            // example, underlying "TC.F.X.Y" and month key "M1" give
                            // "TC.F.X.Y-M1". A month with no such key leaves its rows unchanged.
                            string sKey = string.Format("{0}-{1}", sUnderlying, item.Key);

                            if (_month_dicSumPosGreek.ContainsKey(sKey))
                                sumPosGreeks = _month_dicSumPosGreek[sKey];

                            if (sumPosGreeks != null)
                            {
                                // The lock and the ToList snapshot keep these lookups apart from
                                // other code that locks MonthGreekSummaries. Each month's rows are
                                // found by Security equal to the month key, and the second
                                // argument of setMonthData differs for the "Day", "Position" and
                                // "Total" sections.
                                lock (MonthGreekSummaries)
                                {
                                    PositionSummary totalSumSummary = MonthGreekSummaries.ToList().FirstOrDefault(p => p.Security == item.Key && p.Section == "Day");
                                    setMonthData(totalSumSummary, sumPosGreeks, 2);

                                    PositionSummary totalSumData = MonthGreekSummaries.ToList().FirstOrDefault(p => p.Security == item.Key && p.Section == "Position");
                                    setMonthData(totalSumData, sumPosGreeks, 3);

                                    PositionSummary totalData = MonthGreekSummaries.ToList().FirstOrDefault(p => p.Security == item.Key && p.Section == "Total");
                                    setMonthData(totalData, sumPosGreeks, 1);
                                }
                            }
                        }
                    }

                    // The underlying's totals come from its "underlying-Total" key. When that key
                    // was not aggregated, a new SumPosGreeks is passed instead of skipping, so the
                    // Total rows are still rewritten rather than keeping the previous values.
                    if (!Utility.IsNullOrEmpty(sUnderlying))
                    {
                        SumPosGreeks totalSumPosGreeks = null;

                        string sKey = string.Format("{0}-Total", sUnderlying);

                        if (_month_dicSumPosGreek.ContainsKey(sKey))
                            totalSumPosGreeks = _month_dicSumPosGreek[sKey];
                        else
                            totalSumPosGreeks = new SumPosGreeks();

                        if (totalSumPosGreeks != null)
                        {
                            lock (MonthGreekSummaries)
                            {
                                // The three Total rows are found by Security "Total" and Sections
                                // "Sum", "Day" and "Position". Each gets the same totals with a
                                // different second argument to setMonthData.
                                PositionSummary totalSum = MonthGreekSummaries.FirstOrDefault(p => p.Security == "Total" && p.Section == "Sum");
                                setMonthData(totalSum, totalSumPosGreeks, 1);

                                PositionSummary totalSumData = MonthGreekSummaries.FirstOrDefault(p => p.Security == "Total" && p.Section == "Day");
                                setMonthData(totalSumData, totalSumPosGreeks, 2);

                                PositionSummary total = MonthGreekSummaries.FirstOrDefault(p => p.Security == "Total" && p.Section == "Position");
                                setMonthData(total, totalSumPosGreeks, 3);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a malformed product name or a missing dictionary key, ends
                // the update here. It is logged, and rows already written by this call keep their
                // new values.
                TcoreAPI.Logger.Exception(this, e);
            }
        }
        /// <summary>
        /// Stores the greeks that PositionTrackerView.mapMonthGreeks currently holds under the
        /// given account, then optionally asks for a month-greeks refresh. An account that is
        /// neither already in the store nor in m_listBrokerAcc is ignored, and no refresh is
        /// requested for it.
        /// </summary>
        public void updateMonthGreeks(string sAccount, bool bUpdate)
        {
            // The same lock guards the aggregation in DoUpdateMonthGreeks, so readers never see a
            // half-updated account dictionary.
            lock (_mapAccToMonthGreeks)
            {
                Dictionary<string, SumPosGreeks> _dicSumPosGreek = null;

                // An account already in the store reuses its dictionary. Keys that the incoming
                // data does not mention keep their old values.
                if (_mapAccToMonthGreeks.ContainsKey(sAccount))
                {
                    _dicSumPosGreek = _mapAccToMonthGreeks[sAccount];
                }
                else
                {
                    // Only broker accounts get a new entry. The new dictionary is empty, so it
                    // contains exactly the keys copied in just below.
                    if (m_listBrokerAcc.Contains(sAccount))
                    {
                        _dicSumPosGreek = new Dictionary<string, SumPosGreeks>();
                        _mapAccToMonthGreeks[sAccount] = _dicSumPosGreek;

                        foreach (string sKey in _dicSumPosGreek.Keys)
                            PositionTrackerModule.WriteLog("[_mapAccToMonthGreeks][" + sAccount + "]" + sKey, (int)NLoggerLevel.Error);

                    }
                    else
                        return;
                }

                // Each key is overwritten or added with the view's value. The SumPosGreeks
                // references themselves are stored, not copies made here.
                foreach (KeyValuePair<string, SumPosGreeks> sumPosGreek in PositionTrackerView.mapMonthGreeks)
                    _dicSumPosGreek[sumPosGreek.Key] = sumPosGreek.Value;
            }

            // Both flags are plain bools combined with &, so both are always evaluated. A refresh
            // is requested only when month greeks are enabled and the caller asked for one.
            if (_isMonthGreeks & bUpdate)
            {
                // The queued item is an empty month map.
                UpdateMonthGreeksQueue.Enqueue(new Dictionary<string, string>());

                // The worker is created and started on the first request. After that, the existing
                // instance is resumed instead of being replaced.
                if (monthGreeks_Update is null)
                {
                    monthGreeks_Update = new MonthGreeks_Update(this);
                    monthGreeks_Update.Start();
                }
                else
                {
                    monthGreeks_Update.Resume();
                }
            }
        }
    }
}
