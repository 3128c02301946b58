/*
 * Position row view model that differs from its base only in that IsTopMost always returns true.
 */
using CombPositionModule.Models;

namespace CombPositionModule.ViewModels
{
    public class SummaryPositionDataViewModel : PositionDataViewModel
    {
        public SummaryPositionDataViewModel() : base()
        {

        }

        public override bool IsTopMost
        {
            get { return true; }
        }
    }
}
