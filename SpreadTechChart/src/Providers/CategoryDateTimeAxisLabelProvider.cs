/*
 * Formats DateTime axis and cursor labels with a configurable pattern. It returns null for values
 * before the fixed lower bound or after the upper bound. The upper bound starts one month after
 * construction and can be moved with SetUpperBound.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace SpreadTechChart.Providers
{
    class CategoryDateTimeAxisLabelProvider : LabelProviderBase
    {
        private readonly DateTime _referenceLowerBound = DateTime.Parse("0003/01/01");
        private DateTime _referenceUpperBound = DateTime.Now.AddMonths(1);
        private string _dataFormat;
        public CategoryDateTimeAxisLabelProvider()
        {
            // Default pattern. SetTheLabelFormat replaces it for every later label.
            _dataFormat = "yyyy/MM/dd HH:mm";
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // dataValue must be a DateTime, or the cast throws. With the default pattern, an
            // in-range value comes out as "yyyy/MM/dd HH:mm".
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
