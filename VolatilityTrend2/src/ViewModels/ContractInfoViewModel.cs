/*
 * Wraps one contract's row of text figures in a bindable view model. Every property reads and
 * writes a single private ContractInfo model and raises a change notification only when the stored
 * value actually differs. Two read-only figures, CIV25_IV and PIV25_IV, are recomputed on each
 * read by parsing CIV25 or PIV25 together with IV as decimals, so the setters of those inputs also
 * announce the derived names. Rows are linked through a shared ParentCollection: toggling
 * IsShowMonth on one row makes every row in that collection re-announce IsEnabled, which reports
 * the last shown row as not enabled. The constructor fills most text fields with a "-" placeholder
 * before any collection is attached.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Prism.Mvvm;
using Puzzle.Predefine.Command;
using VolatilityTrend2.Enums;

namespace VolatilityTrend2.ViewModels
{
    /// <summary>
    /// Apart from the command field and ParentCollection, no state lives here. Every other property
    /// passes through to m_objModel, and the model is private and created here, so its values reach
    /// the bindings only through these setters.
    /// </summary>
    public class ContractInfoViewModel : BindableBase
    {

        /// <summary>
        /// Created once with the view model and never reassigned, so every binding reads the same
        /// model instance for this object's whole life. Fields keep ContractInfo's own starting
        /// values until the constructor below overwrites them.
        /// </summary>
        private readonly VolatilityTrend2.Models.ContractInfo m_objModel =
            new VolatilityTrend2.Models.ContractInfo();

        #region Property
        /// <summary>
        /// This is the pattern used by every plain property here. The getter reads straight from
        /// the model. The setter compares with the stored value first and returns early on a match,
        /// so assigning the same text twice raises PropertyChanged only once. String == compares
        /// contents, not references, so a freshly built but equal string also counts as no change.
        /// </summary>
        public string Month
        {
            get { return this.m_objModel.Month; }
            set
            {
                if (this.m_objModel.Month == value) return;

                this.m_objModel.Month = value;
                this.RaisePropertyChanged(nameof(Month));
            }
        }

        /// <summary>
        /// PSkw and the six properties after it form one block that the constructor resets to "-"
        /// together. They are stored as display text, so any rounding or sign formatting has to
        /// happen before assignment, because nothing here parses them.
        /// </summary>
        public string PSkw
        {
            get { return this.m_objModel.PSkw; }
            set
            {
                if (this.m_objModel.PSkw == value) return;

                this.m_objModel.PSkw = value;
                this.RaisePropertyChanged(nameof(PSkw));
            }
        }

        public string PSkwHigh
        {
            get { return this.m_objModel.PSkwHigh; }
            set
            {
                if (this.m_objModel.PSkwHigh == value) return;

                this.m_objModel.PSkwHigh = value;
                this.RaisePropertyChanged(nameof(PSkwHigh));
            }
        }

        public string PSkwLow
        {
            get { return this.m_objModel.PSkwLow; }
            set
            {
                if (this.m_objModel.PSkwLow == value) return;

                this.m_objModel.PSkwLow = value;
                this.RaisePropertyChanged(nameof(PSkwLow));
            }
        }

        public string PSkwRank
        {
            get { return this.m_objModel.PSkwRank; }
            set
            {
                if (this.m_objModel.PSkwRank == value) return;

                this.m_objModel.PSkwRank = value;
                this.RaisePropertyChanged(nameof(PSkwRank));
            }
        }

        public string PSkwPercentile
        {
            get { return this.m_objModel.PSkwPercentile; }
            set
            {
                if (this.m_objModel.PSkwPercentile == value) return;

                this.m_objModel.PSkwPercentile = value;
                this.RaisePropertyChanged(nameof(PSkwPercentile));
            }
        }

        public string PSkwChanged
        {
            get { return this.m_objModel.PSkwChanged; }
            set
            {
                if (this.m_objModel.PSkwChanged == value) return;

                this.m_objModel.PSkwChanged = value;
                this.RaisePropertyChanged(nameof(PSkwChanged));
            }
        }
        public string PSkwPercentageChanged
        {
            get { return this.m_objModel.PSkwPercentageChanged; }
            set
            {
                if (this.m_objModel.PSkwPercentageChanged == value) return;

                this.m_objModel.PSkwPercentageChanged = value;
                this.RaisePropertyChanged(nameof(PSkwPercentageChanged));
            }
        }

        /// <summary>
        /// Mirrors the PSkw block member for member: value, high, low, changed, rank, percentile
        /// and percentage changed. The constructor resets both blocks to "-" in the same order.
        /// </summary>
        public string CSkw
        {
            get { return this.m_objModel.CSkw; }
            set
            {
                if (this.m_objModel.CSkw == value) return;

                this.m_objModel.CSkw = value;
                this.RaisePropertyChanged(nameof(CSkw));
            }
        }

        public string CSkwHigh
        {
            get { return this.m_objModel.CSkwHigh; }
            set
            {
                if (this.m_objModel.CSkwHigh == value) return;

                this.m_objModel.CSkwHigh = value;
                this.RaisePropertyChanged(nameof(CSkwHigh));
            }
        }

        public string CSkwLow
        {
            get { return this.m_objModel.CSkwLow; }
            set
            {
                if (this.m_objModel.CSkwLow == value) return;

                this.m_objModel.CSkwLow = value;
                this.RaisePropertyChanged(nameof(CSkwLow));
            }
        }

        public string CSkwChanged
        {
            get { return this.m_objModel.CSkwChanged; }
            set
            {
                if (this.m_objModel.CSkwChanged == value) return;

                this.m_objModel.CSkwChanged = value;
                this.RaisePropertyChanged(nameof(CSkwChanged));
            }
        }

        public string CSkwRank
        {
            get { return this.m_objModel.CSkwRank; }
            set
            {
                if (this.m_objModel.CSkwRank == value) return;

                this.m_objModel.CSkwRank = value;
                this.RaisePropertyChanged(nameof(CSkwRank));
            }
        }

        public string CSkwPercentile
        {
            get { return this.m_objModel.CSkwPercentile; }
            set
            {
                if (this.m_objModel.CSkwPercentile == value) return;

                this.m_objModel.CSkwPercentile = value;
                this.RaisePropertyChanged(nameof(CSkwPercentile));
            }
        }

        public string CSkwPercentageChanged
        {
            get { return this.m_objModel.CSkwPercentageChanged; }
            set
            {
                if (this.m_objModel.CSkwPercentageChanged == value) return;

                this.m_objModel.CSkwPercentageChanged = value;
                this.RaisePropertyChanged(nameof(CSkwPercentageChanged));
            }
        }



        /// <summary>
        /// Unlike most text fields, the constructor starts this one as an empty string rather than
        /// "-". A freshly built row therefore has nothing in this field until a value arrives.
        /// </summary>
        public string PriceChanged
        {
            get { return this.m_objModel.PriceChanged; }
            set
            {
                if (this.m_objModel.PriceChanged == value) return;

                this.m_objModel.PriceChanged = value;
                this.RaisePropertyChanged(nameof(PriceChanged));
            }
        }

        /// <summary>
        /// Price is independent of PriceChangedType and PriceDisplayName. Setting the price text
        /// does not recompute or notify either of them.
        /// </summary>
        public string Price
        {
            get { return this.m_objModel.Price; }
            set
            {
                if (this.m_objModel.Price == value) return;

                this.m_objModel.Price = value;
                this.RaisePropertyChanged(nameof(Price));
            }
        }

        /// <summary>
        /// IV is an input to both computed differences. Besides its own name, the setter also
        /// raises CIV25_IV and PIV25_IV; without those two extra notifications the derived values
        /// would keep showing the difference against the old IV.
        /// </summary>
        public string IV
        {
            get { return this.m_objModel.IV; }
            set
            {
                if (this.m_objModel.IV == value) return;

                this.m_objModel.IV = value;
                this.RaisePropertyChanged(nameof(IV));
                this.RaisePropertyChanged(nameof(CIV25_IV));
                this.RaisePropertyChanged(nameof(PIV25_IV));
            }
        }

        /// <summary>
        /// 最高IV
        /// </summary>
        public string IVHigh
        {
            get { return this.m_objModel.IVHigh; }
            set
            {
                if (this.m_objModel.IVHigh == value) return;

                this.m_objModel.IVHigh = value;
                this.RaisePropertyChanged(nameof(IVHigh));
            }
        }

        /// <summary>
        /// 最低IV
        /// </summary>
        public string IVLow
        {
            get { return this.m_objModel.IVLow; }
            set
            {
                if (this.m_objModel.IVLow == value) return;

                this.m_objModel.IVLow = value;
                this.RaisePropertyChanged(nameof(IVLow));
            }
        }

        public string IVAvg
        {
            get { return this.m_objModel.IVAvg; }
            set
            {
                if (this.m_objModel.IVAvg == value) return;

                this.m_objModel.IVAvg = value;
                this.RaisePropertyChanged(nameof(IVAvg));
            }
        }

        public string IVSD
        {
            get { return this.m_objModel.IVSD; }
            set
            {
                if (this.m_objModel.IVSD == value) return;

                this.m_objModel.IVSD = value;
                this.RaisePropertyChanged(nameof(IVSD));
            }
        }

        /// <summary>
        /// Also starts as an empty string in the constructor, like PriceChanged. IVValueChanged
        /// below is a separate model field and is not reset there at all.
        /// </summary>
        public string IVChanged
        {
            get { return this.m_objModel.IVChanged; }
            set
            {
                if (this.m_objModel.IVChanged == value) return;

                this.m_objModel.IVChanged = value;
                this.RaisePropertyChanged(nameof(IVChanged));
            }
        }

        /// <summary>
        /// IVRank and IVPercentile are stored exactly as given. Nothing here derives them from
        /// IVHigh, IVLow or IV, so they can disagree with those fields if they are assigned
        /// separately.
        /// </summary>
        public string IVRank
        {
            get { return this.m_objModel.IVRank; }
            set
            {
                if (this.m_objModel.IVRank == value) return;

                this.m_objModel.IVRank = value;
                this.RaisePropertyChanged(nameof(IVRank));
            }
        }

        public string IVPercentile
        {
            get { return this.m_objModel.IVPercentile; }
            set
            {
                if (this.m_objModel.IVPercentile == value) return;

                this.m_objModel.IVPercentile = value;
                this.RaisePropertyChanged(nameof(IVPercentile));
            }
        }

        /// <summary>
        /// Paired by name with IVValueChangedType further down, but the two are stored
        /// independently. Setting one never updates or notifies the other.
        /// </summary>
        public string IVValueChanged
        {
            get { return this.m_objModel.IVValueChanged; }
            set
            {
                if (this.m_objModel.IVValueChanged == value) return;

                this.m_objModel.IVValueChanged = value;
                this.RaisePropertyChanged(nameof(IVValueChanged));
            }
        }

        public string IVPercentageChanged
        {
            get { return this.m_objModel.IVPercentageChanged; }
            set
            {
                if (this.m_objModel.IVPercentageChanged == value) return;

                this.m_objModel.IVPercentageChanged = value;
                this.RaisePropertyChanged(nameof(IVPercentageChanged));
            }
        }

        /// <summary>
        /// Spd is backed by the model's Spd field, while its rank and percentile neighbours use the
        /// longer Spread prefix. All three are separate model fields with no computed link between
        /// them.
        /// </summary>
        public string Spd
        {
            get { return this.m_objModel.Spd; }
            set
            {
                if (this.m_objModel.Spd == value) return;

                this.m_objModel.Spd = value;
                this.RaisePropertyChanged(nameof(Spd));
            }
        }

        public string SpreadRank
        {
            get { return this.m_objModel.SpreadRank; }
            set
            {
                if (this.m_objModel.SpreadRank == value) return;

                this.m_objModel.SpreadRank = value;
                this.RaisePropertyChanged(nameof(SpreadRank));
            }
        }
        public string SpreadPercentile
        {
            get { return this.m_objModel.SpreadPercentile; }
            set
            {
                if (this.m_objModel.SpreadPercentile == value) return;

                this.m_objModel.SpreadPercentile = value;
                this.RaisePropertyChanged(nameof(SpreadPercentile));
            }
        }



        public string SpdPercentChanged
        {
            get { return this.m_objModel.SpdPercentChanged; }
            set
            {
                if (this.m_objModel.SpdPercentChanged == value) return;

                this.m_objModel.SpdPercentChanged = value;
                this.RaisePropertyChanged(nameof(SpdPercentChanged));
            }
        }

        /// <summary>
        /// Not reset by the constructor, so until it is first assigned it holds whatever value the
        /// new ContractInfo model starts with.
        /// </summary>
        public string SpdChangeFromYesterday
        {
            get { return this.m_objModel.SpdChangeFromYesterday; }
            set
            {
                if (this.m_objModel.SpdChangeFromYesterday == value) return;

                this.m_objModel.SpdChangeFromYesterday = value;
                this.RaisePropertyChanged(nameof(SpdChangeFromYesterday));
            }
        }

        public string SpdEarningsYield
        {
            get { return this.m_objModel.SpdEarningsYield; }
            set
            {
                if (this.m_objModel.SpdEarningsYield == value) return;

                this.m_objModel.SpdEarningsYield = value;
                this.RaisePropertyChanged(nameof(SpdEarningsYield));
            }
        }

        /// <summary>
        /// QuoteChanged and QuotePercentageChanged are a separate pair from PriceChanged. The
        /// constructor resets both of them to "-", whereas PriceChanged starts empty.
        /// </summary>
        public string QuoteChanged
        {
            get { return this.m_objModel.QuoteChanged; }
            set
            {
                if (this.m_objModel.QuoteChanged == value) return;

                this.m_objModel.QuoteChanged = value;
                this.RaisePropertyChanged(nameof(QuoteChanged));
            }
        }

        public string QuotePercentageChanged
        {
            get { return this.m_objModel.QuotePercentageChanged; }
            set
            {
                if (this.m_objModel.QuotePercentageChanged == value) return;

                this.m_objModel.QuotePercentageChanged = value;
                this.RaisePropertyChanged(nameof(QuotePercentageChanged));
            }
        }

        /// <summary>
        /// Of the four ATV properties, the constructor resets ATV, ATVChanged and
        /// ATVPercentageChanged to "-". It leaves ATVPercentage at its model starting value.
        /// </summary>
        public string ATV
        {
            get { return this.m_objModel.ATV; }
            set
            {
                if (this.m_objModel.ATV == value) return;

                this.m_objModel.ATV = value;
                this.RaisePropertyChanged(nameof(ATV));
            }
        }

        public string ATVPercentage
        {
            get { return this.m_objModel.ATVPercentage; }
            set
            {
                if (this.m_objModel.ATVPercentage == value) return;

                this.m_objModel.ATVPercentage = value;
                this.RaisePropertyChanged(nameof(ATVPercentage));
            }
        }

        public string ATVPercentageChanged
        {
            get { return this.m_objModel.ATVPercentageChanged; }
            set
            {
                if (this.m_objModel.ATVPercentageChanged == value) return;

                this.m_objModel.ATVPercentageChanged = value;
                this.RaisePropertyChanged(nameof(ATVPercentageChanged));
            }
        }

        public string ATVChanged
        {
            get { return this.m_objModel.ATVChanged; }
            set
            {
                if (this.m_objModel.ATVChanged == value) return;

                this.m_objModel.ATVChanged = value;
                this.RaisePropertyChanged(nameof(ATVChanged));
            }
        }

        /// <summary>
        /// Feeds CIV25_IV, so the setter raises that derived name right after its own. PIV25 below
        /// does the same for PIV25_IV, and neither setter touches the other pair's derived value.
        /// </summary>
        public string CIV25
        {
            get { return this.m_objModel.CIV25; }
            set
            {
                if (this.m_objModel.CIV25 == value) return;

                this.m_objModel.CIV25 = value;
                this.RaisePropertyChanged(nameof(CIV25));
                this.RaisePropertyChanged(nameof(CIV25_IV));
            }
        }

        public string PIV25
        {
            get { return this.m_objModel.PIV25; }
            set
            {
                if (this.m_objModel.PIV25 == value) return;

                this.m_objModel.PIV25 = value;
                this.RaisePropertyChanged(nameof(PIV25));
                this.RaisePropertyChanged(nameof(PIV25_IV));
            }
        }

        /// <summary>
        /// Computed on every read rather than stored: both strings are parsed as decimals and the
        /// difference is returned as text. Example: CIV25 "21.50" and IV "20.0" give 21.50 - 20.0 =
        /// 1.50, returned as "1.50" because decimal subtraction keeps the larger scale. If either
        /// side fails to parse, including "-", null or an empty string, the getter falls back to
        /// "-". Parsing and ToString both use the current culture, so the decimal separator follows
        /// the machine's settings.
        /// </summary>
        public string CIV25_IV
        {
            get
            {
                // The zero starting values are overwritten by TryParse and never reach the result.
                decimal civ25 = 0;
                decimal iv = 0;
                // The && short-circuits, so when CIV25 does not parse, IV is never parsed. Both
                // parses have to succeed for a number to be returned.
                if (decimal.TryParse(this.m_objModel.CIV25, out civ25) &&
                    decimal.TryParse(this.m_objModel.IV, out iv))
                {
                    return (civ25 - iv).ToString();
                }

                // Also reached when IV parses but CIV25 still holds the "-" placeholder, which is
                // the state right after construction.
                return "-";
            }
            // Assignments are accepted and ignored, so a two-way binding or any caller can write
            // here without error. The value read still comes only from CIV25 and IV, and this
            // setter raises no notification.
            set
            {
            }
        }

        /// <summary>
        /// Same rule as CIV25_IV, but with PIV25 as the first operand. Example: PIV25 "18" and IV
        /// "20.5" give 18 - 20.5 = -2.5, returned as "-2.5". Where the culture's negative sign is a
        /// hyphen, a negative result begins with the same character as the "-" placeholder, so only
        /// the whole string tells them apart.
        /// </summary>
        public string PIV25_IV
        {
            get
            {
                decimal piv25 = 0;
                decimal iv = 0;
                if (decimal.TryParse(this.m_objModel.PIV25, out piv25) &&
                    decimal.TryParse(this.m_objModel.IV, out iv))
                {
                    // Subtraction order is PIV25 minus IV, matching CIV25 minus IV above, so a
                    // PIV25 below IV yields a negative result.
                    return (piv25 - iv).ToString();
                }

                return "-";
            }
            // Writes are dropped here as in CIV25_IV. Refreshes of this value come only from the
            // PIV25 and IV setters.
            set
            {
            }
        }

        /// <summary>
        /// Unlike CIV25 and PIV25, CIV10 and PIV10 feed no computed property, so their setters
        /// raise only their own names.
        /// </summary>
        public string CIV10
        {
            get { return this.m_objModel.CIV10; }
            set
            {
                if (this.m_objModel.CIV10 == value) return;

                this.m_objModel.CIV10 = value;
                this.RaisePropertyChanged(nameof(CIV10));
            }
        }

        public string PIV10
        {
            get { return this.m_objModel.PIV10; }
            set
            {
                if (this.m_objModel.PIV10 == value) return;

                this.m_objModel.PIV10 = value;
                this.RaisePropertyChanged(nameof(PIV10));
            }
        }

        /// <summary>
        /// FIV, its two change fields, FCIV25 and FPIV25 are plain pass-throughs. FCIV25 and FPIV25
        /// take no part in the CIV25_IV or PIV25_IV differences, which read only CIV25, PIV25 and
        /// IV.
        /// </summary>
        public string FIV
        {
            get { return this.m_objModel.FIV; }
            set
            {
                if (this.m_objModel.FIV == value) return;

                this.m_objModel.FIV = value;
                this.RaisePropertyChanged(nameof(FIV));
            }
        }

        public string FIVChanged
        {
            get { return this.m_objModel.FIVChanged; }
            set
            {
                if (this.m_objModel.FIVChanged == value) return;

                this.m_objModel.FIVChanged = value;
                this.RaisePropertyChanged(nameof(FIVChanged));
            }
        }

        public string FIVPercentageChanged
        {
            get { return this.m_objModel.FIVPercentageChanged; }
            set
            {
                if (this.m_objModel.FIVPercentageChanged == value) return;

                this.m_objModel.FIVPercentageChanged = value;
                this.RaisePropertyChanged(nameof(FIVPercentageChanged));
            }
        }

        public string FCIV25
        {
            get { return this.m_objModel.FCIV25; }
            set
            {
                if (this.m_objModel.FCIV25 == value) return;

                this.m_objModel.FCIV25 = value;
                this.RaisePropertyChanged(nameof(FCIV25));
            }
        }

        public string FPIV25
        {
            get { return this.m_objModel.FPIV25; }
            set
            {
                if (this.m_objModel.FPIV25 == value) return;

                this.m_objModel.FPIV25 = value;
                this.RaisePropertyChanged(nameof(FPIV25));
            }
        }

        public string CTail
        {
            get { return this.m_objModel.CTail; }
            set
            {
                if (this.m_objModel.CTail == value) return;

                this.m_objModel.CTail = value;
                this.RaisePropertyChanged(nameof(CTail));
            }
        }

        public string PTail
        {
            get { return this.m_objModel.PTail; }
            set
            {
                if (this.m_objModel.PTail == value) return;

                this.m_objModel.PTail = value;
                this.RaisePropertyChanged(nameof(PTail));
            }
        }

        /// <summary>
        /// Straddle's change pair, StraddleChanged and StraddlePercentageChanged, sits further down
        /// next to the RV fields. All three are independent model fields.
        /// </summary>
        public string Straddle
        {
            get { return this.m_objModel.Straddle; }
            set
            {
                if (this.m_objModel.Straddle == value) return;

                this.m_objModel.Straddle = value;
                this.RaisePropertyChanged(nameof(Straddle));
            }
        }

        /// <summary>
        /// This is the first of eleven plain HV fields, numbered 5 through 245. The _YZ and _EWMA
        /// groups after it repeat the same eleven suffixes, and the constructor resets all
        /// thirty-three to "-".
        /// </summary>
        public string HV5
        {
            get { return this.m_objModel.HV5; }
            set
            {
                if (this.m_objModel.HV5 == value) return;

                this.m_objModel.HV5 = value;
                this.RaisePropertyChanged(nameof(HV5));
            }
        }

        public string HV10
        {
            get { return this.m_objModel.HV10; }
            set
            {
                if (this.m_objModel.HV10 == value) return;

                this.m_objModel.HV10 = value;
                this.RaisePropertyChanged(nameof(HV10));
            }
        }

        public string HV20
        {
            get { return this.m_objModel.HV20; }
            set
            {
                if (this.m_objModel.HV20 == value) return;

                this.m_objModel.HV20 = value;
                this.RaisePropertyChanged(nameof(HV20));
            }
        }

        public string HV30
        {
            get { return this.m_objModel.HV30; }
            set
            {
                if (this.m_objModel.HV30 == value) return;

                this.m_objModel.HV30 = value;
                this.RaisePropertyChanged(nameof(HV30));
            }
        }

        public string HV40
        {
            get { return this.m_objModel.HV40; }
            set
            {
                if (this.m_objModel.HV40 == value) return;

                this.m_objModel.HV40 = value;
                this.RaisePropertyChanged(nameof(HV40));
            }
        }

        public string HV60
        {
            get { return this.m_objModel.HV60; }
            set
            {
                if (this.m_objModel.HV60 == value) return;

                this.m_objModel.HV60 = value;
                this.RaisePropertyChanged(nameof(HV60));
            }
        }

        public string HV80
        {
            get { return this.m_objModel.HV80; }
            set
            {
                if (this.m_objModel.HV80 == value) return;

                this.m_objModel.HV80 = value;
                this.RaisePropertyChanged(nameof(HV80));
            }
        }

        public string HV90
        {
            get { return this.m_objModel.HV90; }
            set
            {
                if (this.m_objModel.HV90 == value) return;

                this.m_objModel.HV90 = value;
                this.RaisePropertyChanged(nameof(HV90));
            }
        }
        public string HV120
        {
            get { return this.m_objModel.HV120; }
            set
            {
                if (this.m_objModel.HV120 == value) return;

                this.m_objModel.HV120 = value;
                this.RaisePropertyChanged(nameof(HV120));
            }
        }

        public string HV180
        {
            get { return this.m_objModel.HV180; }
            set
            {
                if (this.m_objModel.HV180 == value) return;

                this.m_objModel.HV180 = value;
                this.RaisePropertyChanged(nameof(HV180));
            }
        }
        public string HV245
        {
            get { return this.m_objModel.HV245; }
            set
            {
                if (this.m_objModel.HV245 == value) return;

                this.m_objModel.HV245 = value;
                this.RaisePropertyChanged(nameof(HV245));
            }
        }

        /// <summary>
        /// Each _YZ property is backed by its own model field, separate from the plain HV field
        /// with the same number. Setting HV5 does not notify HV5_YZ, and the reverse is also true.
        /// </summary>
        public string HV5_YZ
        {
            get { return this.m_objModel.HV5_YZ; }
            set
            {
                if (this.m_objModel.HV5_YZ == value) return;

                this.m_objModel.HV5_YZ = value;
                this.RaisePropertyChanged(nameof(HV5_YZ));
            }
        }

        public string HV10_YZ
        {
            get { return this.m_objModel.HV10_YZ; }
            set
            {
                if (this.m_objModel.HV10_YZ == value) return;

                this.m_objModel.HV10_YZ = value;
                this.RaisePropertyChanged(nameof(HV10_YZ));
            }
        }

        public string HV20_YZ
        {
            get { return this.m_objModel.HV20_YZ; }
            set
            {
                if (this.m_objModel.HV20_YZ == value) return;

                this.m_objModel.HV20_YZ = value;
                this.RaisePropertyChanged(nameof(HV20_YZ));
            }
        }

        public string HV30_YZ
        {
            get { return this.m_objModel.HV30_YZ; }
            set
            {
                if (this.m_objModel.HV30_YZ == value) return;

                this.m_objModel.HV30_YZ = value;
                this.RaisePropertyChanged(nameof(HV30_YZ));
            }
        }

        public string HV40_YZ
        {
            get { return this.m_objModel.HV40_YZ; }
            set
            {
                if (this.m_objModel.HV40_YZ == value) return;

                this.m_objModel.HV40_YZ = value;
                this.RaisePropertyChanged(nameof(HV40_YZ));
            }
        }

        public string HV60_YZ
        {
            get { return this.m_objModel.HV60_YZ; }
            set
            {
                if (this.m_objModel.HV60_YZ == value) return;

                this.m_objModel.HV60_YZ = value;
                this.RaisePropertyChanged(nameof(HV60_YZ));
            }
        }

        public string HV80_YZ
        {
            get { return this.m_objModel.HV80_YZ; }
            set
            {
                if (this.m_objModel.HV80_YZ == value) return;

                this.m_objModel.HV80_YZ = value;
                this.RaisePropertyChanged(nameof(HV80_YZ));
            }
        }

        public string HV90_YZ
        {
            get { return this.m_objModel.HV90_YZ; }
            set
            {
                if (this.m_objModel.HV90_YZ == value) return;

                this.m_objModel.HV90_YZ = value;
                this.RaisePropertyChanged(nameof(HV90_YZ));
            }
        }

        public string HV120_YZ
        {
            get { return this.m_objModel.HV120_YZ; }
            set
            {
                if (this.m_objModel.HV120_YZ == value) return;

                this.m_objModel.HV120_YZ = value;
                this.RaisePropertyChanged(nameof(HV120_YZ));
            }
        }

        public string HV180_YZ
        {
            get { return this.m_objModel.HV180_YZ; }
            set
            {
                if (this.m_objModel.HV180_YZ == value) return;

                this.m_objModel.HV180_YZ = value;
                this.RaisePropertyChanged(nameof(HV180_YZ));
            }
        }

        public string HV245_YZ
        {
            get { return this.m_objModel.HV245_YZ; }
            set
            {
                if (this.m_objModel.HV245_YZ == value) return;

                this.m_objModel.HV245_YZ = value;
                this.RaisePropertyChanged(nameof(HV245_YZ));
            }
        }

        /// <summary>
        /// The _EWMA group follows the same rule. No property in the three HV groups is computed
        /// from another, so each one changes only when its own setter receives a different string.
        /// </summary>
        public string HV5_EWMA
        {
            get { return this.m_objModel.HV5_EWMA; }
            set
            {
                if (this.m_objModel.HV5_EWMA == value) return;

                this.m_objModel.HV5_EWMA = value;
                this.RaisePropertyChanged(nameof(HV5_EWMA));
            }
        }

        public string HV10_EWMA
        {
            get { return this.m_objModel.HV10_EWMA; }
            set
            {
                if (this.m_objModel.HV10_EWMA == value) return;

                this.m_objModel.HV10_EWMA = value;
                this.RaisePropertyChanged(nameof(HV10_EWMA));
            }
        }

        public string HV20_EWMA
        {
            get { return this.m_objModel.HV20_EWMA; }
            set
            {
                if (this.m_objModel.HV20_EWMA == value) return;

                this.m_objModel.HV20_EWMA = value;
                this.RaisePropertyChanged(nameof(HV20_EWMA));
            }
        }

        public string HV30_EWMA
        {
            get { return this.m_objModel.HV30_EWMA; }
            set
            {
                if (this.m_objModel.HV30_EWMA == value) return;

                this.m_objModel.HV30_EWMA = value;
                this.RaisePropertyChanged(nameof(HV30_EWMA));
            }
        }

        public string HV40_EWMA
        {
            get { return this.m_objModel.HV40_EWMA; }
            set
            {
                if (this.m_objModel.HV40_EWMA == value) return;

                this.m_objModel.HV40_EWMA = value;
                this.RaisePropertyChanged(nameof(HV40_EWMA));
            }
        }

        public string HV60_EWMA
        {
            get { return this.m_objModel.HV60_EWMA; }
            set
            {
                if (this.m_objModel.HV60_EWMA == value) return;

                this.m_objModel.HV60_EWMA = value;
                this.RaisePropertyChanged(nameof(HV60_EWMA));
            }
        }

        public string HV80_EWMA
        {
            get { return this.m_objModel.HV80_EWMA; }
            set
            {
                if (this.m_objModel.HV80_EWMA == value) return;

                this.m_objModel.HV80_EWMA = value;
                this.RaisePropertyChanged(nameof(HV80_EWMA));
            }
        }

        public string HV90_EWMA
        {
            get { return this.m_objModel.HV90_EWMA; }
            set
            {
                if (this.m_objModel.HV90_EWMA == value) return;

                this.m_objModel.HV90_EWMA = value;
                this.RaisePropertyChanged(nameof(HV90_EWMA));
            }
        }

        public string HV120_EWMA
        {
            get { return this.m_objModel.HV120_EWMA; }
            set
            {
                if (this.m_objModel.HV120_EWMA == value) return;

                this.m_objModel.HV120_EWMA = value;
                this.RaisePropertyChanged(nameof(HV120_EWMA));
            }
        }

        public string HV180_EWMA
        {
            get { return this.m_objModel.HV180_EWMA; }
            set
            {
                if (this.m_objModel.HV180_EWMA == value) return;

                this.m_objModel.HV180_EWMA = value;
                this.RaisePropertyChanged(nameof(HV180_EWMA));
            }
        }

        public string HV245_EWMA
        {
            get { return this.m_objModel.HV245_EWMA; }
            set
            {
                if (this.m_objModel.HV245_EWMA == value) return;

                this.m_objModel.HV245_EWMA = value;
                this.RaisePropertyChanged(nameof(HV245_EWMA));
            }
        }

        /// <summary>
        /// RV5, RV10 and RV20 are the only numbered fields in this stretch that the constructor
        /// does not reset. They keep the model's starting values until first assigned.
        /// </summary>
        public string RV5
        {
            get { return this.m_objModel.RV5; }
            set
            {
                if (this.m_objModel.RV5 == value) return;

                this.m_objModel.RV5 = value;
                this.RaisePropertyChanged(nameof(RV5));
            }
        }

        public string RV10
        {
            get { return this.m_objModel.RV10; }
            set
            {
                if (this.m_objModel.RV10 == value) return;

                this.m_objModel.RV10 = value;
                this.RaisePropertyChanged(nameof(RV10));
            }
        }

        public string RV20
        {
            get { return this.m_objModel.RV20; }
            set
            {
                if (this.m_objModel.RV20 == value) return;

                this.m_objModel.RV20 = value;
                this.RaisePropertyChanged(nameof(RV20));
            }
        }

        public string StraddleChanged
        {
            get { return this.m_objModel.StraddleChanged; }
            set
            {
                if (this.m_objModel.StraddleChanged == value) return;

                this.m_objModel.StraddleChanged = value;
                this.RaisePropertyChanged(nameof(StraddleChanged));
            }
        }

        public string StraddlePercentageChanged
        {
            get { return this.m_objModel.StraddlePercentageChanged; }
            set
            {
                if (this.m_objModel.StraddlePercentageChanged == value) return;

                this.m_objModel.StraddlePercentageChanged = value;
                this.RaisePropertyChanged(nameof(StraddlePercentageChanged));
            }
        }

        /// <summary>
        /// TDate, TDate2, Days, TradingDays and the three time fields are kept as text like the
        /// figures. Nothing here parses or compares them as dates or numbers, so their format is
        /// set entirely by whoever assigns them.
        /// </summary>
        public string TDate
        {
            get { return this.m_objModel.TDate; }
            set
            {
                if (this.m_objModel.TDate == value) return;

                this.m_objModel.TDate = value;
                this.RaisePropertyChanged(nameof(TDate));
            }
        }

        public string TDate2
        {
            get { return this.m_objModel.TDate2; }
            set
            {
                if (this.m_objModel.TDate2 == value) return;

                this.m_objModel.TDate2 = value;
                this.RaisePropertyChanged(nameof(TDate2));
            }
        }

        public string Days
        {
            get { return this.m_objModel.Days; }
            set
            {
                if (this.m_objModel.Days == value) return;

                this.m_objModel.Days = value;
                this.RaisePropertyChanged(nameof(Days));
            }
        }

        public string TradingDays
        {
            get { return this.m_objModel.TradingDays; }
            set
            {
                if (this.m_objModel.TradingDays == value) return;

                this.m_objModel.TradingDays = value;
                this.RaisePropertyChanged(nameof(TradingDays));
            }
        }

        public string TDTime
        {
            get { return this.m_objModel.TDTime; }
            set
            {
                if (this.m_objModel.TDTime == value) return;

                this.m_objModel.TDTime = value;
                this.RaisePropertyChanged(nameof(TDTime));
            }
        }

        public string DTime
        {
            get { return this.m_objModel.DTime; }
            set
            {
                if (this.m_objModel.DTime == value) return;

                this.m_objModel.DTime = value;
                this.RaisePropertyChanged(nameof(DTime));
            }
        }

        public string CDTime
        {
            get { return this.m_objModel.CDTime; }
            set
            {
                if (this.m_objModel.CDTime == value) return;

                this.m_objModel.CDTime = value;
                this.RaisePropertyChanged(nameof(CDTime));
            }
        }


        /// <summary>
        /// Not reset in the constructor, so it starts at the model's own value.
        /// </summary>
        public string PriceDisplayName
        {
            get { return this.m_objModel.PriceDisplayName; }
            set
            {
                if (this.m_objModel.PriceDisplayName == value) return;

                this.m_objModel.PriceDisplayName = value;
                this.RaisePropertyChanged(nameof(PriceDisplayName));
            }
        }

        /// <summary>
        /// A plain flag stored in the model. The constructor sets it to false, which raises no
        /// notification if the model already holds false, because of the equality check.
        /// </summary>
        public bool IsHot
        {
            get { return this.m_objModel.IsHot; }
            set
            {
                if (this.m_objModel.IsHot == value) return;

                this.m_objModel.IsHot = value;
                this.RaisePropertyChanged(nameof(IsHot));
            }
        }

        /// <summary>
        /// Changing this flag alters how many rows in ParentCollection are shown, and IsEnabled of
        /// every row depends on that count. The setter therefore re-announces IsEnabled here and
        /// then on each row of the collection. Example: three rows with two shown; hiding one
        /// leaves one shown, and after the loop that remaining row reports IsEnabled false.
        /// </summary>
        public bool IsShowMonth
        {
            get { return this.m_objModel.IsShowMonth; }
            set
            {
                if (this.m_objModel.IsShowMonth == value) return;

                this.m_objModel.IsShowMonth = value;
                this.RaisePropertyChanged(nameof(IsShowMonth));
                // Raised even though the loop below raises it again for this row when the row
                // belongs to ParentCollection. A row without a collection still gets its own
                // refresh this way.
                this.RaisePropertyChanged(nameof(IsEnabled));
                // ParentCollection is null until the owner assigns it, including during the
                // constructor's IsShowMonth = false. In that case the sibling refresh is skipped.
                if (ParentCollection != null)
                {
                    foreach (var item in ParentCollection)
                    {
                        // UpdateEnabled only raises a notification, and each row recomputes
                        // IsEnabled on its next read. The loop itself does no counting.
                        item.UpdateEnabled();
                    }
                }
            }
        }

        /// <summary>
        /// Computed on each read from ParentCollection and never stored. A row with no collection,
        /// or with an empty one, is never enabled. A shown row is disabled when it is the single
        /// shown row, so at least one row stays shown once one exists. If no row is shown, every
        /// row in a non-empty collection is enabled. Example: A shown, B and C hidden gives A false
        /// and B and C true; showing B then makes all three true.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // The null check comes before Count, so a row that has not been attached reads as
                // not enabled instead of throwing.
                if (this.ParentCollection == null || ParentCollection.Count == 0)
                {
                    return false;
                }

                // Count with a predicate walks the whole collection on each read. With 12 rows,
                // one IsShowMonth change refreshes 12 rows, and each one counts 12 items, for 144
                // checks.
                if (this.ParentCollection.Count(i => i.IsShowMonth) == 1 &&
                    this.IsShowMonth)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// ChangedType values are compared with ==, so assigning the same enum member raises
        /// nothing. The constructor sets PriceChangedType but leaves this one at the model's
        /// starting value.
        /// </summary>
        public ChangedType IVValueChangedType
        {
            get { return this.m_objModel.IVValueChangedType; }
            set
            {
                if (this.m_objModel.IVValueChangedType == value) return;

                this.m_objModel.IVValueChangedType = value;
                this.RaisePropertyChanged(nameof(IVValueChangedType));
            }
        }

        /// <summary>
        /// This is the only ChangedType the constructor sets, to Par, so a new row starts in that
        /// state whatever the model held before.
        /// </summary>
        public ChangedType PriceChangedType
        {
            get { return this.m_objModel.PriceChangedType; }
            set
            {
                if (this.m_objModel.PriceChangedType == value) return;

                this.m_objModel.PriceChangedType = value;
                this.RaisePropertyChanged(nameof(PriceChangedType));
            }
        }

        /// <summary>
        /// Nothing in this class creates the command, so it stays null until something assigns
        /// IsShowMonthChangedCommand.
        /// </summary>
        RelayCommand m_objIsShowMonthChangedCommand;

        public ICommand IsShowMonthChangedCommand
        {
            get { return m_objIsShowMonthChangedCommand; }
            set
            {
                // The as cast turns any ICommand that is not a RelayCommand into null, and the
                // getter then returns null. No notification is raised for this property either
                // way.
                m_objIsShowMonthChangedCommand = value as RelayCommand;
            }
        }

        /// <summary>
        /// The collection this row belongs to, shared by its sibling rows; IsEnabled and the
        /// IsShowMonth setter both read it. Assigning it raises no notification, and IsEnabled
        /// reads false while it is null. After attaching rows, bindings pick up the new IsEnabled
        /// only once UpdateEnabled is called or some IsShowMonth changes.
        /// </summary>
        public ObservableCollection<ContractInfoViewModel> ParentCollection { get; set; }


        #endregion // Property

        /// <summary>
        /// Routes every default through the property setters, so each assignment that differs from
        /// the model's starting value raises PropertyChanged. Most text fields get "-". CIV25_IV
        /// and PIV25_IV also treat "-" as unparsable, so both start out returning "-".
        /// </summary>
        public ContractInfoViewModel()
        {
            this.PriceChanged = "";
            this.IVChanged = "";
            this.Month = "-";
            this.PSkw = "-";
            this.PSkwHigh = "-";
            this.PSkwLow = "-";
            this.PSkwChanged = "-";
            this.PSkwRank = "-";
            this.PSkwPercentile = "-";
            this.PSkwPercentageChanged = "-";
            this.CSkw = "-";
            this.CSkwHigh = "-";
            this.CSkwLow = "-";
            this.CSkwChanged = "-";
            this.CSkwRank = "-";
            this.CSkwPercentile = "-";
            this.CSkwPercentageChanged = "-";
            this.Price = "-";
            // IV is set before CIV25 and PIV25. Since all three hold "-", the derived properties
            // report "-" whatever the order.
            this.IV = "-";
            this.IVHigh = "-";
            this.IVLow = "-";
            this.IVAvg = "-";
            this.IVSD = "-";
            this.IVRank = "-";
            this.IVPercentile = "-";
            this.Spd = "-";
            this.SpreadRank = "-";
            this.SpreadPercentile = "-";
            this.SpdPercentChanged = "-";
            this.SpdEarningsYield = "-";
            this.QuoteChanged = "-";
            this.QuotePercentageChanged = "-";
            this.ATV = "-";
            this.ATVChanged = "-";
            this.ATVPercentageChanged = "-";
            this.CIV25 = "-";
            this.PIV25 = "-";
            this.CIV10 = "-";
            this.PIV10 = "-";
            this.FIV = "-";
            this.FIVChanged = "-";
            this.FIVPercentageChanged = "-";
            this.FCIV25 = "-";
            this.FPIV25 = "-";
            this.CTail = "-";
            this.PTail = "-";
            this.Straddle = "-";
            this.HV5 = "-";
            this.HV10 = "-";
            this.HV20 = "-";
            this.HV30 = "-";
            this.HV40 = "-";
            this.HV60 = "-";
            this.HV80 = "-";
            this.HV90 = "-";
            this.HV120 = "-";
            this.HV180 = "-";
            this.HV245 = "-";
            this.HV5_YZ = "-";
            this.HV10_YZ = "-";
            this.HV20_YZ = "-";
            this.HV30_YZ = "-";
            this.HV40_YZ = "-";
            this.HV60_YZ = "-";
            this.HV80_YZ = "-";
            this.HV90_YZ = "-";
            this.HV120_YZ = "-";
            this.HV180_YZ = "-";
            this.HV245_YZ = "-";
            this.HV5_EWMA = "-";
            this.HV10_EWMA = "-";
            this.HV20_EWMA = "-";
            this.HV30_EWMA = "-";
            this.HV40_EWMA = "-";
            this.HV60_EWMA = "-";
            this.HV80_EWMA = "-";
            this.HV90_EWMA = "-";
            this.HV120_EWMA = "-";
            this.HV180_EWMA = "-";
            this.HV245_EWMA = "-";
            this.StraddleChanged = "-";
            this.StraddlePercentageChanged = "-";
            this.IVPercentageChanged = "-";
            this.TDate = "-";
            this.TDate2 = "-";
            this.Days = "-";
            this.TradingDays = "-";
            this.TDTime = "-";
            this.DTime = "-";
            this.CDTime = "-";
            this.IsHot = false;
            // Runs with ParentCollection still null, so it cannot refresh siblings. IsEnabled
            // reads false for this row until a collection is assigned.
            this.IsShowMonth = false;
            this.PriceChangedType = ChangedType.Par;
        }

        /// <summary>
        /// Raises IsEnabled for this row without changing any state. The IsShowMonth setter calls
        /// it on every row of ParentCollection, and an owner can call it after assigning
        /// ParentCollection so that the first computed value reaches the bindings.
        /// </summary>
        public void UpdateEnabled()
        {
            this.RaisePropertyChanged(nameof(IsEnabled));
        }
    }
}
