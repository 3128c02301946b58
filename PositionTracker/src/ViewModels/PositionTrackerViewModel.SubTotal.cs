namespace PositionTracker.ViewModels
{
    public partial class PositionTrackerViewModel
    {
        /// <summary>
        /// The job of SubTotalSummary_Update: takes every request that AddCalcSubTotalQueue queued
        /// and, when there was one, runs the contract-summary pass once for all of them.
        /// </summary>
        public void CalcSubTotal()
        {
            bool queued = false;
            while (CalcSubTotalQueue.TryDequeue(out int type))
            {
                queued = true;
            }
            if (queued)
            {
                DoUpdateContractSummary();
            }
        }
    }
}
