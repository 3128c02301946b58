/*
 * Reads a setting from a string dictionary and falls back to a caller-supplied default instead of
 * throwing when the key is absent.
 */
using System.Collections.Generic;


namespace StockQuote
{
    internal static class Global
    {

        /// <summary>
        /// 安全讀取KEY值
        /// </summary>
        /// <param name="mapSetting">字典</param>
        /// <param name="strKey">字串資料</param>
        /// <param name="strDefault">string型態的預設值，若KEY不存在或值不存在時傳回此值</param>
        /// <returns>數值</returns>
        public static string GetSafeMapData(Dictionary<string, string> mapSetting, string strKey, string strDefault)
        {
            // A key that is present with a null value returns null, not the default. Only a
            // missing key yields strDefault.
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }
            else
            {
                return strDefault;
            }
        }
    }
}
