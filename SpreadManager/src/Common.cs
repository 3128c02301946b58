using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;

namespace SpreadManager
{
    public static class Common
    {
        public static void ModifySpreadName(SpreadItem item)
        {
            // The path is resolved once and cached: the OrderSpread.ini beside the entry program that the list, the setting window and the spread order window (SpreadTrade) use.
            if (String.IsNullOrEmpty(file))
            {
                file = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\OrderSpread.ini";
            }
                
            // Only an existing file is updated. Without it the rename is not saved and no file is
            // created.
            if (System.IO.File.Exists(file))
            {
                TCoreAPI.Util.WriteString(item.Guid, "Name", item.Name.ToString(), file, "utf-8");
            }
        }

        public static string file="";
        public static List<TradingAccount> list_tradingAccount = new List<TradingAccount>();

    }
}
