/*
 * Plain data holders for the combination-position screen: PositionData carries one row's raw
 * numbers beside the display strings shown for them, CombPositionModel keeps the observable row
 * list, and ColumnSettingData pairs a column name with a check flag. None of these types has
 * logic, so whoever fills a row must keep each number and its Show string in step.
 */
namespace CombPositionModule.Models
{
    using Puzzle.Predefine.Domains.Services.Order;
    using global::CombPositionModule.ViewModels;
    using System.Collections.ObjectModel;

    public class PositionData
    {
        public string BrokerID = "";
        public string AccountID = "";
        /// <summary>
        /// Untyped slot for an attached object that starts null, so readers must check it before
        /// casting.
        /// </summary>
        public object dataObj = null;
        /// <summary>
        /// Every Show field starts at "-", so a row that was never filled shows a dash rather than
        /// a blank or a zero.
        /// </summary>
        public string ShowAccount = "-";
        public string ShowOptCombCodeString = "-";
        public string ShowProductShowName = "-";
        public string ShowOptCombID = "-";
        public string Symbol;                       //商品
        public BSType BSType = BSType.NA;           //买卖別
        public string ShowQuantity = "-";           //数量
        public string ShowSumLongQty = "-";
        public string ShowSumShortQty = "-";
        public string ShowUsedMargin = "-";         //原始保证金
        public string ShowSplitMargin = "-";        //拆分保证金
        public int Quantity = 0;                    //数量
        public int SumLongQty = 0;                  //总多仓
        public int SumShortQty = 0;                 //总空仓
        public decimal UsedMargin = 0M;             //原始保证金
        public decimal SplitMargin = 0M;            //拆分保证金
        public string OptCombID = "";               //策略代码
        public string OptCombCode = "";             //策略标准码
        public string HedgeFlag = "";               //避险码
        public string HedgeFlag2 = "";              //拆分避险码

        /// <summary>
        /// Each Greek is held twice, as display text here and as a decimal below, and nothing in
        /// this class keeps the two in step.
        /// </summary>
        public string DDeltaString = "";            //Delta
        public string DGammaString = "";            //Gamma
        public string DThetaString = "";            //Theta
        public string DVegaString = "";             //Vega
        public string DRhoString = "";              //Rho
        public string DCharmString = "";            //Charm
        public string DVannaString = "";            //Vanna
        public string DVommaString = "";            //Vomma
        public string DSpeedString = "";            //Speed
        public string DZommaString = "";            //Zomma
        public decimal DDelta = 0M;                 //Delta
        public decimal DGamma = 0M;                 //Gamma
        public decimal DTheta = 0M;                 //Theta
        public decimal DVega = 0M;                  //Vega
        public decimal DRho = 0M;                   //Rho
        public decimal DCharm = 0M;                 //Charm
        public decimal DVanna = 0M;                 //Vanna
        public decimal DVomma = 0M;                 //Vomma
        public decimal DSpeed = 0M;                 //Speed
        public decimal DZomma = 0M;                 //Zomma
    }

    public class CombPositionModel
    {
        /// <summary>
        /// ObservableCollection raises CollectionChanged on add, remove and clear, so a list bound
        /// to listPositon redraws without any extra notification.
        /// </summary>
        public ObservableCollection<PositionDataViewModel> listPositon = new ObservableCollection<PositionDataViewModel>();
    }

    internal class ColumnSettingData
    {
        public string Name;
        public bool Check;
    }
}
