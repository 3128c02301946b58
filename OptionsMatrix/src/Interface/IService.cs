/*
 * Bundles the order and quote services a row subscribes to.
 */
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace OptionsMatrix.Interface
{
    public interface IService
    {
        IOrderService OrderService { get; }
        IQuoteService QuoteService { get; }
    }
}
