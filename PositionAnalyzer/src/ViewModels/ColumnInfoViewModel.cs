using Prism.Mvvm;

namespace PositionAnalyzer.ViewModels
{
    /// <summary>A column of the positions grid in the column chooser: its name and whether it is shown.</summary>
    public class ColumnInfoViewModel : BindableBase
    {
        public ColumnInfoViewModel(string name, bool visible)
        {
            Name = name;
            _visible = visible;
        }

        public string Name { get; }

        private bool _visible;
        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }
    }
}
