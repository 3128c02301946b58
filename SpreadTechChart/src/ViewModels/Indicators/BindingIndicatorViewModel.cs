/*
 * Base for indicators drawn against a price indicator. The constructor hooks the subclass's
 * UpdateData to the price indicator's UpdateData event, and OnRemoveIndicator unhooks it. A period
 * change stores the new PeriodType and redraws at once. GetPeriodData cuts a series down to the
 * records on period boundaries.
 */
using SpreadTechChart.Enums;
using SpreadTechChart.Models;
using SpreadTechChart.ViewModels.Indicators.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SpreadTechChart.ViewModels.Indicators
{
    /// <summary>
    /// 綁定（依附）於主指標的副指標
    /// </summary>
    internal abstract class BindingIndicatorViewModel : IndicatorViewModelBase, IUpdatePeriodType
    {
        protected readonly PriceIndicatorViewModel _bindingIndicator;

        /// <summary>
        /// Takes the number of fake records to draw, and is called both by the price indicator's
        /// event and by UpdatePeriodType.
        /// </summary>
        protected abstract void UpdateData(int fakeDataCount);

        public BindingIndicatorViewModel(PriceIndicatorViewModel bindingIndicator, string title, PeriodType periodType)
            : base(title, periodType)
        {
            _bindingIndicator = bindingIndicator ?? throw new ArgumentNullException($"{nameof(bindingIndicator)} must not be null.");
            _bindingIndicator.UpdateData += UpdateData;
        }

        public void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            PeriodType = newPeriodType;
            // The one-day period asks for no fake records, while other periods reuse the price
            // indicator's FakeDataCount.
            UpdateData(PeriodType == PeriodType.OneDay ? 0 : _bindingIndicator.FakeDataCount);
        }

        protected List<DataModel> GetPeriodData(List<DataModel> datas)
        {
            if (datas.Count == 0)
                return null;

            // A record stays if the period is one day, its year is below 100, its minute is a
            // multiple of the period's value, or it has the last record's time. With a five-minute
            // period, minute 10 stays and minute 12 is dropped unless it is last.
            var list = datas.Where(i => PeriodType == PeriodType.OneDay
                || i.TradingTime.Year < 100
                || i.TradingTime.Minute % (int)PeriodType == 0
                || i.TradingTime == datas.Last().TradingTime).ToList();

            if ((int)PeriodType != 0 && PeriodType != PeriodType.OneDay)
            {
                // The last kept record is moved in place, so the caller's DataModel changes too:
                // at minute 12 with a five-minute period the residue is 2, and 3 minutes are added
                // to reach minute 15.
                var timeResidue = list.Last().TradingTime.Minute % (int)PeriodType;
                if (timeResidue != 0)
                    list.Last().TradingTime = list.Last().TradingTime.AddMinutes((int)PeriodType - timeResidue);
            }

            return list;
        }

        protected override void OnRemoveIndicator()
        {
            // Unhooking before the base cleanup stops the price indicator from calling into a
            // removed indicator.
            _bindingIndicator.UpdateData -= UpdateData;
            base.OnRemoveIndicator();
        }
    }
}
