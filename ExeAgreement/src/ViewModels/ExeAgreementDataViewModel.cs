/*
 * Holds one grid row as the account key plus fifty string columns kept in one array, behind
 * properties Col0 to Col49 that a grid can bind to. The constructor and every setter go through
 * SetCol, which stores a value only when it differs and then calls OnPropertyChanged with the
 * column property's name. The property names and the "Col" + index string must stay in step, or
 * bound cells stop updating.
 */
namespace ExeAgreement.ViewModels
{
    /// <summary>
    /// One row of the agreements grid read from the result file: the account key it belongs to
    /// and up to fifty columns, shown as the file's header names them (Col0 is the symbol).
    /// </summary>
    public class ExeAgreementDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed at fifty slots indexed 0 to 49, and every slot starts null.
        /// </summary>
        private readonly string[] m_cols = new string[50];

        /// <summary>
        /// Takes all fifty columns by position; a null argument leaves its slot null and raises no
        /// notification.
        /// </summary>
        public ExeAgreementDataViewModel(string account, string col0, string col1, string col2, string col3, string col4, string col5, string col6, string col7, string col8, string col9, string col10, string col11, string col12, string col13, string col14, string col15, string col16, string col17, string col18, string col19, string col20, string col21, string col22, string col23, string col24, string col25, string col26, string col27, string col28, string col29, string col30, string col31, string col32, string col33, string col34, string col35, string col36, string col37, string col38, string col39, string col40, string col41, string col42, string col43, string col44, string col45, string col46, string col47, string col48, string col49)
        {
            Account = account;
            // The array keeps the parameters' order, so values[i] becomes Col{i}. For example,
            // col3 "abc" sets m_cols[3] and raises "Col3", because the slot was null.
            string[] values = { col0, col1, col2, col3, col4, col5, col6, col7, col8, col9, col10, col11, col12, col13, col14, col15, col16, col17, col18, col19, col20, col21, col22, col23, col24, col25, col26, col27, col28, col29, col30, col31, col32, col33, col34, col35, col36, col37, col38, col39, col40, col41, col42, col43, col44, col45, col46, col47, col48, col49 };
            for (int i = 0; i < values.Length; i++)
            {
                SetCol(i, values[i]);
            }
        }

        /// <summary>
        /// The "BrokerId-AccountId" key of the file the row came from.
        /// </summary>
        public string Account { get; private set; }

        /// <summary>
        /// Each property reads its slot directly and writes through SetCol with the same index, so
        /// a setter and the name it raises refer to the same column.
        /// </summary>
        public string Col0 { get { return m_cols[0]; } set { SetCol(0, value); } }
        public string Col1 { get { return m_cols[1]; } set { SetCol(1, value); } }
        public string Col2 { get { return m_cols[2]; } set { SetCol(2, value); } }
        public string Col3 { get { return m_cols[3]; } set { SetCol(3, value); } }
        public string Col4 { get { return m_cols[4]; } set { SetCol(4, value); } }
        public string Col5 { get { return m_cols[5]; } set { SetCol(5, value); } }
        public string Col6 { get { return m_cols[6]; } set { SetCol(6, value); } }
        public string Col7 { get { return m_cols[7]; } set { SetCol(7, value); } }
        public string Col8 { get { return m_cols[8]; } set { SetCol(8, value); } }
        public string Col9 { get { return m_cols[9]; } set { SetCol(9, value); } }
        public string Col10 { get { return m_cols[10]; } set { SetCol(10, value); } }
        public string Col11 { get { return m_cols[11]; } set { SetCol(11, value); } }
        public string Col12 { get { return m_cols[12]; } set { SetCol(12, value); } }
        public string Col13 { get { return m_cols[13]; } set { SetCol(13, value); } }
        public string Col14 { get { return m_cols[14]; } set { SetCol(14, value); } }
        public string Col15 { get { return m_cols[15]; } set { SetCol(15, value); } }
        public string Col16 { get { return m_cols[16]; } set { SetCol(16, value); } }
        public string Col17 { get { return m_cols[17]; } set { SetCol(17, value); } }
        public string Col18 { get { return m_cols[18]; } set { SetCol(18, value); } }
        public string Col19 { get { return m_cols[19]; } set { SetCol(19, value); } }
        public string Col20 { get { return m_cols[20]; } set { SetCol(20, value); } }
        public string Col21 { get { return m_cols[21]; } set { SetCol(21, value); } }
        public string Col22 { get { return m_cols[22]; } set { SetCol(22, value); } }
        public string Col23 { get { return m_cols[23]; } set { SetCol(23, value); } }
        public string Col24 { get { return m_cols[24]; } set { SetCol(24, value); } }
        public string Col25 { get { return m_cols[25]; } set { SetCol(25, value); } }
        public string Col26 { get { return m_cols[26]; } set { SetCol(26, value); } }
        public string Col27 { get { return m_cols[27]; } set { SetCol(27, value); } }
        public string Col28 { get { return m_cols[28]; } set { SetCol(28, value); } }
        public string Col29 { get { return m_cols[29]; } set { SetCol(29, value); } }
        public string Col30 { get { return m_cols[30]; } set { SetCol(30, value); } }
        public string Col31 { get { return m_cols[31]; } set { SetCol(31, value); } }
        public string Col32 { get { return m_cols[32]; } set { SetCol(32, value); } }
        public string Col33 { get { return m_cols[33]; } set { SetCol(33, value); } }
        public string Col34 { get { return m_cols[34]; } set { SetCol(34, value); } }
        public string Col35 { get { return m_cols[35]; } set { SetCol(35, value); } }
        public string Col36 { get { return m_cols[36]; } set { SetCol(36, value); } }
        public string Col37 { get { return m_cols[37]; } set { SetCol(37, value); } }
        public string Col38 { get { return m_cols[38]; } set { SetCol(38, value); } }
        public string Col39 { get { return m_cols[39]; } set { SetCol(39, value); } }
        public string Col40 { get { return m_cols[40]; } set { SetCol(40, value); } }
        public string Col41 { get { return m_cols[41]; } set { SetCol(41, value); } }
        public string Col42 { get { return m_cols[42]; } set { SetCol(42, value); } }
        public string Col43 { get { return m_cols[43]; } set { SetCol(43, value); } }
        public string Col44 { get { return m_cols[44]; } set { SetCol(44, value); } }
        public string Col45 { get { return m_cols[45]; } set { SetCol(45, value); } }
        public string Col46 { get { return m_cols[46]; } set { SetCol(46, value); } }
        public string Col47 { get { return m_cols[47]; } set { SetCol(47, value); } }
        public string Col48 { get { return m_cols[48]; } set { SetCol(48, value); } }
        public string Col49 { get { return m_cols[49]; } set { SetCol(49, value); } }

        private void SetCol(int index, string value)
        {
            // String equality compares contents, so setting the same text again raises nothing,
            // and null to null is also skipped. An index outside 0 to 49 throws
            // IndexOutOfRangeException.
            if (m_cols[index] == value)
                return;
            m_cols[index] = value;
            // The name is built from the index and must match a property declared above; for index
            // 12 it is "Col12".
            OnPropertyChanged("Col" + index);
        }
    }
}
