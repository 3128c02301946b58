/*
 * Extends the checkbox tree node with a vol shock value, a grouping key, symbol info and an edit
 * button visibility, so it inherits the parent and child check propagation. Each of these setters
 * raises its change notification on every assignment, even when the value is unchanged.
 */
using System.Windows;
using Puzzle.Predefine.Domains;

namespace PositionAnalyzerPortfolio.Model
{
    public class VolShocksFiltersModel : CheckItem
    {
        private int _volShocks;
        private string _groupingKey;
        private SymbolInfoBase _symbolInfoBase;
        private Visibility _editButtonVisibility;

        public int VolShocks
        {
            get => _volShocks;
            set
            {
                _volShocks = value;
                RaisePropertyChanged(nameof(VolShocks));
            }
        }

        public string GroupingKey
        {
            get => _groupingKey;
            set
            {
                _groupingKey = value;
                RaisePropertyChanged(nameof(GroupingKey));
            }
        }

        public SymbolInfoBase SymbolInfoBase
        {
            get => _symbolInfoBase;
            set
            {
                _symbolInfoBase = value;
                RaisePropertyChanged(nameof(SymbolInfoBase));
            }
        }

        public Visibility EditButtonVisibility
        {
            get => _editButtonVisibility;
            set
            {
                _editButtonVisibility = value;
                RaisePropertyChanged(nameof(EditButtonVisibility));
            }
        }

        /// <summary>
        /// The parent is only recorded here; to count toward the parent's checked state, this item
        /// must also be added to the parent's Children. The edit button starts hidden.
        /// </summary>
        public VolShocksFiltersModel(CheckItem parent) : base(parent)
        {
            EditButtonVisibility = Visibility.Collapsed;
        }
    }
}
