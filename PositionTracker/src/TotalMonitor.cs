/*
 * Stores display settings as public fields with defaults, and copies them through Clone. There are
 * two parallel sets of 26 on/off flags (prefixes C and S), 26 decimal values defaulting to 100.00,
 * a smaller set of 15 L-prefixed decimals defaulting to -100.00, and one red brush per decimal.
 * The flags, decimals and brushes line up only by shared name suffixes. Nothing in this class
 * reads, compares or validates these values, and no state changes except through direct field
 * writes.
 */
using System;
using System.Windows.Media;

namespace PositionTracker;

/// <summary>
/// Callers usually copy settings through ICloneable.Clone, which returns object, so the result must
/// be cast back to TotalMonitor.
/// </summary>
public class TotalMonitor : ICloneable
{
    #region 用户偏好
    /// <summary>
    /// This is the only field without an initializer, so it starts as false; Clone copies it by
    /// value.
    /// </summary>
    public bool isNeedSave;
    #endregion
    #region 合约Delta设置
    /// <summary>
    /// These 26 flags all start false. Each one pairs by suffix with a decimal and a brush below,
    /// for example CDDelta with DDelta and DDeltaC, or CProfitTdProfit with ProfitTdProfit and
    /// ProfitTdProfitC.
    /// </summary>
    public bool CDDelta = false;
    public bool CDGamma = false;
    public bool CDTheta = false;
    public bool CDVega = false;
    public bool CDRho = false;
    public bool COpenPL = false;
    public bool COpenPLByTrade = false;
    public bool CTimeValue = false;
    public bool CLongTimeValue = false;
    public bool CShortTimeValue = false;
    public bool CTheta_LongTimeValue = false;
    public bool CTheta_ShortTimeValue = false;
    public bool CTheoryPL = false;
    public bool CTrialPL = false;
    public bool CTdProfit = false;
    public bool CFloatProfitByDate = false;
    public bool CTodayProfit = false;
    public bool CCloseProfitByTrade = false;
    public bool CTdBSPnL = false;
    public bool CTheoyPNL = false;
    public bool CYdOrgPnL = false;
    public bool CProfitOpenPL = false;
    public bool CProfitOpenPLByTrade = false;
    public bool CProfitTheoryPL = false;
    public bool CProfitTrialPL = false;
    public bool CProfitTdProfit = false;
    #endregion
    #region 品种Delta设置
    /// <summary>
    /// These flags repeat the C list one for one with the same suffixes, in the same order, and
    /// also start false. Any new metric added to one list needs a matching entry in the other list,
    /// and in the decimal and brush blocks, to keep the pairing.
    /// </summary>
    public bool SDDelta = false;
    public bool SDGamma = false;
    public bool SDTheta = false;
    public bool SDVega = false;
    public bool SDRho = false;
    public bool SOpenPL = false;
    public bool SOpenPLByTrade = false;
    public bool STimeValue = false;
    public bool SLongTimeValue = false;
    public bool SShortTimeValue = false;
    public bool STheta_LongTimeValue = false;
    public bool STheta_ShortTimeValue = false;
    public bool STheoryPL = false;
    public bool STrialPL = false;
    public bool STdProfit = false;
    public bool SFloatProfitByDate = false;
    public bool STodayProfit = false;
    public bool SCloseProfitByTrade = false;
    public bool STdBSPnL = false;
    public bool STheoyPNL = false;
    public bool SYdOrgPnL = false;
    public bool SProfitOpenPL = false;
    public bool SProfitOpenPLByTrade = false;
    public bool SProfitTheoryPL = false;
    public bool SProfitTrialPL = false;
    public bool SProfitTdProfit = false;
    #endregion
    #region 合约
    /// <summary>
    /// All 26 values start at 100.00m. Because decimal keeps its scale, these print as "100.00"
    /// rather than "100".
    /// </summary>
    public decimal DDelta = 100.00m;
    public decimal DGamma = 100.00m;
    public decimal DTheta = 100.00m;
    public decimal DVega = 100.00m;
    public decimal DRho = 100.00m;
    public decimal OpenPL = 100.00m;
    public decimal OpenPLByTrade = 100.00m;
    public decimal TimeValue = 100.00m;
    public decimal LongTimeValue = 100.00m;
    public decimal ShortTimeValue = 100.00m;
    public decimal Theta_LongTimeValue = 100.00m;
    public decimal Theta_ShortTimeValue = 100.00m;
    public decimal TheoryPL = 100.00m;
    public decimal TrialPL = 100.00m;
    public decimal TdProfit = 100.00m;
    public decimal FloatProfitByDate = 100.00m;
    public decimal TodayProfit = 100.00m;
    public decimal CloseProfitByTrade = 100.00m;
    public decimal TdBSPnL = 100.00m;
    public decimal TheoyPNL = 100.00m;
    public decimal YdOrgPnL = 100.00m;
    public decimal ProfitOpenPL = 100.00m;
    public decimal ProfitOpenPLByTrade = 100.00m;
    public decimal ProfitTheoryPL = 100.00m;
    public decimal ProfitTrialPL = 100.00m;
    public decimal ProfitTdProfit = 100.00m;
    #endregion

    #region 相对合约
    /// <summary>
    /// These 15 values start at -100.00m and cover only a subset of the 26 names above.
    /// OpenPLByTrade, the two Theta_ values, TheoryPL, TrialPL, TdProfit and the five Profit values
    /// have no L counterpart here.
    /// </summary>
    public decimal LDDelta = -100.00m;
    public decimal LDGamma = -100.00m;
    public decimal LDTheta = -100.00m;
    public decimal LDVega = -100.00m;
    public decimal LDRho = -100.00m;
    public decimal LOpenPL = -100.00m;
    public decimal LTimeValue = -100.00m;
    public decimal LLongTimeValue = -100.00m;
    public decimal LShortTimeValue = -100.00m;
    public decimal LFloatProfitByDate = -100.00m;
    public decimal LTodayProfit = -100.00m;
    public decimal LCloseProfitByTrade = -100.00m;
    public decimal LTdBSPnL = -100.00m;
    public decimal LTheoyPNL = -100.00m;
    public decimal LYdOrgPnL = -100.00m;
    #endregion
    #region 合约
    /// <summary>
    /// Each field gets its own new brush instance, so changing one field's Color does not affect
    /// another field in the same object. These brushes are not frozen, so under WPF rules they
    /// belong to the thread that created this object.
    /// </summary>
    public SolidColorBrush DDeltaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush DGammaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush DThetaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush DVegaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush DRhoC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush OpenPLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush OpenPLByTradeC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush TimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LongTimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush ShortTimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush Theta_LongTimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush Theta_ShortTimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush TheoryPLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush TrialPLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush TdProfitC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush FloatProfitByDateC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush TodayProfitC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush CloseProfitByTradeC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush TdBSPnLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush TheoyPNLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush YdOrgPnLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush ProfitOpenPLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush ProfitOpenPLByTradeC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush ProfitTheoryPLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush ProfitTrialPLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush ProfitTdProfitC = new SolidColorBrush(Colors.Red);
    #endregion

    #region 相对
    /// <summary>
    /// These 15 brushes match the 15 L decimals by name, with a C suffix added, and also start red
    /// as separate instances.
    /// </summary>
    public SolidColorBrush LDDeltaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LDGammaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LDThetaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LDVegaC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LDRhoC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LOpenPLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LTimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LLongTimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LShortTimeValueC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LFloatProfitByDateC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LTodayProfitC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LCloseProfitByTradeC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LTdBSPnLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LTheoyPNLC = new SolidColorBrush(Colors.Red);
    public SolidColorBrush LYdOrgPnLC = new SolidColorBrush(Colors.Red);
    #endregion
    /// <summary>
    /// The object-initializer form sets Color after construction, which gives the same color as
    /// passing Colors.Black to the constructor.
    /// </summary>
    public SolidColorBrush Black = new SolidColorBrush
    {
        Color = Colors.Black
    };
    public SolidColorBrush White = new SolidColorBrush
    {
        Color = Colors.White
    };

    /// <summary>
    /// MemberwiseClone makes a shallow copy. The bool and decimal fields are copied by value and
    /// change independently. Every brush field in the clone points to the same brush as the
    /// original, so clone.DDeltaC.Color = x also recolors the original. Assigning a new brush to
    /// clone.DDeltaC affects only the clone.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }
}
