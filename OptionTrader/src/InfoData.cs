/*
 * Holds four display slots of option info for data binding, each made of a volatility value
 * (Vinfo), an integer difference (Dinfo), a profit-and-loss amount (PL) and a Visibility. The raw
 * values are kept in fields and exposed as typed properties. Views bind to the composed text
 * properties Info1–Info4 and PLString1–PLString4, which are rebuilt from the fields on every read.
 * Because of that, the Vinfo, Dinfo and PL setters raise the name of the composed text property
 * rather than their own name. Only the Visibility setters announce themselves.
 */
using System;

using System.ComponentModel;
namespace OptionTrader
{
    public class InfoData : INotifyPropertyChanged
    {
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name only when a handler is attached. Every setter
        /// goes through here, so the name passed decides which binding refreshes.
        /// </summary>
        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        private Double _Vinfo1; // IV,HV值 
        /// <summary>
        /// Slots 2–4 repeat slot 1: index n of the V, D, PL and Visibility groups all belong to the
        /// same slot.
        /// </summary>
        private Double _Vinfo2;
        private Double _Vinfo3;
        private Double _Vinfo4;
       
        
       
        private Int32 _Dinfo1; //   IV-HV差值 大於0為OVER，小於0則反之
        private Int32 _Dinfo2;
        private Int32 _Dinfo3;
        private Int32 _Dinfo4;
        

       
        private Decimal _PL1; // PL
        private Decimal _PL2;
        private Decimal _PL3;
        private Decimal _PL4;

        public InfoData()
        {
            _Vinfo1 = 0.0;            
            _Vinfo2 = 0.0;
            _Vinfo3 = 0.0;
            _Vinfo4 = 0.0;            
            _Dinfo1 = 0;
            
            _Dinfo2 =0;
            
            _Dinfo3 = 0;
           
            _Dinfo4 =0;
          

            // Only slot 1 starts visible; slots 2 to 4 stay collapsed until a caller sets
            // Visibility2–Visibility4.
            _Visibility1 = System.Windows.Visibility.Visible;
            _Visibility2 = System.Windows.Visibility.Collapsed;
            _Visibility3 = System.Windows.Visibility.Collapsed;
            _Visibility4 = System.Windows.Visibility.Collapsed;

                       
            _PL1 = 0; // Decimal 0
            _PL2 = 0;
            _PL3 = 0;
            _PL4 = 0;
        }

        public Double Vinfo1
        {
            get
            {
                return _Vinfo1;
            }
            set
            {
                // The equality guard means assigning the current value raises no event. Since NaN
                // never equals itself, assigning NaN always notifies.
                if (_Vinfo1 == value) return;
                _Vinfo1 = value;
                // Announces "Info1" because Info1 is the text built from this field. Dinfo1 raises
                // the same name, so a change to either half refreshes the combined string.
                Notify("Info1");
            }

        }

        public Double Vinfo2
        {
            get
            {
                return _Vinfo2;
            }
            set
            {
                if (_Vinfo2 == value) return;
                _Vinfo2 = value;
                Notify("Info2");
            }

        }

        public Double Vinfo3
        {
            get
            {
                return _Vinfo3;
            }
            set
            {
                if (_Vinfo3 == value) return;
                _Vinfo3 = value;
                Notify("Info3");
            }

        }

        public Double Vinfo4
        {
            get
            {
                return _Vinfo4;
            }
            set
            {
                if (_Vinfo4 == value) return;
                _Vinfo4 = value;
                Notify("Info4");
            }

        }

        public Int32 Dinfo1
        {
            get
            {
                return _Dinfo1;
            }
            set
            {
                if (_Dinfo1 == value) return;
                _Dinfo1 = value;
                // Shares the "Info1" notification with Vinfo1.
                Notify("Info1");
            }

        }

        public Int32 Dinfo2
        {
            get
            {
                return _Dinfo2;
            }
            set
            {
                if (_Dinfo2 == value) return;
                _Dinfo2 = value;
                Notify("Info2");
            }

        }

        public Int32 Dinfo3
        {
            get
            {
                return _Dinfo3;
            }
            set
            {
                if (_Dinfo3 == value) return;
                _Dinfo3 = value;
                Notify("Info3");
            }

        }

        public Int32 Dinfo4
        {
            get
            {
                return _Dinfo4;
            }
            set
            {
                if (_Dinfo4 == value) return;
                _Dinfo4 = value;
                Notify("Info4");
            }

        }



        public String Info1
        {
            get
            {
                // Built on every read. For example, Vinfo1 = 25.5 and Dinfo1 = -3 give
                // "v25.5/d-3"; the double is formatted with the current culture's decimal
                // separator.
                return "v" + _Vinfo1 + "/d" + _Dinfo1;
            }
            // Assignments are discarded; the text changes only through Vinfo1 and Dinfo1.
            set
            {

            }
        }

        public String Info2
        {
            get
            {
                return "v" + _Vinfo2 + "/d" + _Dinfo2;
            }
            set
            {

            }
        }

        public String Info3
        {
            get
            {
                return "v" + _Vinfo3 + "/d" + _Dinfo3;
            }
            set
            {

            }
        }

        public String Info4
        {
            get
            {
                return "v" + _Vinfo4 + "/d" + _Dinfo4;
            }
            set
            {

            }
        }




        public Decimal PL1
        {
            get
            {
                return _PL1;
            }
            set
            {
                if (_PL1 == value) return;
                _PL1 = value;
                // PL1 is shown only through PLString1, so that is the name raised.
                Notify("PLString1");
            }

        }

        public Decimal PL2
        {
            get
            {
                return _PL2;
            }
            set
            {
                if (_PL2 == value) return;
                _PL2 = value;
                Notify("PLString2");
            }

        }

        public Decimal PL3
        {
            get
            {
                return _PL3;
            }
            set
            {
                if (_PL3 == value) return;
                _PL3 = value;
                Notify("PLString3");
            }

        }

        public Decimal PL4
        {
            get
            {
                return _PL4;
            }
            set
            {
                if (_PL4 == value) return;
                _PL4 = value;
                Notify("PLString4");
            }

        }



        public String PLString1
        {
            get
            {
                // A zero PL yields an empty string, so nothing is shown. Otherwise the value is
                // rounded to one decimal with Math.Round's default midpoint-to-even rule: 12.25
                // gives "(12.2)", 12.35 gives "(12.4)" and -3.46 gives "(-3.5)". The cast to
                // Double drops trailing zeros, so 5.00 prints as "(5)".
                if (_PL1 != 0)
                    return "(" + (Double)Math.Round(_PL1, 1) + ")";
                else return "";
            }
            // Assignments are ignored; the text follows PL1 only.
            set
            {

            }
        }

        public String PLString2
        {
            get
            {
                if (_PL2 != 0)
                    return "(" + (Double)Math.Round(_PL2, 1) + ")";
                else return "";
            }
            set
            {

            }
        }

        public String PLString3
        {
            get
            {
                if (_PL3 != 0)
                    return "(" + (Double)Math.Round(_PL3, 1) + ")";
                else return "";
            }
            set
            {

            }
        }

        public String PLString4
        {
            get
            {
                if (_PL4 != 0)
                    return "(" + (Double)Math.Round(_PL4, 1) + ")";
                else return "";
            }
            set
            {

            }
        }


        private System.Windows.Visibility _Visibility1;
        private System.Windows.Visibility _Visibility2;
        private System.Windows.Visibility _Visibility3;
        private System.Windows.Visibility _Visibility4;  
        
        public System.Windows.Visibility Visibility1
        {
            get
            {
                return _Visibility1;
            }
            set
            {
                // Unlike the value setters, Visibility setters raise their own property name.
                if (_Visibility1 == value) return;
                _Visibility1 = value;
                Notify("Visibility1");
            }
        }

        public System.Windows.Visibility Visibility2
        {
            get
            {
                return _Visibility2;
            }
            set
            {
                if (_Visibility2 == value) return;
                _Visibility2 = value;
                Notify("Visibility2");
            }
        }

        public System.Windows.Visibility Visibility3
        {
            get
            {
                return _Visibility3;
            }
            set
            {
                if (_Visibility3 == value) return;
                _Visibility3 = value;
                Notify("Visibility3");
            }
        }

        public System.Windows.Visibility Visibility4
        {
            get
            {
                return _Visibility4;
            }
            set
            {
                if (_Visibility4 == value) return;
                _Visibility4 = value;
                Notify("Visibility4");
            }
        }  
    }

  
    
}
