/*
 * Holds one hundred text cells, Col0 to Col99, that announce their own changes: every setter hands
 * its backing field to Prism's BindableBase.SetProperty, which stores the new value and raises
 * PropertyChanged with the property's name only when the value differs. Because changes are pushed
 * by event, one instance can stay bound and be refreshed cell by cell instead of being replaced.
 * There are no methods and no rules that link cells; each is independent.
 */
using Prism.Mvvm;

namespace QueryMargin.ViewModels
{
    /// <summary>
    /// The one grid row of the margin widget: QueryMarginViewModel.UpdateMarginData writes the value of
    /// header column i into Col&lt;i&gt; (Col0 to Col99), and the grid column i binds to it.
    /// </summary>
    public class CommonBindingData : BindableBase
    {
        /// <summary>
        /// Each backing field starts null, so a cell never written reads null; SetProperty treats
        /// null and "" as different, so writing "" to a fresh cell still raises PropertyChanged for
        /// it.
        /// </summary>
        private string _col0;
        /// <summary>
        /// SetProperty compares with the default equality for string, which is ordinal: writing
        /// "100" over "100" changes nothing and raises no event, while "101" over "100" stores the
        /// new text and raises PropertyChanged named Col0, taken from the calling member's name.
        /// </summary>
        public string Col0 { get { return _col0; } set { SetProperty(ref _col0, value); } }
        private string _col1;
        /// <summary>
        /// The event name comes from the calling property, not from the field, so each setter must
        /// pass its own field: a Col1 setter that passed _col0 would change Col0's value while
        /// announcing Col1, and bindings to Col0 would miss it.
        /// </summary>
        public string Col1 { get { return _col1; } set { SetProperty(ref _col1, value); } }
        private string _col2;
        public string Col2 { get { return _col2; } set { SetProperty(ref _col2, value); } }
        private string _col3;
        public string Col3 { get { return _col3; } set { SetProperty(ref _col3, value); } }
        private string _col4;
        public string Col4 { get { return _col4; } set { SetProperty(ref _col4, value); } }
        private string _col5;
        /// <summary>
        /// The bool that SetProperty returns is ignored; no setter raises changes for another
        /// property or does any follow-up work, so writing one cell never touches another.
        /// </summary>
        public string Col5 { get { return _col5; } set { SetProperty(ref _col5, value); } }
        private string _col6;
        public string Col6 { get { return _col6; } set { SetProperty(ref _col6, value); } }
        private string _col7;
        public string Col7 { get { return _col7; } set { SetProperty(ref _col7, value); } }
        private string _col8;
        public string Col8 { get { return _col8; } set { SetProperty(ref _col8, value); } }
        private string _col9;
        public string Col9 { get { return _col9; } set { SetProperty(ref _col9, value); } }
        private string _col10;
        /// <summary>
        /// Names are not zero-padded, so the cell for index 10 is Col10, built as "Col" + 10;
        /// sorting the names as text would put Col10 before Col2, so code that maps positions to
        /// names must use the numeric index.
        /// </summary>
        public string Col10 { get { return _col10; } set { SetProperty(ref _col10, value); } }
        private string _col11;
        public string Col11 { get { return _col11; } set { SetProperty(ref _col11, value); } }
        private string _col12;
        public string Col12 { get { return _col12; } set { SetProperty(ref _col12, value); } }
        private string _col13;
        public string Col13 { get { return _col13; } set { SetProperty(ref _col13, value); } }
        private string _col14;
        public string Col14 { get { return _col14; } set { SetProperty(ref _col14, value); } }
        private string _col15;
        public string Col15 { get { return _col15; } set { SetProperty(ref _col15, value); } }
        private string _col16;
        public string Col16 { get { return _col16; } set { SetProperty(ref _col16, value); } }
        private string _col17;
        public string Col17 { get { return _col17; } set { SetProperty(ref _col17, value); } }
        private string _col18;
        public string Col18 { get { return _col18; } set { SetProperty(ref _col18, value); } }
        private string _col19;
        public string Col19 { get { return _col19; } set { SetProperty(ref _col19, value); } }
        private string _col20;
        public string Col20 { get { return _col20; } set { SetProperty(ref _col20, value); } }
        private string _col21;
        public string Col21 { get { return _col21; } set { SetProperty(ref _col21, value); } }
        private string _col22;
        public string Col22 { get { return _col22; } set { SetProperty(ref _col22, value); } }
        private string _col23;
        public string Col23 { get { return _col23; } set { SetProperty(ref _col23, value); } }
        private string _col24;
        /// <summary>
        /// The comparison is case-sensitive and exact: "abc" over "ABC", or "1000" over "1,000",
        /// counts as a change and raises the event, even though a user may read them as the same
        /// value.
        /// </summary>
        public string Col24 { get { return _col24; } set { SetProperty(ref _col24, value); } }
        private string _col25;
        public string Col25 { get { return _col25; } set { SetProperty(ref _col25, value); } }
        private string _col26;
        public string Col26 { get { return _col26; } set { SetProperty(ref _col26, value); } }
        private string _col27;
        public string Col27 { get { return _col27; } set { SetProperty(ref _col27, value); } }
        private string _col28;
        public string Col28 { get { return _col28; } set { SetProperty(ref _col28, value); } }
        private string _col29;
        public string Col29 { get { return _col29; } set { SetProperty(ref _col29, value); } }
        private string _col30;
        public string Col30 { get { return _col30; } set { SetProperty(ref _col30, value); } }
        private string _col31;
        public string Col31 { get { return _col31; } set { SetProperty(ref _col31, value); } }
        private string _col32;
        public string Col32 { get { return _col32; } set { SetProperty(ref _col32, value); } }
        private string _col33;
        public string Col33 { get { return _col33; } set { SetProperty(ref _col33, value); } }
        private string _col34;
        public string Col34 { get { return _col34; } set { SetProperty(ref _col34, value); } }
        private string _col35;
        public string Col35 { get { return _col35; } set { SetProperty(ref _col35, value); } }
        private string _col36;
        public string Col36 { get { return _col36; } set { SetProperty(ref _col36, value); } }
        private string _col37;
        public string Col37 { get { return _col37; } set { SetProperty(ref _col37, value); } }
        private string _col38;
        public string Col38 { get { return _col38; } set { SetProperty(ref _col38, value); } }
        private string _col39;
        public string Col39 { get { return _col39; } set { SetProperty(ref _col39, value); } }
        private string _col40;
        public string Col40 { get { return _col40; } set { SetProperty(ref _col40, value); } }
        private string _col41;
        public string Col41 { get { return _col41; } set { SetProperty(ref _col41, value); } }
        private string _col42;
        public string Col42 { get { return _col42; } set { SetProperty(ref _col42, value); } }
        private string _col43;
        /// <summary>
        /// Writing null over a filled cell is a change too: the field becomes null and
        /// PropertyChanged fires, which is how a cell is cleared.
        /// </summary>
        public string Col43 { get { return _col43; } set { SetProperty(ref _col43, value); } }
        private string _col44;
        public string Col44 { get { return _col44; } set { SetProperty(ref _col44, value); } }
        private string _col45;
        public string Col45 { get { return _col45; } set { SetProperty(ref _col45, value); } }
        private string _col46;
        public string Col46 { get { return _col46; } set { SetProperty(ref _col46, value); } }
        private string _col47;
        public string Col47 { get { return _col47; } set { SetProperty(ref _col47, value); } }
        private string _col48;
        public string Col48 { get { return _col48; } set { SetProperty(ref _col48, value); } }
        private string _col49;
        public string Col49 { get { return _col49; } set { SetProperty(ref _col49, value); } }
        private string _col50;
        /// <summary>
        /// Col50 is the first cell past the fifty that QueryDeliverData, QueryHistoryOrderData,
        /// QueryHoldLimitData and QueryRiskData have, so a copy by matching property names from one
        /// of those rows can fill only Col0 to Col49 here, and Col50 onward keep whatever they
        /// held.
        /// </summary>
        public string Col50 { get { return _col50; } set { SetProperty(ref _col50, value); } }
        private string _col51;
        public string Col51 { get { return _col51; } set { SetProperty(ref _col51, value); } }
        private string _col52;
        public string Col52 { get { return _col52; } set { SetProperty(ref _col52, value); } }
        private string _col53;
        public string Col53 { get { return _col53; } set { SetProperty(ref _col53, value); } }
        private string _col54;
        public string Col54 { get { return _col54; } set { SetProperty(ref _col54, value); } }
        private string _col55;
        public string Col55 { get { return _col55; } set { SetProperty(ref _col55, value); } }
        private string _col56;
        public string Col56 { get { return _col56; } set { SetProperty(ref _col56, value); } }
        private string _col57;
        public string Col57 { get { return _col57; } set { SetProperty(ref _col57, value); } }
        private string _col58;
        public string Col58 { get { return _col58; } set { SetProperty(ref _col58, value); } }
        private string _col59;
        public string Col59 { get { return _col59; } set { SetProperty(ref _col59, value); } }
        private string _col60;
        public string Col60 { get { return _col60; } set { SetProperty(ref _col60, value); } }
        private string _col61;
        public string Col61 { get { return _col61; } set { SetProperty(ref _col61, value); } }
        private string _col62;
        public string Col62 { get { return _col62; } set { SetProperty(ref _col62, value); } }
        private string _col63;
        public string Col63 { get { return _col63; } set { SetProperty(ref _col63, value); } }
        private string _col64;
        public string Col64 { get { return _col64; } set { SetProperty(ref _col64, value); } }
        private string _col65;
        /// <summary>
        /// Setting a cell through reflection, for example GetProperty("Col65").SetValue(row, v),
        /// still runs this setter and raises the event; writing the private field _col65 directly
        /// would store the value without any event.
        /// </summary>
        public string Col65 { get { return _col65; } set { SetProperty(ref _col65, value); } }
        private string _col66;
        public string Col66 { get { return _col66; } set { SetProperty(ref _col66, value); } }
        private string _col67;
        public string Col67 { get { return _col67; } set { SetProperty(ref _col67, value); } }
        private string _col68;
        public string Col68 { get { return _col68; } set { SetProperty(ref _col68, value); } }
        private string _col69;
        public string Col69 { get { return _col69; } set { SetProperty(ref _col69, value); } }
        private string _col70;
        public string Col70 { get { return _col70; } set { SetProperty(ref _col70, value); } }
        private string _col71;
        public string Col71 { get { return _col71; } set { SetProperty(ref _col71, value); } }
        private string _col72;
        public string Col72 { get { return _col72; } set { SetProperty(ref _col72, value); } }
        private string _col73;
        public string Col73 { get { return _col73; } set { SetProperty(ref _col73, value); } }
        private string _col74;
        public string Col74 { get { return _col74; } set { SetProperty(ref _col74, value); } }
        private string _col75;
        public string Col75 { get { return _col75; } set { SetProperty(ref _col75, value); } }
        private string _col76;
        public string Col76 { get { return _col76; } set { SetProperty(ref _col76, value); } }
        private string _col77;
        public string Col77 { get { return _col77; } set { SetProperty(ref _col77, value); } }
        private string _col78;
        public string Col78 { get { return _col78; } set { SetProperty(ref _col78, value); } }
        private string _col79;
        public string Col79 { get { return _col79; } set { SetProperty(ref _col79, value); } }
        private string _col80;
        /// <summary>
        /// There is no indexer, so a cell is reached only by its property name; a name built at run
        /// time that is misspelt or out of range, such as Col100, finds no property, and the
        /// compiler cannot catch it.
        /// </summary>
        public string Col80 { get { return _col80; } set { SetProperty(ref _col80, value); } }
        private string _col81;
        public string Col81 { get { return _col81; } set { SetProperty(ref _col81, value); } }
        private string _col82;
        public string Col82 { get { return _col82; } set { SetProperty(ref _col82, value); } }
        private string _col83;
        public string Col83 { get { return _col83; } set { SetProperty(ref _col83, value); } }
        private string _col84;
        public string Col84 { get { return _col84; } set { SetProperty(ref _col84, value); } }
        private string _col85;
        public string Col85 { get { return _col85; } set { SetProperty(ref _col85, value); } }
        private string _col86;
        public string Col86 { get { return _col86; } set { SetProperty(ref _col86, value); } }
        private string _col87;
        public string Col87 { get { return _col87; } set { SetProperty(ref _col87, value); } }
        private string _col88;
        public string Col88 { get { return _col88; } set { SetProperty(ref _col88, value); } }
        private string _col89;
        public string Col89 { get { return _col89; } set { SetProperty(ref _col89, value); } }
        private string _col90;
        /// <summary>
        /// PropertyChanged is raised synchronously inside the setter, so every handler runs on the
        /// writing thread before the assignment returns; filling all 100 cells with new values
        /// raises 100 events.
        /// </summary>
        public string Col90 { get { return _col90; } set { SetProperty(ref _col90, value); } }
        private string _col91;
        public string Col91 { get { return _col91; } set { SetProperty(ref _col91, value); } }
        private string _col92;
        public string Col92 { get { return _col92; } set { SetProperty(ref _col92, value); } }
        private string _col93;
        public string Col93 { get { return _col93; } set { SetProperty(ref _col93, value); } }
        private string _col94;
        public string Col94 { get { return _col94; } set { SetProperty(ref _col94, value); } }
        private string _col95;
        public string Col95 { get { return _col95; } set { SetProperty(ref _col95, value); } }
        private string _col96;
        public string Col96 { get { return _col96; } set { SetProperty(ref _col96, value); } }
        private string _col97;
        public string Col97 { get { return _col97; } set { SetProperty(ref _col97, value); } }
        private string _col98;
        public string Col98 { get { return _col98; } set { SetProperty(ref _col98, value); } }
        private string _col99;
        /// <summary>
        /// Col99 is the last cell, giving indexes 0 to 99; a column with index 100 or above has no
        /// property here, and adding one needs both a new field and a setter that passes that
        /// field.
        /// </summary>
        public string Col99 { get { return _col99; } set { SetProperty(ref _col99, value); } }
    }
}
