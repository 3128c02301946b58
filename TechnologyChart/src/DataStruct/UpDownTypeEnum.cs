/*
 * Up, down or flat, numbered from 1, so default 0 names none.
 */
namespace TechnologyChart.DataStruct
{
    public enum UpDownTypeEnum
    {
        Up = 1,
        Down = 2,
        Flat = 3,
    }
}
