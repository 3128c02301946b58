/*
 * Exposes one product-grid row's display values for binding. Each property reads from and writes
 * to a model that the view model creates and owns. Every setter stores the value in the model and
 * then raises PropertyChanged under its own name, so a binding refreshes on each set. No setter
 * checks or converts its value. Subclasses add their row-specific fields over the same m_objModel.
 */
using System.Windows.Media;
using Prism.Mvvm;
using VolCurveManager.Enums;
using VolCurveManager.Models;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// The fields every row of the product grid shows (ProductBase), with change notification, over the
    /// row's model. ProductHeaderViewModel and ProductDataViewModel add their own row fields.
    /// </summary>
    public abstract class ProductBaseViewModel<TModel> : BindableBase where TModel : ProductBase, new()
    {
        /// <summary>
        /// The new() constraint lets each view model build its own model, so no two rows share one.
        /// The field is never reassigned, and every property below passes straight through to it.
        /// </summary>
        protected readonly TModel m_objModel = new TModel();

        /// <summary>
        /// The only column that is not text. It holds the row's kind, which is the same enum
        /// ProductHeaderViewModel keys its child rows by.
        /// </summary>
        public FitType FitType
        {
            get => m_objModel.FitType;
            // Raises even when the value is unchanged, unlike SetProperty. CallerMemberName
            // supplies "FitType", so renaming the property also renames the notification that
            // bindings listen for.
            set { m_objModel.FitType = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Held as display text, like every column from here on. Any number must be formatted
        /// before it is set, and null passes through unchanged.
        /// </summary>
        public string Price
        {
            get => m_objModel.Price;
            set { m_objModel.Price = value; RaisePropertyChanged(); }
        }

        public string IV
        {
            get => m_objModel.IV;
            set { m_objModel.IV = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// PSkw and its two change columns are separate strings. Setting one leaves the others as
        /// they were, so whoever fills the row must set all three.
        /// </summary>
        public string PSkw
        {
            get => m_objModel.PSkw;
            set { m_objModel.PSkw = value; RaisePropertyChanged(); }
        }

        public string PSkwChanged
        {
            get => m_objModel.PSkwChanged;
            set { m_objModel.PSkwChanged = value; RaisePropertyChanged(); }
        }

        public string PSkwPercentageChanged
        {
            get => m_objModel.PSkwPercentageChanged;
            set { m_objModel.PSkwPercentageChanged = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Mirrors the PSkw trio and is likewise set one column at a time.
        /// </summary>
        public string CSkw
        {
            get => m_objModel.CSkw;
            set { m_objModel.CSkw = value; RaisePropertyChanged(); }
        }

        public string CSkwChanged
        {
            get => m_objModel.CSkwChanged;
            set { m_objModel.CSkwChanged = value; RaisePropertyChanged(); }
        }

        public string CSkwPercentageChanged
        {
            get => m_objModel.CSkwPercentageChanged;
            set { m_objModel.CSkwPercentageChanged = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Spd and SpdPercent are independent; neither is derived from the other here.
        /// </summary>
        public string Spd
        {
            get => m_objModel.Spd;
            set { m_objModel.Spd = value; RaisePropertyChanged(); }
        }

        public string SpdPercent
        {
            get => m_objModel.SpdPercent;
            set { m_objModel.SpdPercent = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Days is text as well, so any string comparison on it puts "10" before "9".
        /// </summary>
        public string Days
        {
            get => m_objModel.Days;
            set { m_objModel.Days = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Another trio of a value and two change columns, with no link between its members in this
        /// class.
        /// </summary>
        public string ATV
        {
            get => m_objModel.ATV;
            set { m_objModel.ATV = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The change columns are never computed from ATV here. A new ATV value leaves ATVChanged
        /// and ATVPercentageChanged stale until they are set too.
        /// </summary>
        public string ATVChanged
        {
            get => m_objModel.ATVChanged;
            set { m_objModel.ATVChanged = value; RaisePropertyChanged(); }
        }

        public string ATVPercentageChanged
        {
            get => m_objModel.ATVPercentageChanged;
            set { m_objModel.ATVPercentageChanged = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Four separate columns (CIV25, PIV25, CIV10 and PIV10), each raising only its own name.
        /// </summary>
        public string CIV25
        {
            get => m_objModel.CIV25;
            set { m_objModel.CIV25 = value; RaisePropertyChanged(); }
        }

        public string PIV25
        {
            get => m_objModel.PIV25;
            set { m_objModel.PIV25 = value; RaisePropertyChanged(); }
        }

        public string CIV10
        {
            get => m_objModel.CIV10;
            set { m_objModel.CIV10 = value; RaisePropertyChanged(); }
        }

        public string PIV10
        {
            get => m_objModel.PIV10;
            set { m_objModel.PIV10 = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The FIV trio follows the same pattern as ATV.
        /// </summary>
        public string FIV
        {
            get => m_objModel.FIV;
            set { m_objModel.FIV = value; RaisePropertyChanged(); }
        }

        public string FIVChanged
        {
            get => m_objModel.FIVChanged;
            set { m_objModel.FIVChanged = value; RaisePropertyChanged(); }
        }

        public string FIVPercentageChanged
        {
            get => m_objModel.FIVPercentageChanged;
            set { m_objModel.FIVPercentageChanged = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// FCIV25 and FPIV25 stand alone and have no 10 counterparts, unlike the CIV/PIV group
        /// above.
        /// </summary>
        public string FCIV25
        {
            get => m_objModel.FCIV25;
            set { m_objModel.FCIV25 = value; RaisePropertyChanged(); }
        }

        public string FPIV25
        {
            get => m_objModel.FPIV25;
            set { m_objModel.FPIV25 = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// CTail, PTail and Straddle are single columns with no change companions in this class.
        /// ProductHeaderViewModel adds StraddleChanged and StraddlePercentageChanged, but only to
        /// header rows.
        /// </summary>
        public string CTail
        {
            get => m_objModel.CTail;
            set { m_objModel.CTail = value; RaisePropertyChanged(); }
        }

        public string PTail
        {
            get => m_objModel.PTail;
            set { m_objModel.PTail = value; RaisePropertyChanged(); }
        }

        public string Straddle
        {
            get => m_objModel.Straddle;
            set { m_objModel.Straddle = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// First of eleven HV windows: 5, 10, 20, 30, 40, 60, 80, 90, 120, 180 and 245. The _EWMA
        /// and _YZ families below repeat the same eleven, so adding a window means adding it in all
        /// three families and in the model.
        /// </summary>
        public string HV5
        {
            get => m_objModel.HV5;
            set { m_objModel.HV5 = value; RaisePropertyChanged(); }
        }

        public string HV10
        {
            get => m_objModel.HV10;
            set { m_objModel.HV10 = value; RaisePropertyChanged(); }
        }

        public string HV20
        {
            get => m_objModel.HV20;
            set { m_objModel.HV20 = value; RaisePropertyChanged(); }
        }

        public string HV30
        {
            get => m_objModel.HV30;
            set { m_objModel.HV30 = value; RaisePropertyChanged(); }
        }

        public string HV40
        {
            get => m_objModel.HV40;
            set { m_objModel.HV40 = value; RaisePropertyChanged(); }
        }

        public string HV60
        {
            get => m_objModel.HV60;
            set { m_objModel.HV60 = value; RaisePropertyChanged(); }
        }

        public string HV80
        {
            get => m_objModel.HV80;
            set { m_objModel.HV80 = value; RaisePropertyChanged(); }
        }

        public string HV90
        {
            get => m_objModel.HV90;
            set { m_objModel.HV90 = value; RaisePropertyChanged(); }
        }

        public string HV120
        {
            get => m_objModel.HV120;
            set { m_objModel.HV120 = value; RaisePropertyChanged(); }
        }

        public string HV180
        {
            get => m_objModel.HV180;
            set { m_objModel.HV180 = value; RaisePropertyChanged(); }
        }

        public string HV245
        {
            get => m_objModel.HV245;
            set { m_objModel.HV245 = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// TDate, TDTime and DTime are text too; nothing here parses or orders them.
        /// </summary>
        public string TDate
        {
            get => m_objModel.TDate;
            set { m_objModel.TDate = value; RaisePropertyChanged(); }
        }

        public string TDTime
        {
            get => m_objModel.TDTime;
            set { m_objModel.TDTime = value; RaisePropertyChanged(); }
        }

        public string DTime
        {
            get => m_objModel.DTime;
            set { m_objModel.DTime = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The _EWMA family covers the same eleven windows as the plain HV columns, stored in
        /// separate model fields.
        /// </summary>
        public string HV5_EWMA
        {
            get => m_objModel.HV5_EWMA;
            set { m_objModel.HV5_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV10_EWMA
        {
            get => m_objModel.HV10_EWMA;
            set { m_objModel.HV10_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV20_EWMA
        {
            get => m_objModel.HV20_EWMA;
            set { m_objModel.HV20_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV30_EWMA
        {
            get => m_objModel.HV30_EWMA;
            set { m_objModel.HV30_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV40_EWMA
        {
            get => m_objModel.HV40_EWMA;
            set { m_objModel.HV40_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV60_EWMA
        {
            get => m_objModel.HV60_EWMA;
            set { m_objModel.HV60_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV80_EWMA
        {
            get => m_objModel.HV80_EWMA;
            set { m_objModel.HV80_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV90_EWMA
        {
            get => m_objModel.HV90_EWMA;
            set { m_objModel.HV90_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV120_EWMA
        {
            get => m_objModel.HV120_EWMA;
            set { m_objModel.HV120_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV180_EWMA
        {
            get => m_objModel.HV180_EWMA;
            set { m_objModel.HV180_EWMA = value; RaisePropertyChanged(); }
        }

        public string HV245_EWMA
        {
            get => m_objModel.HV245_EWMA;
            set { m_objModel.HV245_EWMA = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The _YZ family is the third copy of the eleven windows, again with its own model fields.
        /// </summary>
        public string HV5_YZ
        {
            get => m_objModel.HV5_YZ;
            set { m_objModel.HV5_YZ = value; RaisePropertyChanged(); }
        }

        public string HV10_YZ
        {
            get => m_objModel.HV10_YZ;
            set { m_objModel.HV10_YZ = value; RaisePropertyChanged(); }
        }

        public string HV20_YZ
        {
            get => m_objModel.HV20_YZ;
            set { m_objModel.HV20_YZ = value; RaisePropertyChanged(); }
        }

        public string HV30_YZ
        {
            get => m_objModel.HV30_YZ;
            set { m_objModel.HV30_YZ = value; RaisePropertyChanged(); }
        }

        public string HV40_YZ
        {
            get => m_objModel.HV40_YZ;
            set { m_objModel.HV40_YZ = value; RaisePropertyChanged(); }
        }

        public string HV60_YZ
        {
            get => m_objModel.HV60_YZ;
            set { m_objModel.HV60_YZ = value; RaisePropertyChanged(); }
        }

        public string HV80_YZ
        {
            get => m_objModel.HV80_YZ;
            set { m_objModel.HV80_YZ = value; RaisePropertyChanged(); }
        }

        public string HV90_YZ
        {
            get => m_objModel.HV90_YZ;
            set { m_objModel.HV90_YZ = value; RaisePropertyChanged(); }
        }

        public string HV120_YZ
        {
            get => m_objModel.HV120_YZ;
            set { m_objModel.HV120_YZ = value; RaisePropertyChanged(); }
        }

        public string HV180_YZ
        {
            get => m_objModel.HV180_YZ;
            set { m_objModel.HV180_YZ = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Last column. A column added to the model needs its own pass-through property here before
        /// the grid can bind to it.
        /// </summary>
        public string HV245_YZ
        {
            get => m_objModel.HV245_YZ;
            set { m_objModel.HV245_YZ = value; RaisePropertyChanged(); }
        }
    }
}
