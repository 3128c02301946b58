/*
 * Defines one hold-limit row as a bare property bag shaped exactly like the other Query*Data rows.
 * The classes share no base type or interface, so a helper written for one shape must still be
 * written or made generic for each class.
 */
namespace QueryHoldLimit.Model
{
    /// <summary>
    /// One row of the hold-limit query reply: the fifty text cells Col0 to Col49 a reply line is split into, and the row height.
    /// QueryHoldLimitDataViewModel reads and writes it.
    /// </summary>
    public class QueryHoldLimitData
    {
        /// <summary>
        /// Every cell is a string, and default string comparison is not numeric, so "100" and "99"
        /// order by their first characters unless parsed first.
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
        /// <summary>
        /// Auto-properties accept null, empty and any other text alike; nothing here trims, parses
        /// or rejects a value.
        /// </summary>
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
        public string Col49 { get; set; }
        /// <summary>
        /// RowHeight is an int, so a fractional height cannot be stored; unset, it reads 0.
        /// </summary>
        public int RowHeight { get; set; }
    }
}
