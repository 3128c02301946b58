/*
 * A bindable token of a formula being edited, holding display content, value and kind. Only
 * IsSelectedToEdit raises change notifications.
 */
using IntercommoditySpread.Enums;
using Prism.Mvvm;

namespace IntercommoditySpread.Models
{
    internal class FormulaItem : BindableBase
    {
        private bool _isSelectedToEdit;
        
        public string Content { get; set; }
        public string Value { get; set; }
        public FormulaItemType Type { get; set; }

        public bool IsSelectedToEdit
        {
            get => _isSelectedToEdit;
            set
            {
                // An equal value returns early, so no redundant notification fires.
                if(_isSelectedToEdit == value)
                {
                    return;
                }

                _isSelectedToEdit = value;
                RaisePropertyChanged();
            }
        }
    }
}
