/*
 * Holds one order record for display as public text fields. Values not yet known start as "-",
 * while identifiers, stamp and message type start as null and SegType starts at 0.
 */
using System;

namespace OptionLottery.Models
{


    public class OrderData
    {


        public string Symbol;


        public string Date = "-";
        public string Time = "-";


        public string OrderPrice = "-";
        public string Qty = "-";


        public string Result = "-";
        public string Action = "-";


        public string Stamp;


        public int SegType;


        public string StrategyType;


        public string StrategyID;
        public string StrategySN;
        public string MsgType;


        public string ShowStrategyID;


    }
}
