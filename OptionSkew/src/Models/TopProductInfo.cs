/*
 * Holds the display text for one product's headline figures: last price, IV and its changes, and
 * numbered HV, YZ, EWMA and RV values. Most of them also have a show/hide flag. Every property is
 * a Prism BindableBase property whose setter returns early on an equal value and otherwise raises
 * PropertyChanged with its own name, so bound views refresh only on real changes. Text starts as
 * "-" and flags start false. The constructor then calls ResetVisible, which turns on a fixed
 * default set and can be called again later to restore that set.
 */
using Prism.Mvvm;

namespace OptionSkew.Models
{
    /// <summary>
    /// Values and flags here are independent; nothing keeps a flag in step with whether its text
    /// holds a real number.
    /// </summary>
    public class TopProductInfo : BindableBase
    {
        /// <summary>
        /// This public backing field starts as "-". Writing it directly changes what LastPrice
        /// returns but raises no PropertyChanged, so bindings keep showing the old text; go through
        /// the property instead.
        /// </summary>
        public string _lastPrice = "-";
        public string LastPrice
        {
            get
            {
                return _lastPrice;
            }

            set
            {
                // String == compares by ordinal value, so "12.5" and "12.50" count as different
                // and both raise a change.
                if (_lastPrice == value) return;
                _lastPrice = value;
                // nameof keeps the raised name equal to the property name through renames, and
                // BindableBase passes it to PropertyChanged subscribers.
                RaisePropertyChanged(nameof(LastPrice));
            }
        }

        /// <summary>
        /// "-" is the IV text before the first value arrives; IVVisible, the flag with the matching
        /// name, is on after ResetVisible.
        /// </summary>
        public string _iv = "-";
        public string IV
        {
            get
            {
                return _iv;
            }

            set
            {
                // Setting the same text twice raises only once; setting null replaces "-", and the
                // getter then returns null.
                if (_iv == value) return;
                _iv = value;
                RaisePropertyChanged(nameof(IV));
            }
        }

        /// <summary>
        /// The "-" placeholder itself contains a minus sign, so ChangedColorByPriceConverter would
        /// map it to OM_FG_Down, while a value such as "0.8" would get OM_FG_Up.
        /// </summary>
        public string _ivChanged = "-";
        /// <summary>
        /// Its flag IVChangedVisible stays off after ResetVisible, unlike IVVisible.
        /// </summary>
        public string IVChanged
        {
            get
            {
                return _ivChanged;
            }

            set
            {
                if (_ivChanged == value) return;
                _ivChanged = value;
                RaisePropertyChanged(nameof(IVChanged));
            }
        }

        /// <summary>
        /// This value has no visibility flag in this class, unlike IV and IVChanged.
        /// </summary>
        public string _ivPercentageChanged = "-";
        public string IVPercentageChanged
        {
            get
            {
                return _ivPercentageChanged;
            }

            set
            {
                if (_ivPercentageChanged == value) return;
                _ivPercentageChanged = value;
                RaisePropertyChanged(nameof(IVPercentageChanged));
            }
        }

        /// <summary>
        /// HV5 starts the HV group of eleven values; ResetVisible turns on the flags for HV5, HV20,
        /// HV40, HV60 and HV90 and leaves the other six off.
        /// </summary>
        public string _HV5 = "-";
        public string HV5
        {
            get
            {
                return _HV5;
            }

            set
            {
                // With an unchanged value the setter returns before raising, so sending "21.3"
                // every tick triggers one refresh, not one per tick.
                if (_HV5 == value) return;
                _HV5 = value;
                RaisePropertyChanged(nameof(HV5));
            }
        }

        /// <summary>
        /// HV10 text; unlike HV5, its flag HV10Visible stays off after ResetVisible.
        /// </summary>
        public string _HV10 = "-";
        public string HV10
        {
            get
            {
                return _HV10;
            }

            set
            {
                if (_HV10 == value) return;
                _HV10 = value;
                RaisePropertyChanged(nameof(HV10));
            }
        }

        /// <summary>
        /// HV20 text; HV20Visible is one of the HV flags ResetVisible turns on.
        /// </summary>
        public string _HV20 = "-";
        public string HV20
        {
            get
            {
                return _HV20;
            }

            set
            {
                if (_HV20 == value) return;
                _HV20 = value;
                RaisePropertyChanged(nameof(HV20));
            }
        }

        /// <summary>
        /// HV30 text; its flag HV30Visible is off after ResetVisible.
        /// </summary>
        public string _HV30 = "-";
        public string HV30
        {
            get
            {
                return _HV30;
            }

            set
            {
                if (_HV30 == value) return;
                _HV30 = value;
                RaisePropertyChanged(nameof(HV30));
            }
        }

        /// <summary>
        /// HV40 text; HV40Visible starts on after ResetVisible.
        /// </summary>
        public string _HV40 = "-";
        public string HV40
        {
            get
            {
                return _HV40;
            }

            set
            {
                if (_HV40 == value) return;
                _HV40 = value;
                RaisePropertyChanged(nameof(HV40));
            }
        }

        /// <summary>
        /// HV60 text; HV60Visible also starts on, so HV40 and HV60 are the two adjacent HV entries
        /// enabled together.
        /// </summary>
        public string _HV60 = "-";
        public string HV60
        {
            get
            {
                return _HV60;
            }

            set
            {
                if (_HV60 == value) return;
                _HV60 = value;
                RaisePropertyChanged(nameof(HV60));
            }
        }

        /// <summary>
        /// HV80 text; HV80Visible is off after ResetVisible.
        /// </summary>
        public string _HV80 = "-";
        public string HV80
        {
            get
            {
                return _HV80;
            }

            set
            {
                if (_HV80 == value) return;
                _HV80 = value;
                RaisePropertyChanged(nameof(HV80));
            }
        }

        /// <summary>
        /// HV90 text; HV90Visible is the last HV flag ResetVisible turns on.
        /// </summary>
        public string _HV90 = "-";
        public string HV90
        {
            get
            {
                return _HV90;
            }

            set
            {
                if (_HV90 == value) return;
                _HV90 = value;
                RaisePropertyChanged(nameof(HV90));
            }
        }

        /// <summary>
        /// HV120 text; from here to HV245, every HV flag is off by default.
        /// </summary>
        public string _HV120 = "-";
        public string HV120
        {
            get
            {
                return _HV120;
            }

            set
            {
                if (_HV120 == value) return;
                _HV120 = value;
                RaisePropertyChanged(nameof(HV120));
            }
        }

        /// <summary>
        /// HV180 text; HV180Visible starts off.
        /// </summary>
        public string _HV180 = "-";
        public string HV180
        {
            get
            {
                return _HV180;
            }

            set
            {
                if (_HV180 == value) return;
                _HV180 = value;
                RaisePropertyChanged(nameof(HV180));
            }
        }

        /// <summary>
        /// HV245 is the last HV value, and its flag HV245Visible starts off.
        /// </summary>
        public string _HV245 = "-";
        public string HV245
        {
            get
            {
                return _HV245;
            }

            set
            {
                if (_HV245 == value) return;
                _HV245 = value;
                RaisePropertyChanged(nameof(HV245));
            }
        }

        /// <summary>
        /// HV5YZ starts the YZ group, which has the same eleven numeric suffixes as the HV group;
        /// ResetVisible sets every YZ flag off.
        /// </summary>
        public string _HV5YZ = "-";
        public string HV5YZ
        {
            get
            {
                return _HV5YZ;
            }

            set
            {
                if (_HV5YZ == value) return;
                _HV5YZ = value;
                RaisePropertyChanged(nameof(HV5YZ));
            }
        }

        /// <summary>
        /// HV10YZ text, "-" until first set.
        /// </summary>
        public string _HV10YZ = "-";
        public string HV10YZ
        {
            get
            {
                return _HV10YZ;
            }

            set
            {
                if (_HV10YZ == value) return;
                _HV10YZ = value;
                RaisePropertyChanged(nameof(HV10YZ));
            }
        }

        /// <summary>
        /// HV20YZ text; a flag default of off does not stop the setter from storing values and
        /// raising changes.
        /// </summary>
        public string _HV20YZ = "-";
        public string HV20YZ
        {
            get
            {
                return _HV20YZ;
            }

            set
            {
                if (_HV20YZ == value) return;
                _HV20YZ = value;
                RaisePropertyChanged(nameof(HV20YZ));
            }
        }

        /// <summary>
        /// HV30YZ text; the placeholder stays until a different string is assigned.
        /// </summary>
        public string _HV30YZ = "-";
        public string HV30YZ
        {
            get
            {
                return _HV30YZ;
            }

            set
            {
                if (_HV30YZ == value) return;
                _HV30YZ = value;
                RaisePropertyChanged(nameof(HV30YZ));
            }
        }

        /// <summary>
        /// HV40YZ text, with its flag off by default.
        /// </summary>
        public string _HV40YZ = "-";
        public string HV40YZ
        {
            get
            {
                return _HV40YZ;
            }

            set
            {
                if (_HV40YZ == value) return;
                _HV40YZ = value;
                RaisePropertyChanged(nameof(HV40YZ));
            }
        }

        /// <summary>
        /// HV60YZ text; equal assignments are dropped without an event.
        /// </summary>
        public string _HV60YZ = "-";
        public string HV60YZ
        {
            get
            {
                return _HV60YZ;
            }

            set
            {
                if (_HV60YZ == value) return;
                _HV60YZ = value;
                RaisePropertyChanged(nameof(HV60YZ));
            }
        }

        /// <summary>
        /// HV80YZ text, "-" until set.
        /// </summary>
        public string _HV80YZ = "-";
        public string HV80YZ
        {
            get
            {
                return _HV80YZ;
            }

            set
            {
                if (_HV80YZ == value) return;
                _HV80YZ = value;
                RaisePropertyChanged(nameof(HV80YZ));
            }
        }

        /// <summary>
        /// HV90YZ text; unlike HV90, its flag is not in the default set.
        /// </summary>
        public string _HV90YZ = "-";
        public string HV90YZ
        {
            get
            {
                return _HV90YZ;
            }

            set
            {
                if (_HV90YZ == value) return;
                _HV90YZ = value;
                RaisePropertyChanged(nameof(HV90YZ));
            }
        }

        /// <summary>
        /// HV120YZ text, with its flag off by default.
        /// </summary>
        public string _HV120YZ = "-";
        public string HV120YZ
        {
            get
            {
                return _HV120YZ;
            }

            set
            {
                if (_HV120YZ == value) return;
                _HV120YZ = value;
                RaisePropertyChanged(nameof(HV120YZ));
            }
        }

        /// <summary>
        /// HV180YZ text; null is accepted and replaces the placeholder.
        /// </summary>
        public string _HV180YZ = "-";
        public string HV180YZ
        {
            get
            {
                return _HV180YZ;
            }

            set
            {
                if (_HV180YZ == value) return;
                _HV180YZ = value;
                RaisePropertyChanged(nameof(HV180YZ));
            }
        }

        /// <summary>
        /// HV245YZ is the last YZ value; its flag HV245YZVisible is off after ResetVisible.
        /// </summary>
        public string _HV245YZ = "-";
        public string HV245YZ
        {
            get
            {
                return _HV245YZ;
            }

            set
            {
                if (_HV245YZ == value) return;
                _HV245YZ = value;
                RaisePropertyChanged(nameof(HV245YZ));
            }
        }

        /// <summary>
        /// HV5EWMA starts the EWMA group with the same eleven suffixes; all of its flags are off
        /// after ResetVisible.
        /// </summary>
        public string _HV5EWMA = "-";
        public string HV5EWMA
        {
            get
            {
                return _HV5EWMA;
            }

            set
            {
                if (_HV5EWMA == value) return;
                _HV5EWMA = value;
                RaisePropertyChanged(nameof(HV5EWMA));
            }
        }

        /// <summary>
        /// HV10EWMA text, "-" until first set.
        /// </summary>
        public string _HV10EWMA = "-";
        public string HV10EWMA
        {
            get
            {
                return _HV10EWMA;
            }

            set
            {
                if (_HV10EWMA == value) return;
                _HV10EWMA = value;
                RaisePropertyChanged(nameof(HV10EWMA));
            }
        }

        /// <summary>
        /// HV20EWMA text; only a changed string raises PropertyChanged.
        /// </summary>
        public string _HV20EWMA = "-";
        public string HV20EWMA
        {
            get
            {
                return _HV20EWMA;
            }

            set
            {
                if (_HV20EWMA == value) return;
                _HV20EWMA = value;
                RaisePropertyChanged(nameof(HV20EWMA));
            }
        }

        /// <summary>
        /// HV30EWMA text, with its flag off by default.
        /// </summary>
        public string _HV30EWMA = "-";
        public string HV30EWMA
        {
            get
            {
                return _HV30EWMA;
            }

            set
            {
                if (_HV30EWMA == value) return;
                _HV30EWMA = value;
                RaisePropertyChanged(nameof(HV30EWMA));
            }
        }

        /// <summary>
        /// HV40EWMA text; unlike HV40, its flag is not turned on by ResetVisible.
        /// </summary>
        public string _HV40EWMA = "-";
        public string HV40EWMA
        {
            get
            {
                return _HV40EWMA;
            }

            set
            {
                if (_HV40EWMA == value) return;
                _HV40EWMA = value;
                RaisePropertyChanged(nameof(HV40EWMA));
            }
        }

        /// <summary>
        /// HV60EWMA text, "-" until set.
        /// </summary>
        public string _HV60EWMA = "-";
        public string HV60EWMA
        {
            get
            {
                return _HV60EWMA;
            }

            set
            {
                if (_HV60EWMA == value) return;
                _HV60EWMA = value;
                RaisePropertyChanged(nameof(HV60EWMA));
            }
        }

        /// <summary>
        /// HV80EWMA text; the setter compares by ordinal string value.
        /// </summary>
        public string _HV80EWMA = "-";
        public string HV80EWMA
        {
            get
            {
                return _HV80EWMA;
            }

            set
            {
                if (_HV80EWMA == value) return;
                _HV80EWMA = value;
                RaisePropertyChanged(nameof(HV80EWMA));
            }
        }

        /// <summary>
        /// HV90EWMA text, with its flag off by default.
        /// </summary>
        public string _HV90EWMA = "-";
        public string HV90EWMA
        {
            get
            {
                return _HV90EWMA;
            }

            set
            {
                if (_HV90EWMA == value) return;
                _HV90EWMA = value;
                RaisePropertyChanged(nameof(HV90EWMA));
            }
        }

        /// <summary>
        /// HV120EWMA text, "-" until set.
        /// </summary>
        public string _HV120EWMA = "-";
        public string HV120EWMA
        {
            get
            {
                return _HV120EWMA;
            }

            set
            {
                if (_HV120EWMA == value) return;
                _HV120EWMA = value;
                RaisePropertyChanged(nameof(HV120EWMA));
            }
        }

        /// <summary>
        /// HV180EWMA text; null replaces the placeholder like any other new value.
        /// </summary>
        public string _HV180EWMA = "-";
        public string HV180EWMA
        {
            get
            {
                return _HV180EWMA;
            }

            set
            {
                if (_HV180EWMA == value) return;
                _HV180EWMA = value;
                RaisePropertyChanged(nameof(HV180EWMA));
            }
        }

        /// <summary>
        /// HV245EWMA is the last EWMA value, and its flag starts off.
        /// </summary>
        public string _HV245EWMA = "-";
        public string HV245EWMA
        {
            get
            {
                return _HV245EWMA;
            }

            set
            {
                if (_HV245EWMA == value) return;
                _HV245EWMA = value;
                RaisePropertyChanged(nameof(HV245EWMA));
            }
        }

        /// <summary>
        /// RV5 starts the RV group, which has only three values, RV5, RV10 and RV20, each with its
        /// flag off by default.
        /// </summary>
        public string _RV5 = "-";
        public string RV5
        {
            get
            {
                return _RV5;
            }

            set
            {
                if (_RV5 == value) return;
                _RV5 = value;
                RaisePropertyChanged(nameof(RV5));
            }
        }

        /// <summary>
        /// RV10 text, "-" until first set.
        /// </summary>
        public string _RV10 = "-";
        public string RV10
        {
            get
            {
                return _RV10;
            }

            set
            {
                if (_RV10 == value) return;
                _RV10 = value;
                RaisePropertyChanged(nameof(RV10));
            }
        }

        /// <summary>
        /// RV20 is the last text property; the bool flags follow.
        /// </summary>
        public string _RV20 = "-";
        public string RV20
        {
            get
            {
                return _RV20;
            }

            set
            {
                if (_RV20 == value) return;
                _RV20 = value;
                RaisePropertyChanged(nameof(RV20));
            }
        }

        /// <summary>
        /// The false initializer is replaced by true when the constructor runs ResetVisible; that
        /// change is raised before any handler can be attached.
        /// </summary>
        public bool _ivVisible = false;
        public bool IVVisible
        {
            get
            {
                return _ivVisible;
            }

            set
            {
                if (_ivVisible == value) return;
                _ivVisible = value;
                RaisePropertyChanged(nameof(IVVisible));
            }
        }

        /// <summary>
        /// This flag stays false through ResetVisible: the setter sees false equal to false and
        /// returns without an event.
        /// </summary>
        public bool _ivChangedVisible = false;
        public bool IVChangedVisible
        {
            get
            {
                return _ivChangedVisible;
            }

            set
            {
                if (_ivChangedVisible == value) return;
                _ivChangedVisible = value;
                RaisePropertyChanged(nameof(IVChangedVisible));
            }
        }

        /// <summary>
        /// HV5Visible is turned on by ResetVisible and is one of six flags it sets true out of the
        /// 38 in this class.
        /// </summary>
        public bool _HV5Visible = false;
        public bool HV5Visible
        {
            get
            {
                return _HV5Visible;
            }

            set
            {
                if (_HV5Visible == value) return;
                _HV5Visible = value;
                RaisePropertyChanged(nameof(HV5Visible));
            }
        }

        /// <summary>
        /// This flag is off by default; if it is set true, a later ResetVisible raises exactly one
        /// change turning it back off.
        /// </summary>
        public bool _HV10Visible = false;
        public bool HV10Visible
        {
            get
            {
                return _HV10Visible;
            }

            set
            {
                if (_HV10Visible == value) return;
                _HV10Visible = value;
                RaisePropertyChanged(nameof(HV10Visible));
            }
        }

        /// <summary>
        /// This flag is switched on by ResetVisible, so the constructor leaves it true.
        /// </summary>
        public bool _HV20Visible = false;
        public bool HV20Visible
        {
            get
            {
                return _HV20Visible;
            }

            set
            {
                if (_HV20Visible == value) return;
                _HV20Visible = value;
                RaisePropertyChanged(nameof(HV20Visible));
            }
        }

        /// <summary>
        /// This flag is off by default, and ResetVisible leaves it unchanged without an event.
        /// </summary>
        public bool _HV30Visible = false;
        public bool HV30Visible
        {
            get
            {
                return _HV30Visible;
            }

            set
            {
                if (_HV30Visible == value) return;
                _HV30Visible = value;
                RaisePropertyChanged(nameof(HV30Visible));
            }
        }

        /// <summary>
        /// This flag is on after ResetVisible.
        /// </summary>
        public bool _HV40Visible = false;
        public bool HV40Visible
        {
            get
            {
                return _HV40Visible;
            }

            set
            {
                if (_HV40Visible == value) return;
                _HV40Visible = value;
                RaisePropertyChanged(nameof(HV40Visible));
            }
        }

        /// <summary>
        /// This flag is on after ResetVisible; of the HV flags it is set just after HV40Visible.
        /// </summary>
        public bool _HV60Visible = false;
        public bool HV60Visible
        {
            get
            {
                return _HV60Visible;
            }

            set
            {
                if (_HV60Visible == value) return;
                _HV60Visible = value;
                RaisePropertyChanged(nameof(HV60Visible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV80Visible = false;
        public bool HV80Visible
        {
            get
            {
                return _HV80Visible;
            }

            set
            {
                if (_HV80Visible == value) return;
                _HV80Visible = value;
                RaisePropertyChanged(nameof(HV80Visible));
            }
        }

        /// <summary>
        /// This flag is on after ResetVisible and is the last flag that method turns on.
        /// </summary>
        public bool _HV90Visible = false;
        public bool HV90Visible
        {
            get
            {
                return _HV90Visible;
            }

            set
            {
                if (_HV90Visible == value) return;
                _HV90Visible = value;
                RaisePropertyChanged(nameof(HV90Visible));
            }
        }

        /// <summary>
        /// This flag is off by default, like every HV flag after HV90.
        /// </summary>
        public bool _HV120Visible = false;
        public bool HV120Visible
        {
            get
            {
                return _HV120Visible;
            }

            set
            {
                if (_HV120Visible == value) return;
                _HV120Visible = value;
                RaisePropertyChanged(nameof(HV120Visible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV180Visible = false;
        public bool HV180Visible
        {
            get
            {
                return _HV180Visible;
            }

            set
            {
                if (_HV180Visible == value) return;
                _HV180Visible = value;
                RaisePropertyChanged(nameof(HV180Visible));
            }
        }

        /// <summary>
        /// This flag is off by default; it is the last of the HV group's flags.
        /// </summary>
        public bool _HV245Visible = false;
        public bool HV245Visible
        {
            get
            {
                return _HV245Visible;
            }

            set
            {
                if (_HV245Visible == value) return;
                _HV245Visible = value;
                RaisePropertyChanged(nameof(HV245Visible));
            }
        }

        /// <summary>
        /// The YZ flags start here; all eleven are off after ResetVisible.
        /// </summary>
        public bool _HV5YZVisible = false;
        public bool HV5YZVisible
        {
            get
            {
                return _HV5YZVisible;
            }

            set
            {
                if (_HV5YZVisible == value) return;
                _HV5YZVisible = value;
                RaisePropertyChanged(nameof(HV5YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default and raises only when it actually flips.
        /// </summary>
        public bool _HV10YZVisible = false;
        public bool HV10YZVisible
        {
            get
            {
                return _HV10YZVisible;
            }

            set
            {
                if (_HV10YZVisible == value) return;
                _HV10YZVisible = value;
                RaisePropertyChanged(nameof(HV10YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV20YZVisible = false;
        public bool HV20YZVisible
        {
            get
            {
                return _HV20YZVisible;
            }

            set
            {
                if (_HV20YZVisible == value) return;
                _HV20YZVisible = value;
                RaisePropertyChanged(nameof(HV20YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV30YZVisible = false;
        public bool HV30YZVisible
        {
            get
            {
                return _HV30YZVisible;
            }

            set
            {
                if (_HV30YZVisible == value) return;
                _HV30YZVisible = value;
                RaisePropertyChanged(nameof(HV30YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default, unlike HV40Visible.
        /// </summary>
        public bool _HV40YZVisible = false;
        public bool HV40YZVisible
        {
            get
            {
                return _HV40YZVisible;
            }

            set
            {
                if (_HV40YZVisible == value) return;
                _HV40YZVisible = value;
                RaisePropertyChanged(nameof(HV40YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default, unlike HV60Visible.
        /// </summary>
        public bool _HV60YZVisible = false;
        public bool HV60YZVisible
        {
            get
            {
                return _HV60YZVisible;
            }

            set
            {
                if (_HV60YZVisible == value) return;
                _HV60YZVisible = value;
                RaisePropertyChanged(nameof(HV60YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV80YZVisible = false;
        public bool HV80YZVisible
        {
            get
            {
                return _HV80YZVisible;
            }

            set
            {
                if (_HV80YZVisible == value) return;
                _HV80YZVisible = value;
                RaisePropertyChanged(nameof(HV80YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default, unlike HV90Visible.
        /// </summary>
        public bool _HV90YZVisible = false;
        public bool HV90YZVisible
        {
            get
            {
                return _HV90YZVisible;
            }

            set
            {
                if (_HV90YZVisible == value) return;
                _HV90YZVisible = value;
                RaisePropertyChanged(nameof(HV90YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV120YZVisible = false;
        public bool HV120YZVisible
        {
            get
            {
                return _HV120YZVisible;
            }

            set
            {
                if (_HV120YZVisible == value) return;
                _HV120YZVisible = value;
                RaisePropertyChanged(nameof(HV120YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV180YZVisible = false;
        public bool HV180YZVisible
        {
            get
            {
                return _HV180YZVisible;
            }

            set
            {
                if (_HV180YZVisible == value) return;
                _HV180YZVisible = value;
                RaisePropertyChanged(nameof(HV180YZVisible));
            }
        }

        /// <summary>
        /// This flag is off by default and is the last YZ flag.
        /// </summary>
        public bool _HV245YZVisible = false;
        public bool HV245YZVisible
        {
            get
            {
                return _HV245YZVisible;
            }

            set
            {
                if (_HV245YZVisible == value) return;
                _HV245YZVisible = value;
                RaisePropertyChanged(nameof(HV245YZVisible));
            }
        }

        /// <summary>
        /// The EWMA flags start here; ResetVisible sets all eleven off.
        /// </summary>
        public bool _HV5EWMAVisible = false;
        public bool HV5EWMAVisible
        {
            get
            {
                return _HV5EWMAVisible;
            }

            set
            {
                if (_HV5EWMAVisible == value) return;
                _HV5EWMAVisible = value;
                RaisePropertyChanged(nameof(HV5EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV10EWMAVisible = false;
        public bool HV10EWMAVisible
        {
            get
            {
                return _HV10EWMAVisible;
            }

            set
            {
                if (_HV10EWMAVisible == value) return;
                _HV10EWMAVisible = value;
                RaisePropertyChanged(nameof(HV10EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default, unlike HV20Visible.
        /// </summary>
        public bool _HV20EWMAVisible = false;
        public bool HV20EWMAVisible
        {
            get
            {
                return _HV20EWMAVisible;
            }

            set
            {
                if (_HV20EWMAVisible == value) return;
                _HV20EWMAVisible = value;
                RaisePropertyChanged(nameof(HV20EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV30EWMAVisible = false;
        public bool HV30EWMAVisible
        {
            get
            {
                return _HV30EWMAVisible;
            }

            set
            {
                if (_HV30EWMAVisible == value) return;
                _HV30EWMAVisible = value;
                RaisePropertyChanged(nameof(HV30EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV40EWMAVisible = false;
        public bool HV40EWMAVisible
        {
            get
            {
                return _HV40EWMAVisible;
            }

            set
            {
                if (_HV40EWMAVisible == value) return;
                _HV40EWMAVisible = value;
                RaisePropertyChanged(nameof(HV40EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV60EWMAVisible = false;
        public bool HV60EWMAVisible
        {
            get
            {
                return _HV60EWMAVisible;
            }

            set
            {
                if (_HV60EWMAVisible == value) return;
                _HV60EWMAVisible = value;
                RaisePropertyChanged(nameof(HV60EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV80EWMAVisible = false;
        public bool HV80EWMAVisible
        {
            get
            {
                return _HV80EWMAVisible;
            }

            set
            {
                if (_HV80EWMAVisible == value) return;
                _HV80EWMAVisible = value;
                RaisePropertyChanged(nameof(HV80EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV90EWMAVisible = false;
        public bool HV90EWMAVisible
        {
            get
            {
                return _HV90EWMAVisible;
            }

            set
            {
                if (_HV90EWMAVisible == value) return;
                _HV90EWMAVisible = value;
                RaisePropertyChanged(nameof(HV90EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV120EWMAVisible = false;
        public bool HV120EWMAVisible
        {
            get
            {
                return _HV120EWMAVisible;
            }

            set
            {
                if (_HV120EWMAVisible == value) return;
                _HV120EWMAVisible = value;
                RaisePropertyChanged(nameof(HV120EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _HV180EWMAVisible = false;
        public bool HV180EWMAVisible
        {
            get
            {
                return _HV180EWMAVisible;
            }

            set
            {
                if (_HV180EWMAVisible == value) return;
                _HV180EWMAVisible = value;
                RaisePropertyChanged(nameof(HV180EWMAVisible));
            }
        }

        /// <summary>
        /// This flag is off by default and is the last EWMA flag.
        /// </summary>
        public bool _HV245EWMAVisible = false;
        public bool HV245EWMAVisible
        {
            get
            {
                return _HV245EWMAVisible;
            }

            set
            {
                if (_HV245EWMAVisible == value) return;
                _HV245EWMAVisible = value;
                RaisePropertyChanged(nameof(HV245EWMAVisible));
            }
        }

        /// <summary>
        /// The three RV flags start here; all are off after ResetVisible.
        /// </summary>
        public bool _RV5Visible = false;
        public bool RV5Visible
        {
            get
            {
                return _RV5Visible;
            }

            set
            {
                if (_RV5Visible == value) return;
                _RV5Visible = value;
                RaisePropertyChanged(nameof(RV5Visible));
            }
        }

        /// <summary>
        /// This flag is off by default.
        /// </summary>
        public bool _RV10Visible = false;
        public bool RV10Visible
        {
            get
            {
                return _RV10Visible;
            }

            set
            {
                if (_RV10Visible == value) return;
                _RV10Visible = value;
                RaisePropertyChanged(nameof(RV10Visible));
            }
        }

        /// <summary>
        /// This flag is off by default and is the last flag in the class.
        /// </summary>
        public bool _RV20Visible = false;
        public bool RV20Visible
        {
            get
            {
                return _RV20Visible;
            }

            set
            {
                if (_RV20Visible == value) return;
                _RV20Visible = value;
                RaisePropertyChanged(nameof(RV20Visible));
            }
        }

        /// <summary>
        /// The constructor runs ResetVisible so that a new instance starts with the default flag
        /// set rather than the all-false initializers.
        /// </summary>
        public TopProductInfo()
        {
            // Events raised during construction reach no handler, because nothing else holds a
            // reference to the object yet.
            ResetVisible();
        }

        /// <summary>
        /// Every assignment goes through its setter, so only flags whose value changes raise
        /// PropertyChanged, one event each, in the order written here. For example, with all
        /// defaults in place plus HV10Visible set true, a call raises a single event, for
        /// HV10Visible.
        /// </summary>
        public void ResetVisible()
        {
            // Of the two IV flags, only IVVisible is on by default.
            IVVisible = true;
            IVChangedVisible = false;

            // In the HV group, the flags for HV5, HV20, HV40, HV60 and HV90 are set true, and the
            // rest are set false.
            HV5Visible = true;
            HV10Visible = false;
            HV20Visible = true;
            HV30Visible = false;
            HV40Visible = true;
            HV60Visible = true;
            HV80Visible = false;
            HV90Visible = true;
            HV120Visible = false;
            HV180Visible = false;
            HV245Visible = false;

            // Every YZ flag is set false.
            HV5YZVisible = false;
            HV10YZVisible = false;
            HV20YZVisible = false;
            HV30YZVisible = false;
            HV40YZVisible = false;
            HV60YZVisible = false;
            HV80YZVisible = false;
            HV90YZVisible = false;
            HV120YZVisible = false;
            HV180YZVisible = false;
            HV245YZVisible = false;

            // Every EWMA flag is set false.
            HV5EWMAVisible = false;
            HV10EWMAVisible = false;
            HV20EWMAVisible = false;
            HV30EWMAVisible = false;
            HV40EWMAVisible = false;
            HV60EWMAVisible = false;
            HV80EWMAVisible = false;
            HV90EWMAVisible = false;
            HV120EWMAVisible = false;
            HV180EWMAVisible = false;
            HV245EWMAVisible = false;

            // Every RV flag is set false.
            RV5Visible = false;
            RV10Visible = false;
            RV20Visible = false;
        }
    }
}
