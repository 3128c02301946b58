/*
 * Base class for indicators computed from a price indicator's data. The constructor subscribes
 * UpdateData and ResetData to that indicator's update and reset actions, so each change in the
 * source either recomputes this indicator or clears it. OnRemoveIndicator detaches both handlers
 * before the base class handles removal. Subclasses implement UpdateData and call GetPeriodData to
 * thin their output to the chart's bar period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TechChart.Annotations;
using TechChart.Enums;
using TechChart.Models;

namespace TechChart.ViewModels.Indicators
{
    abstract class BindingIndicatorViewModel : IndicatorViewModelBase
    {

        protected readonly PriceIndicatorViewModel BindingIndicator;

        protected abstract void UpdateData();

        #region constructor
        public BindingIndicatorViewModel(PriceIndicatorViewModel bindingIndicator,
            string title, PeriodType periodType) : base(title, periodType)
        {
            // A null source is rejected here, so BindingIndicator is non-null for the whole life
            // of the object.
            BindingIndicator = bindingIndicator ?? throw new ArgumentNullException("bindingIndicator must not be null.");
            BindingIndicator.UpdateDataAction += UpdateData;
            BindingIndicator.ResetDataAction += ResetData;
        }
        #endregion

        public override void UpdatePeriodType(PeriodType oldPeriodType, PeriodType newPeriodType)
        {
            PeriodType = newPeriodType;
            UpdateData();
        }

        protected List<DataModel> GetPeriodData(List<DataModel> datas)
        {
            if (datas.Count == 0)
                return null;
            // Every point is kept on daily bars. Otherwise a point is kept if its year is below
            // 100, if its minute is a multiple of the period value, or if its time equals the
            // final point's time.
            List<DataModel> newDatas =
                (from i in datas
                 where 
                 (PeriodType == PeriodType.OneDay || i.TradingTime.Year < 100 || i.TradingTime.Minute % (int)PeriodType == 0)
                    || i.TradingTime == datas.Last().TradingTime
                 select i).ToList();

            if (PeriodType != PeriodType.OneDay && PeriodType != PeriodType.None)
            {
                // Rounds the last point's time up to the period boundary: for a period value of 5,
                // 10:12 gives 12 % 5 = 2 and becomes 10:15. This writes to the DataModel object
                // itself, which the input list also holds.
                int lastMinute = newDatas.Last().TradingTime.Minute % (int)PeriodType;
                if (lastMinute != 0)
                    newDatas.Last().TradingTime = newDatas.Last().TradingTime.AddMinutes((int)PeriodType - lastMinute);
            }

            return newDatas;
        }

        protected override void OnRemoveIndicator()
        {
            BindingIndicator.UpdateDataAction -= UpdateData;
            BindingIndicator.ResetDataAction -= ResetData;
            base.OnRemoveIndicator();
        }
    }
}
