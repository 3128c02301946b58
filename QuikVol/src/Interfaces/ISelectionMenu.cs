/*
 * Lets a menu list its entries and resolve a picked key to a symbol.
 */
using System.Collections.ObjectModel;
using QuikVol.Models;

namespace QuikVol.Interfaces
{
    interface ISelectionMenu
    {
        void InitializeSelectionMenuInfos(in ObservableCollection<SelectionMenuInfo> selectionMenuInfos);

        string GetSymbolByKey(string key);
    }
}
