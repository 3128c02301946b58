/*
 * Two theme choices, Star and Moon, matched by ThemeColorToBooleanConverter.
 */
namespace QuikVol.Enums
{
    public enum ThemeColor
    {
        Star,
        Moon
    }
}
