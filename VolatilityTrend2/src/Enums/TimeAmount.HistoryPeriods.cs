/*
 * Eight period choices; declaration order fixes their values 0 to 7.
 */
namespace VolatilityTrend2.Enums
{
    enum TimeAmount
    {
        Period_1mo,
        Period_3mo,
        Period_6mo,
        Period_1y,
        Period_2y,
        Period_4y,
        Period_8y,
        Period_all
    }
}
