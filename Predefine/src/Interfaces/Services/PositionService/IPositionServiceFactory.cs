/*
 * Returns an IPositionService, either by name or through the parameterless overload.
 */
namespace Puzzle.Predefine.Interfaces.Services.PositionService
{
    public interface IPositionServiceFactory
    {
        IPositionService FetchPositionService(string name);
        IPositionService FetchPositionService();
    }
}
