using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace I4Framework
{
    /// <summary>
    /// The request the app manager hands to its web page's script (window.icopyFileToString / icopyStringToFile):
    /// what to do (type), where, and the data of the call (plain, plain2 and the json entries), as one JSON object.
    /// </summary>
    public class LocationInfo
    {
        public int type;
        public int x;
        public int y;
        public int lParam;
        public int wParam;
        public string plain = "";
        public string plain2 = "";
        public Dictionary<string, object> json = new Dictionary<string, object>();

        public string ToJson()
        {
            return new JavaScriptSerializer().Serialize(this);
        }
    }

    public static partial class Func
    {
        public static LocationInfo CreateLocationInfo(int type, int x, int y, int lParam, int wParam)
        {
            return new LocationInfo { type = type, x = x, y = y, lParam = lParam, wParam = wParam };
        }
    }
}
