/*
 * Builds a spread's symbol and pushes its settings to the service.
 */
using QuikVol.Models;

namespace QuikVol.Interfaces
{
    interface ISpread
    {
        string GetSpreadSymbol(SpreadInfo spreadInfo);
        void EditSpreadSetting(SpreadInfo spreadInfo);
    }
}
