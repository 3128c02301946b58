/*
 * Holds one row of a general query's result as plain strings: a sub-account plus fifty numbered
 * column slots, all filled once through the constructor. The type does no parsing, conversion or
 * checking, so what each ColN means comes only from the field order the caller passes in.
 */
namespace Order
{
    /// <summary>
    /// One row of a general query's result (HistoryReport, Statement, RiskPosition): the sub-account it belongs to and
    /// up to 50 columns in the query's field order, bound by the grids as Col0..Col49.
    /// </summary>
    public class CommonGenerayQueryData
    {
        /// <summary>
        /// Every argument is positional, and the caller must pass all 51 even when a query has
        /// fewer fields. For example, a query with three fields passes them as col0..col2 and pads
        /// col3..col49 with its own filler, which then sits in Col3..Col49. Values, null included,
        /// are stored exactly as given.
        /// </summary>
        public CommonGenerayQueryData(
            string subAccount,
            string col0,
            string col1,
            string col2,
            string col3,
            string col4,
            string col5,
            string col6,
            string col7,
            string col8,
            string col9,
            string col10,
            string col11,
            string col12,
            string col13,
            string col14,
            string col15,
            string col16,
            string col17,
            string col18,
            string col19,
            string col20,
            string col21,
            string col22,
            string col23,
            string col24,
            string col25,
            string col26,
            string col27,
            string col28,
            string col29,
            string col30,
            string col31,
            string col32,
            string col33,
            string col34,
            string col35,
            string col36,
            string col37,
            string col38,
            string col39,
            string col40,
            string col41,
            string col42,
            string col43,
            string col44,
            string col45,
            string col46,
            string col47,
            string col48,
            string col49)
        {
            // SubAccount is kept apart from the numbered columns, so it never shifts which query
            // field lands in Col0.
            SubAccount = subAccount;
            // Each colN goes straight into ColN with no trimming or conversion. If two arguments
            // are swapped, the two grid columns silently swap with them.
            Col0 = col0;
            Col1 = col1;
            Col2 = col2;
            Col3 = col3;
            Col4 = col4;
            Col5 = col5;
            Col6 = col6;
            Col7 = col7;
            Col8 = col8;
            Col9 = col9;
            Col10 = col10;
            Col11 = col11;
            Col12 = col12;
            Col13 = col13;
            Col14 = col14;
            Col15 = col15;
            Col16 = col16;
            Col17 = col17;
            Col18 = col18;
            Col19 = col19;
            Col20 = col20;
            Col21 = col21;
            Col22 = col22;
            Col23 = col23;
            Col24 = col24;
            Col25 = col25;
            Col26 = col26;
            Col27 = col27;
            Col28 = col28;
            Col29 = col29;
            Col30 = col30;
            Col31 = col31;
            Col32 = col32;
            Col33 = col33;
            Col34 = col34;
            Col35 = col35;
            Col36 = col36;
            Col37 = col37;
            Col38 = col38;
            Col39 = col39;
            Col40 = col40;
            Col41 = col41;
            Col42 = col42;
            Col43 = col43;
            Col44 = col44;
            Col45 = col45;
            Col46 = col46;
            Col47 = col47;
            Col48 = col48;
            Col49 = col49;
        }

        /// <summary>
        /// These are plain auto-properties and the class does not implement INotifyPropertyChanged.
        /// A value set after the row is bound therefore shows in a grid only when that grid
        /// refreshes.
        /// </summary>
        public string SubAccount { get; set; }
        /// <summary>
        /// Slots count from zero: the query field at index i goes in Col{i}, so the first field is
        /// Col0.
        /// </summary>
        public string Col0 { get; set; }
        public string Col1 { get; set; }
        public string Col2 { get; set; }
        public string Col3 { get; set; }
        public string Col4 { get; set; }
        public string Col5 { get; set; }
        public string Col6 { get; set; }
        public string Col7 { get; set; }
        public string Col8 { get; set; }
        public string Col9 { get; set; }
        public string Col10 { get; set; }
        public string Col11 { get; set; }
        public string Col12 { get; set; }
        public string Col13 { get; set; }
        public string Col14 { get; set; }
        public string Col15 { get; set; }
        public string Col16 { get; set; }
        public string Col17 { get; set; }
        public string Col18 { get; set; }
        public string Col19 { get; set; }
        public string Col20 { get; set; }
        public string Col21 { get; set; }
        public string Col22 { get; set; }
        public string Col23 { get; set; }
        public string Col24 { get; set; }
        public string Col25 { get; set; }
        public string Col26 { get; set; }
        public string Col27 { get; set; }
        public string Col28 { get; set; }
        public string Col29 { get; set; }
        public string Col30 { get; set; }
        public string Col31 { get; set; }
        public string Col32 { get; set; }
        public string Col33 { get; set; }
        public string Col34 { get; set; }
        public string Col35 { get; set; }
        public string Col36 { get; set; }
        public string Col37 { get; set; }
        public string Col38 { get; set; }
        public string Col39 { get; set; }
        public string Col40 { get; set; }
        public string Col41 { get; set; }
        public string Col42 { get; set; }
        public string Col43 { get; set; }
        public string Col44 { get; set; }
        public string Col45 { get; set; }
        public string Col46 { get; set; }
        public string Col47 { get; set; }
        public string Col48 { get; set; }
        /// <summary>
        /// Col49 is the last slot, so a query's 51st field and any later ones have no place in this
        /// row.
        /// </summary>
        public string Col49 { get; set; }
    }
}
