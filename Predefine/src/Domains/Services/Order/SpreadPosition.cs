/*
 * Position whose constructor marks it as a spread by setting IsSpread after base construction.
 */
using Puzzle.Predefine.Constants;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class SpreadPosition : Position
    {
        public SpreadPosition() : base()
        {
            IsSpread = true;
        }
    }
}
