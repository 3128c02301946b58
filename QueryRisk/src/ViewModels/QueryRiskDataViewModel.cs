/*
 * Wraps one grid row of query results as fifty string cells plus a row height, all stored in a
 * private QueryRiskData model. Each property reads from the model directly, and its setter writes
 * to the model only when the value differs, then notifies under its own name. The string indexer
 * reaches the same properties by name through reflection, so code can fill or read cells in a loop
 * such as "Col" + i. Log lines from here go through the module's static logger with an extra class
 * tag.
 */
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryRisk.Model;
using System;

namespace QueryRisk.ViewModels
{
    public class QueryRiskDataViewModel : ViewModelBase
    {
        /// <summary>
        /// The only storage for every cell and the row height; the view model keeps no copies, so
        /// each getter returns exactly what the model holds.
        /// </summary>
        QueryRiskData m_objModel = new QueryRiskData();
        /// <summary>
        /// Parameters col0 through col49 map by number onto Col0 through Col49, so callers must
        /// pass the cells in column order; a shifted argument lands in the wrong column without any
        /// error.
        /// </summary>
        public QueryRiskDataViewModel(string broker_acc,string col0,string col1,string col2, string col3, string col4, string col5, string col6, string col7, string col8, string col9,
            string col10, string col11, string col12, string col13, string col14, string col15, string col16, string col17, string col18, string col19,
            string col20, string col21, string col22, string col23, string col24, string col25, string col26, string col27, string col28, string col29,
            string col30, string col31, string col32, string col33, string col34, string col35, string col36, string col37, string col38, string col39,
            string col40, string col41, string col42, string col43, string col44, string col45, string col46, string col47, string col48, string col49)
        {
            // Assignment goes through the property setters, so each cell is compared with the
            // freshly created model's current value and only differing values raise a
            // notification.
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

            // Columns 10 to 19, same one-to-one mapping as above.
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

            // Columns 20 to 29.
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

            // Columns 30 to 39.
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

            // Columns 40 to 49, the last group; the count of fifty must match the grid's column
            // count wherever cells are bound by index.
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

        #region Property

        /// <summary>
        /// Lets callers address a property by its name string, e.g. this["Col7"] returns Col7's
        /// value and this["Col7"] = "A" runs Col7's setter. The name must match a public property
        /// of this class exactly, with matching case; for any other name GetProperty returns null
        /// and the access throws.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                // The lookup uses this fixed type rather than the runtime type, so properties
                // added only in a derived class cannot be reached by name.
                Type myType = typeof(QueryRiskDataViewModel);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                // Goes through the property getter, so the result is whatever the model currently
                // holds for that column.
                return myPropInfo.GetValue(this, null);
            }
            set
            {
                Type myType = typeof(QueryRiskDataViewModel);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                // Goes through the setter, so the equality check and change notification still
                // apply. The assigned object must be of the property's type: a string for the Col
                // properties and an int for RowHeight, otherwise SetValue throws.
                myPropInfo.SetValue(this, value);
            }
        }

        /// <summary>
        /// Col0 is the pattern every Col property repeats: the value lives in m_objModel, an equal
        /// value is ignored and a new one is stored and then announced.
        /// </summary>
        public string Col0
        {
            get { return m_objModel.Col0; }
            set
            {
                // The early return suppresses redundant notifications: setting "A" over "A" raises
                // nothing, while "A" to "B" stores "B" and notifies. Null over null also counts as
                // equal.
                if (m_objModel.Col0 == value)
                    return;
                m_objModel.Col0 = value;
                // The name is passed as a literal, so renaming the property means changing this
                // string too, or the notification goes out under the old name.
                OnPropertyChanged("Col0");
            }
        }
        public string Col1
        {
            get { return m_objModel.Col1; }
            set
            {
                if (m_objModel.Col1 == value)
                    return;
                m_objModel.Col1 = value;
                OnPropertyChanged("Col1");
            }
        }
        public string Col2
        {
            get { return m_objModel.Col2; }
            set
            {
                if (m_objModel.Col2 == value)
                    return;
                m_objModel.Col2 = value;
                OnPropertyChanged("Col2");
            }
        }
        public string Col3
        {
            get { return m_objModel.Col3; }
            set
            {
                if (m_objModel.Col3 == value)
                    return;
                m_objModel.Col3 = value;
                OnPropertyChanged("Col3");
            }
        }
        public string Col4
        {
            get { return m_objModel.Col4; }
            set
            {
                if (m_objModel.Col4 == value)
                    return;
                m_objModel.Col4 = value;
                OnPropertyChanged("Col4");
            }
        }
        public string Col5
        {
            get { return m_objModel.Col5; }
            set
            {
                if (m_objModel.Col5 == value)
                    return;
                m_objModel.Col5 = value;
                OnPropertyChanged("Col5");
            }
        }
        public string Col6
        {
            get { return m_objModel.Col6; }
            set
            {
                if (m_objModel.Col6 == value)
                    return;
                m_objModel.Col6 = value;
                OnPropertyChanged("Col6");
            }
        }
        public string Col7
        {
            get { return m_objModel.Col7; }
            set
            {
                if (m_objModel.Col7 == value)
                    return;
                m_objModel.Col7 = value;
                OnPropertyChanged("Col7");
            }
        }
        public string Col8
        {
            get { return m_objModel.Col8; }
            set
            {
                if (m_objModel.Col8 == value)
                    return;
                m_objModel.Col8 = value;
                OnPropertyChanged("Col8");
            }
        }
        public string Col9
        {
            get { return m_objModel.Col9; }
            set
            {
                if (m_objModel.Col9 == value)
                    return;
                m_objModel.Col9 = value;
                OnPropertyChanged("Col9");
            }
        }
        /// <summary>
        /// Columns 10 to 19 repeat the Col0 pattern.
        /// </summary>
        public string Col10
        {
            get { return m_objModel.Col10; }
            set
            {
                // String == compares characters, not instances, so a new string with the same text
                // counts as unchanged.
                if (m_objModel.Col10 == value)
                    return;
                m_objModel.Col10 = value;
                OnPropertyChanged("Col10");
            }
        }
        public string Col11
        {
            get { return m_objModel.Col11; }
            set
            {
                if (m_objModel.Col11 == value)
                    return;
                m_objModel.Col11 = value;
                OnPropertyChanged("Col11");
            }
        }
        public string Col12
        {
            get { return m_objModel.Col12; }
            set
            {
                if (m_objModel.Col12 == value)
                    return;
                m_objModel.Col12 = value;
                OnPropertyChanged("Col12");
            }
        }
        public string Col13
        {
            get { return m_objModel.Col13; }
            set
            {
                if (m_objModel.Col13 == value)
                    return;
                m_objModel.Col13 = value;
                OnPropertyChanged("Col13");
            }
        }
        public string Col14
        {
            get { return m_objModel.Col14; }
            set
            {
                if (m_objModel.Col14 == value)
                    return;
                m_objModel.Col14 = value;
                OnPropertyChanged("Col14");
            }
        }
        public string Col15
        {
            get { return m_objModel.Col15; }
            set
            {
                if (m_objModel.Col15 == value)
                    return;
                m_objModel.Col15 = value;
                OnPropertyChanged("Col15");
            }
        }
        public string Col16
        {
            get { return m_objModel.Col16; }
            set
            {
                if (m_objModel.Col16 == value)
                    return;
                m_objModel.Col16 = value;
                OnPropertyChanged("Col16");
            }
        }
        public string Col17
        {
            get { return m_objModel.Col17; }
            set
            {
                if (m_objModel.Col17 == value)
                    return;
                m_objModel.Col17 = value;
                OnPropertyChanged("Col17");
            }
        }
        public string Col18
        {
            get { return m_objModel.Col18; }
            set
            {
                if (m_objModel.Col18 == value)
                    return;
                m_objModel.Col18 = value;
                OnPropertyChanged("Col18");
            }
        }
        public string Col19
        {
            get { return m_objModel.Col19; }
            set
            {
                if (m_objModel.Col19 == value)
                    return;
                m_objModel.Col19 = value;
                OnPropertyChanged("Col19");
            }
        }
        /// <summary>
        /// Columns 20 to 29 repeat the Col0 pattern.
        /// </summary>
        public string Col20
        {
            get { return m_objModel.Col20; }
            set
            {
                if (m_objModel.Col20 == value)
                    return;
                m_objModel.Col20 = value;
                OnPropertyChanged("Col20");
            }
        }
        public string Col21
        {
            get { return m_objModel.Col21; }
            set
            {
                if (m_objModel.Col21 == value)
                    return;
                m_objModel.Col21 = value;
                OnPropertyChanged("Col21");
            }
        }
        public string Col22
        {
            get { return m_objModel.Col22; }
            set
            {
                if (m_objModel.Col22 == value)
                    return;
                m_objModel.Col22 = value;
                OnPropertyChanged("Col22");
            }
        }
        public string Col23
        {
            get { return m_objModel.Col23; }
            set
            {
                if (m_objModel.Col23 == value)
                    return;
                m_objModel.Col23 = value;
                OnPropertyChanged("Col23");
            }
        }
        public string Col24
        {
            get { return m_objModel.Col24; }
            set
            {
                if (m_objModel.Col24 == value)
                    return;
                m_objModel.Col24 = value;
                OnPropertyChanged("Col24");
            }
        }
        public string Col25
        {
            get { return m_objModel.Col25; }
            set
            {
                if (m_objModel.Col25 == value)
                    return;
                m_objModel.Col25 = value;
                OnPropertyChanged("Col25");
            }
        }
        public string Col26
        {
            get { return m_objModel.Col26; }
            set
            {
                if (m_objModel.Col26 == value)
                    return;
                m_objModel.Col26 = value;
                OnPropertyChanged("Col26");
            }
        }
        public string Col27
        {
            get { return m_objModel.Col27; }
            set
            {
                if (m_objModel.Col27 == value)
                    return;
                m_objModel.Col27 = value;
                OnPropertyChanged("Col27");
            }
        }
        public string Col28
        {
            get { return m_objModel.Col28; }
            set
            {
                if (m_objModel.Col28 == value)
                    return;
                m_objModel.Col28 = value;
                OnPropertyChanged("Col28");
            }
        }
        public string Col29
        {
            get { return m_objModel.Col29; }
            set
            {
                if (m_objModel.Col29 == value)
                    return;
                m_objModel.Col29 = value;
                OnPropertyChanged("Col29");
            }
        }
        /// <summary>
        /// Columns 30 to 39 repeat the Col0 pattern.
        /// </summary>
        public string Col30
        {
            get { return m_objModel.Col30; }
            set
            {
                if (m_objModel.Col30 == value)
                    return;
                m_objModel.Col30 = value;
                OnPropertyChanged("Col30");
            }
        }
        public string Col31
        {
            get { return m_objModel.Col31; }
            set
            {
                if (m_objModel.Col31 == value)
                    return;
                m_objModel.Col31 = value;
                OnPropertyChanged("Col31");
            }
        }
        public string Col32
        {
            get { return m_objModel.Col32; }
            set
            {
                if (m_objModel.Col32 == value)
                    return;
                m_objModel.Col32 = value;
                OnPropertyChanged("Col32");
            }
        }
        public string Col33
        {
            get { return m_objModel.Col33; }
            set
            {
                if (m_objModel.Col33 == value)
                    return;
                m_objModel.Col33 = value;
                OnPropertyChanged("Col33");
            }
        }
        public string Col34
        {
            get { return m_objModel.Col34; }
            set
            {
                if (m_objModel.Col34 == value)
                    return;
                m_objModel.Col34 = value;
                OnPropertyChanged("Col34");
            }
        }
        public string Col35
        {
            get { return m_objModel.Col35; }
            set
            {
                if (m_objModel.Col35 == value)
                    return;
                m_objModel.Col35 = value;
                OnPropertyChanged("Col35");
            }
        }
        public string Col36
        {
            get { return m_objModel.Col36; }
            set
            {
                if (m_objModel.Col36 == value)
                    return;
                m_objModel.Col36 = value;
                OnPropertyChanged("Col36");
            }
        }
        public string Col37
        {
            get { return m_objModel.Col37; }
            set
            {
                if (m_objModel.Col37 == value)
                    return;
                m_objModel.Col37 = value;
                OnPropertyChanged("Col37");
            }
        }
        public string Col38
        {
            get { return m_objModel.Col38; }
            set
            {
                if (m_objModel.Col38 == value)
                    return;
                m_objModel.Col38 = value;
                OnPropertyChanged("Col38");
            }
        }
        public string Col39
        {
            get { return m_objModel.Col39; }
            set
            {
                if (m_objModel.Col39 == value)
                    return;
                m_objModel.Col39 = value;
                OnPropertyChanged("Col39");
            }
        }
        /// <summary>
        /// Columns 40 to 49 repeat the Col0 pattern.
        /// </summary>
        public string Col40
        {
            get { return m_objModel.Col40; }
            set
            {
                if (m_objModel.Col40 == value)
                    return;
                m_objModel.Col40 = value;
                OnPropertyChanged("Col40");
            }
        }
        public string Col41
        {
            get { return m_objModel.Col41; }
            set
            {
                if (m_objModel.Col41 == value)
                    return;
                m_objModel.Col41 = value;
                OnPropertyChanged("Col41");
            }
        }
        public string Col42
        {
            get { return m_objModel.Col42; }
            set
            {
                if (m_objModel.Col42 == value)
                    return;
                m_objModel.Col42 = value;
                OnPropertyChanged("Col42");
            }
        }
        public string Col43
        {
            get { return m_objModel.Col43; }
            set
            {
                if (m_objModel.Col43 == value)
                    return;
                m_objModel.Col43 = value;
                OnPropertyChanged("Col43");
            }
        }
        public string Col44
        {
            get { return m_objModel.Col44; }
            set
            {
                if (m_objModel.Col44 == value)
                    return;
                m_objModel.Col44 = value;
                OnPropertyChanged("Col44");
            }
        }
        public string Col45
        {
            get { return m_objModel.Col45; }
            set
            {
                if (m_objModel.Col45 == value)
                    return;
                m_objModel.Col45 = value;
                OnPropertyChanged("Col45");
            }
        }
        public string Col46
        {
            get { return m_objModel.Col46; }
            set
            {
                if (m_objModel.Col46 == value)
                    return;
                m_objModel.Col46 = value;
                OnPropertyChanged("Col46");
            }
        }
        public string Col47
        {
            get { return m_objModel.Col47; }
            set
            {
                if (m_objModel.Col47 == value)
                    return;
                m_objModel.Col47 = value;
                OnPropertyChanged("Col47");
            }
        }
        public string Col48
        {
            get { return m_objModel.Col48; }
            set
            {
                if (m_objModel.Col48 == value)
                    return;
                m_objModel.Col48 = value;
                OnPropertyChanged("Col48");
            }
        }
        /// <summary>
        /// The last cell; the indexer can reach names only up to Col49 in this family.
        /// </summary>
        public string Col49
        {
            get { return m_objModel.Col49; }
            set
            {
                if (m_objModel.Col49 == value)
                    return;
                m_objModel.Col49 = value;
                OnPropertyChanged("Col49");
            }
        }

        /// <summary>
        /// Height of this row, stored in the model beside the cells and exposed with the same
        /// store-and-notify pattern.
        /// </summary>
        public int RowHeight
        {
            get { return m_objModel.RowHeight; }
            set
            {
                // Integer comparison, so assigning the current height, such as 20 over 20, raises
                // nothing.
                if (m_objModel.RowHeight == value)
                    return;
                m_objModel.RowHeight = value;
                OnPropertyChanged("RowHeight");
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Adds the class tag ahead of the message and hands off to the module logger, which adds
        /// its own prefix and hash.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // A message "x" ends up as "[QueryRiskModule][<hash>][QueryRiskDataViewModel]x",
            // logged as Fatal when bIsException is true.
            QueryRiskModule.WriteLog("[QueryRiskDataViewModel]" + strMsg, bIsException);
        }
        #endregion
    }
}
