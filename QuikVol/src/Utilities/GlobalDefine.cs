using System.Reflection;

namespace QuikVol.Utilities
{
  static class GlobalDefine
  {
    /// <summary>
    /// GetIVTypeByLineName matches line names with Contains. The delta constants are matched as
    /// they stand; the others are matched through T translation.
    /// </summary>
    public const string IV_TYPE_10D_PUT = "10D Put";
    public const string IV_TYPE_25D_PUT = "25D Put";
    public const string IV_TYPE_ATM = "ATM";
    public const string IV_TYPE_25D_CALL = "25D Call";
    public const string IV_TYPE_10D_CALL = "10D Call";
    public const string IV_TYPE_CRIV1 = "CRIV1";
    public const string IV_TYPE_CRIV2 = "CRIV2";
    public const string IV_TYPE_CIIV1 = "CIIV1";
    public const string IV_TYPE_CIIV2 = "CIIV2";
    public const string IV_TYPE_CIIV3 = "CIIV3";
    public const string IV_TYPE_PRIV1 = "PRIV1";
    public const string IV_TYPE_PRIV2 = "PRIV2";
    public const string IV_TYPE_PIIV1 = "PIIV1";
    public const string IV_TYPE_PIIV2 = "PIIV2";
    public const string IV_TYPE_PIIV3 = "PIIV3";

    /// <summary>
    /// AdapterForFreeATM's ATM series: the ".ATM" leg symbols, their strike-up and strike-down
    /// variants (the last dot part of the symbol, shown with underscores as spaces) and the
    /// menu names of the three.
    /// </summary>
    public const string ATM_DISPLAY_NAME = "ATM";
    public const string ATM_STRIKE_UP = "ATM_UP";
    public const string ATM_STRIKE_DOWN = "ATM_DOWN";
    public const string ATM_STRIKE_UP_DISPLAY_NAME = "ATM UP";
    public const string ATM_STRIKE_DOWN_DISPLAY_NAME = "ATM DOWN";

    public static decimal TCORE_PRICE
    {
      get
      {
        return 10000000000;
      }
    }
    public static string SPREAD_HEADER 
    { 
      get
      {
        // GetColor strips this prefix from symbols before parsing them for IATMChart adapters.
        return "TC.SP.Algo.QuikVol.Spreads.";
      }
    }
    /// <summary>
    /// Resolved once, next to the entry executable.
    /// </summary>
    public static string USER_SETTING_PATH { get; } = 
        System.IO.Path.GetDirectoryName(
            Assembly.GetEntryAssembly().Location) + "\\" + "UserSetting.ini";
  }
}
