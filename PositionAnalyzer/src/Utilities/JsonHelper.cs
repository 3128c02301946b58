/*
 * Reads typed values from a JObject by key, returning a caller-chosen default when the object is
 * null or the key is absent, and parses JSON text into a JObject or JArray, returning an empty one
 * when parsing fails.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PositionAnalyzer.Utilities
{
    internal static class JsonHelper
    {
        public static string GetSafeJsonStringData(JObject objData, string strKey, string strDefault = "")
        {
            if (objData != null && objData[strKey] != null)
            {
                // A present key is converted directly, so a token that cannot become the target
                // type throws here instead of yielding the default; only the enum reader catches
                // conversion errors.
                return (string)objData[strKey];
            }

            return strDefault;
        }

        public static int GetSafeJsonIntegerData(JObject objData, string strKey, int iDefault = 0)
        {
            if (objData != null && objData[strKey] != null)
            {
                return (int)objData[strKey];
            }

            return iDefault;
        }

        public static bool GetSafeJsonBooleanData(JObject objData, string strKey, bool bDefault = false)
        {
            if (objData != null && objData[strKey] != null)
            {
                return (bool)objData[strKey];
            }

            return bDefault;
        }

        public static T GetSafeJsonEnumData<T>(JObject objData, string strKey, T enumDefault)
        {
            if (objData != null && objData[strKey] != null)
            {
                try
                {
                    // The enum type comes from the default's runtime type, and any parse failure,
                    // such as an unknown member name, falls back to enumDefault.
                    T enumValue = (T)Enum.Parse(enumDefault.GetType(), (string)objData[strKey]);
                    return enumValue;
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
                JObject objJObject = JObject.Parse(strJson);
                return objJObject;
            }
            catch
            {
            }

            // Invalid or null text, or text whose root is not an object, gives an empty JObject
            // rather than null, so callers can index the result without a null check.
            return new JObject();
        }

        public static JArray TryParseJArray(string strJson)
        {
            try
            {
                JArray objJArray = JArray.Parse(strJson);
                return objJArray;
            }
            catch
            {
            }

            // Likewise any failure gives an empty JArray.
            return new JArray();
        }
    }
}
