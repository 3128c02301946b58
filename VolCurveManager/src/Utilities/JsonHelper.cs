using Newtonsoft.Json.Linq;
using System;
using VolCurveManager.Enums;

namespace VolCurveManager.Utilities
{
    /// <summary>
    /// Json 的輔助類別
    /// </summary>
    internal static class JsonHelper
    {
        /// <summary>
        /// 取得字串
        /// </summary>
        /// <param name="objData">目標的 JObject</param>
        /// <param name="strKey">取值的 Key</param>
        public static string GetSafeJsonStringData(JObject objData, string strKey, string strDefault = "")
        {
            // A missing key or null object yields the default. A value that does not convert still
            // throws, because the cast is not caught.
            if (objData != null && objData[strKey] != null)
            {
                return (string)objData[strKey];
            }

            return strDefault;
        }

        /// <summary>
        /// 取得雙精確度
        /// </summary>
        /// <param name="objData">目標的 JObject</param>
        /// <param name="strKey">取值的 Key</param>
        public static double GetSafeJsonDoubleData(JObject objData, string strKey, double dDefault = 0)
        {
            if (objData != null && objData[strKey] != null)
            {
                return (double)objData[strKey];
            }

            return dDefault;
        }

        /// <summary>
        /// 取得整數
        /// </summary>
        /// <param name="objData">目標的 JObject</param>
        /// <param name="strKey">取值的 Key</param>
        public static int GetSafeJsonIntegerData(JObject objData, string strKey, int iDefault = 0)
        {
            if (objData != null && objData[strKey] != null)
            {
                return (int)objData[strKey];
            }

            return iDefault;
        }

        /// <summary>
        /// 取得布林值
        /// </summary>
        /// <param name="objData">目標的 JObject</param>
        /// <param name="strKey">取值的 Key</param>
        public static bool GetSafeJsonBooleanData(JObject objData, string strKey, bool bDefault = false)
        {
            if (objData != null && objData[strKey] != null)
            {
                return (bool)objData[strKey];
            }

            return bDefault;
        }

        /// <summary>
        /// 取得陣列
        /// </summary>
        /// <param name="objData">目標的 JObject</param>
        /// <param name="strKey">取值的 Key</param>
        public static JArray GetSafeJsonArrayData(JObject objData, string strKey)
        {
            if (objData != null && objData[strKey] != null)
            {
                // A key that holds something other than an array gives null, not an empty JArray.
                return objData[strKey] as JArray;
            }

            return new JArray();
        }

        /// <summary>
        /// 取得枚舉
        /// </summary>
        /// <param name="objData">目標的 JObject</param>
        /// <param name="strKey">取值的 Key</param>
        public static T GetSafeJsonEnumData<T>(JObject objData, string strKey, T enumDefault)
        {
            if (objData != null && objData[strKey] != null)
            {
                try
                {
                    // The enum type comes from enumDefault's runtime type. A name that is unknown
                    // or not a string falls back to the default.
                    return (T)Enum.Parse(enumDefault.GetType(), (string)objData[strKey]);
                }
                catch
                {
                }
            }

            return enumDefault;
        }

        /// <summary>
        /// 解析 JObject
        /// </summary>
        /// <param name="strJson">來源資料</param>
        public static JObject TryParseJObject(this string strJson)
        {
            // Invalid or null input gives an empty JObject, so callers cannot tell a parse failure
            // from "{}".
            try
            {
                return JObject.Parse(strJson);
            }
            catch
            {
                return new JObject();
            }
        }

        /// <summary>
        /// 解析 JArray
        /// </summary>
        /// <param name="strJson">來源資料</param>
        public static JArray TryParseJArray(string strJson)
        {
            try
            {
                return JArray.Parse(strJson);
            }
            catch
            {
                return new JArray();
            }
        }
    }
}
