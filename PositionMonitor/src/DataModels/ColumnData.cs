using System.ComponentModel;

namespace PositionMonitor.DataModels
{
    /// <summary>
    /// One value column in the column settings: its name, shown or not, place, source tag, bold and
    /// alignment (0 left, 1 centre, 2 right).
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ColumnData(string name, bool check)
        {
            Name = name;
            Check = check;
        }

        public string Name { get; set; }

        private bool _check;
        public bool Check
        {
            get { return _check; }
            set { _check = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Check))); }
        }

        public int DisplayIndex { get; set; }
        public int Tag { get; set; }
        public bool Bold { get; set; }
        public int Alignment { get; set; } = 2;
    }
}
