/*
 * Reports which CursorTypeEnum value the mouse cursor should use.
 */
using TechnologyChart.DataStruct;

namespace TechnologyChart.Interface
{
    public interface IMouseCursorProvider
    {
        CursorTypeEnum CursorType { get; }
    }
}
