/*
 * Holds a grid cell's row, type and real row, and exposes SelectedType, which equals the cell's
 * type only while its row is the selected one and is -1 otherwise. Each property setter raises
 * PropertyChanged only when its value actually changes, so bound views refresh just the cells
 * whose state flips.
 */
using System.ComponentModel;


namespace PositionMonitor.DataModels
{
    public class GridDataInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // With no handler attached, nothing is raised.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        #region Private member data of properties

        /// <summary>
        /// A value of -1 means unset; SelectedType stays -1 until a matching row is selected.
        /// </summary>
        private int _Row = -1;
        private int _SelectedType = -1;
        private int _Type = -1;
        private int _RealRow = -1;

        #endregion

        public GridDataInfo(int nRow, int nType, int RealRow)
        {
            _Row = nRow;
            _Type = nType;
            _RealRow = RealRow;
        }
        /// <summary>
        /// 根据选择的 Row 设置选择
        /// </summary>
        public void SetColumnGridSelectIndex(int nIdx)
        {
            // For example, with Row 3 and Type 2, passing 3 sets SelectedType to 2, and any other
            // index sets it to -1.
            if(_Row == nIdx)
            {
                SelectedType = _Type;
                return;
            }
            SelectedType = -1;
        }

        #region Properties

        public int SelectedType
        {
            get { return _SelectedType; }
            set
            {
                // Returning early skips the notification when the value has not changed.
                if (_SelectedType == value)
                    return;

                _SelectedType = value;
                Notify("SelectedType");
            }
        }

        public int Row
        {
            get { return _Row; }
            set
            {
                if (_Row == value)
                    return;

                _Row = value;
                Notify("Row");
            }
        }

        public int RealRow
        {
            get { return _RealRow; }
            set
            {
                if (_RealRow == value)
                    return;

                _RealRow = value;
                Notify("RealRow");
            }
        }

        #endregion
    }
}
