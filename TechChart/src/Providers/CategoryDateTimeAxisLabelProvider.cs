/*
 * Formats category-axis DateTime values as text with a configurable format string, returning null
 * for values outside a fixed early lower bound and a movable upper bound so those ticks get no
 * label. Cursor labels go through the same formatting and range check.
 */
using System;
using SciChart.Charting.Model;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace TechChart.Providers
{
    class CategoryDateTimeAxisLabelProvider : LabelProviderBase
    {
        private string _dataFormat;
        private readonly DateTime _referenceLowerBound = DateTime.Parse("0003/01/01");
        /// <summary>
        /// Starts one month past construction time; SetUpperBound replaces it.
        /// </summary>
        private DateTime _referenceUpperBound = DateTime.Now.AddMonths(1);

        public CategoryDateTimeAxisLabelProvider(string dataFormat)
        {
            this._dataFormat = dataFormat;
        }

        public CategoryDateTimeAxisLabelProvider() : this("yyyy/MM/dd HH:mm")
        {
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            this.FormatLabel(dataValue);
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // Both bounds are inclusive, and the value must be a DateTime or the cast throws.
            if ((DateTime)dataValue < _referenceLowerBound || (DateTime)dataValue > _referenceUpperBound)
            {
                return null;
            }

            return ((DateTime)dataValue).ToString(_dataFormat);
        }

        public void SetUpperBound(DateTime referecneUpperBound)
        {
            _referenceUpperBound = referecneUpperBound;
        }

        public void SetTheLabelFormat(string labelFormat)
        {
            _dataFormat = labelFormat;
        }
    }
}
