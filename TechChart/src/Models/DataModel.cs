/*
 * One time-stamped value. Value starts as NaN, so an unset point can be told apart from zero.
 */
using System;

namespace TechChart.Models
{
    public class DataModel
    {
        public double Value { get; set; }

        public DateTime TradingTime { get; set; }

        public DataModel()
        {
            Value = double.NaN;
        }
    }
}
