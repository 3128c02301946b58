/*
 * Pairs a position with a decimal value that starts at minus one billion.
 */
namespace PositionTracker
{
	public class numanddata
	{
		public PositionData PData;

		public decimal Value = new decimal(-1000000000);
	}
}
