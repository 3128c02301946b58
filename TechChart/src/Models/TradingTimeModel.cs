/*
 * Plain holder of an open time and a close time, with no check between them.
 */
using System;

namespace TechChart.Models
{
	public class TradingTimeModel
	{
		public TradingTimeModel()
		{
		}

		public DateTime OpenTime { get; set; }

		public DateTime CloseTime { get; set; }
	}
}
