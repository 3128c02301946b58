/*
 * Position whose constructor marks it as simulated by setting IsSim after base construction.
 */
using Puzzle.Predefine.Constants;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class SimPosition : Position
    {
        public SimPosition() : base()
        {
            IsSim = true;
        }
    }
}
