/*
 * Groups a classification with a list of numanddata entries and a string-keyed decimal map.
 */
using System.Collections.Generic;

namespace PositionTracker
{
	public class DetailMonitor
	{
		public DetailMonitorClassification Classification = DetailMonitorClassification.Non;

		public List<numanddata> RankList = new List<numanddata>();

		public Dictionary<string, decimal> mapData = new Dictionary<string, decimal>();
	}
}
