/*
 * Returns an IOrderService, looked up by name or through the parameterless overload.
 */
namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IOrderServiceFactory
    {
        IOrderService FetchOrderService(string name);
        IOrderService FetchOrderService();
    }
}
