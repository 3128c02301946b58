using Prism.Mvvm;

namespace Puzzle.Predefine.Common
{
    /// <summary>
    /// One checkable entry of the filter dialog; the dialog shows its text and binds IsSelected.
    /// </summary>
    public class SimpleListItem : BindableBase
    {
        private bool _isSelected;

        public SimpleListItem(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
