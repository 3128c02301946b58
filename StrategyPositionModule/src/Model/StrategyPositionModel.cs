/*
 * Plain data holders for the strategy-position module. They cover one grid row per position with
 * its Greeks both as decimals and as display text, a group-totals record with the same numeric
 * fields, the open/close filter flags, a combo-box entry and a column-visibility pair. All are
 * public fields with no change notification, so whoever changes them must refresh any bound view.
 */
namespace StrategyPositionModule.Model
{
    using System.Windows;

    /// <summary>
    /// One row of the strategy-position grid (PositionDataViewModel).
    /// </summary>
    public class PositionData
    {
        /// <summary>
        /// Each ID and name appears twice, raw and for display; nothing here derives one from the
        /// other.
        /// </summary>
        public string AccountID = "";
        public string ShowAccountID = "";
        public string AccountName = "";
        public string ShowAccountName = "";
        public string Symbol = "";
        public string ProductShowName = "";
        public string ProductName = "";
        public string Exchange = "";
        public int Quantity = 0;
        public int OtherQty = 0;
        public string OtherQtyEqualQuantity = "";
        /// <summary>
        /// The String fields hold formatted text beside the decimal fields below, and nothing here
        /// keeps a string in step with its number.
        /// </summary>
        public string AveragePriceString = "";
        public string DDeltaString = "";
        public string DGammaString = "";
        public string PctDGammaString = "";
        public string DVegaString = "";
        public string DThetaString = "";
        public string DRhoString = "";
        public string DCharmString = "";
        public string DVannaString = "";
        public string PctDVannaString = "";
        public string DVommaString = "";
        public string DSpeedString = "";
        public string DZommaString = "";
        public string TheoPnLString = "";
        public string FloatProfitByDateString = "";
        public string TimeValueString = "";
        public string RiskGroup = "";
        public string Key = "";
        public Visibility RowVisibility = Visibility.Visible;
        public int RowHeight = 0;
        /// <summary>
        /// Decimals start at 0M, so a row whose Greeks were never set adds nothing to a total.
        /// </summary>
        public decimal DDelta = 0M;
        public decimal DGamma = 0M;
        public decimal PctDGamma = 0M;
        public decimal DVega = 0M;
        public decimal DTheta = 0M;
        public decimal DRho = 0M;
        public decimal DCharm = 0M;
        public decimal DVanna = 0M;
        public decimal PctDVanna = 0M;
        public decimal DVomma = 0M;
        public decimal DSpeed = 0M;
        public decimal DZomma = 0M;
        public bool bIsTotal = false;
    }

    /// <summary>
    /// Group totals of a risk group (PositionSumDataViewModel).
    /// </summary>
    public class PositionSumData
    {
        /// <summary>
        /// Same numeric fields as PositionData without the text, so a total can be built by adding
        /// field by field.
        /// </summary>
        public int Quantity = 0;
        public decimal DDelta = 0M;
        public decimal DGamma = 0M;
        public decimal PctDGamma = 0M;
        public decimal DVega = 0M;
        public decimal DTheta = 0M;
        public decimal DRho = 0M;
        public decimal DCharm = 0M;
        public decimal DVanna = 0M;
        public decimal PctDVanna = 0M;
        public decimal DVomma = 0M;
        public decimal DSpeed = 0M;
        public decimal DZomma = 0M;
    }

    /// <summary>
    /// Show-open / show-close filter flags (CheckboxViewModel).
    /// </summary>
    public class CheckBoxData
    {
        public bool IsShowOpen;
        public bool IsShowClose;
    }

    /// <summary>
    /// One risk-group entry of the combo box (ComboBoxDataViewModel).
    /// </summary>
    public class ComboBoxData
    {
        public string AccountName;
    }

    /// <summary>
    /// Name and visibility flag for one grid column in the column settings.
    /// </summary>
    internal class ColumnSettingData
    {
        /// <summary>
        /// The class is internal, so only this assembly can use it, unlike the other classes here.
        /// </summary>
        public string Name;
        public bool Check;
    }
}
