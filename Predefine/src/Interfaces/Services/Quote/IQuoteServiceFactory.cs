/*
 * Returns an IQuoteService, by name or through the parameterless overload.
 */
namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    public interface IQuoteServiceFactory
    {
        IQuoteService FetchQuoteService(string name);
        IQuoteService FetchQuoteService();
    }
}
