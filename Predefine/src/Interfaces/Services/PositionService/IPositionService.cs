namespace Puzzle.Predefine.Interfaces.Services.PositionService
{
    /// <summary>
    /// A position service as IPositionServiceFactory hands it out.
    /// </summary>
    public interface IPositionService
    {
    }
}
