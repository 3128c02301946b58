/*
 * Reads typed values from Json.NET objects, falling back to a caller default when the object is
 * null or the key is absent. The parse helpers return an empty container instead of throwing, so
 * chaining them with the getters yields defaults for bad input.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace VolatilityTrend2.Utilities
{
    public static class JsonHelper
    {
        #region json 轉換
        public static string GetSafeJsonStringData(JObject objData, string strKey, string strDefault = "")
        {
            //判斷JObject的key是否存在
            if (objData != null && objData[strKey] != null)
            {
                return (string)objData[strKey];
            }

            return strDefault;
        }

        public static int GetSafeJsonIntegerData(JObject objData, string strKey, int iDefault = 0)
        {
            //判斷JObject的key是否存在
            if (objData != null && objData[strKey] != null)
            {
                // The explicit cast converts through Json.NET and throws when the value cannot
                // convert, such as text "abc" for int. The boolean getter behaves the same way.
                // Only the enum getter catches.
                return (int)objData[strKey];
            }

            return iDefault;
        }

        public static bool GetSafeJsonBooleanData(JObject objData, string strKey, bool bDefault = false)
        {
            //判斷JObject的key是否存在
            if (objData != null && objData[strKey] != null)
            {
                return (bool)objData[strKey];
            }

            return bDefault;
        }

        public static T GetSafeJsonEnumData<T>(JObject objData, string strKey, T enumDefault)
        {
            //判斷JObject的key是否存在
            if (objData != null && objData[strKey] != null)
            {
                try
                {
                    // Parses a member name or numeric text using enumDefault's runtime type. Names
                    // are matched case-sensitively, and any failure returns the default.
                    return (T)Enum.Parse(enumDefault.GetType(), (string)objData[strKey]);
                }
                catch
                {

                }
            }

            return enumDefault;
        }

        public static JObject TryParseJObject(string strJson)
        {
            try
            {
                return JObject.Parse(strJson);
            }
            catch
            {
                // Invalid or null JSON becomes an empty JObject, so later key lookups fall back to
                // their defaults.
                return new JObject();
            }
        }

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
        #endregion
    }
}
