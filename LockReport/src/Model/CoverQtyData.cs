/*
 * Plain field holder for one cover-quantity row: account, symbol and the two quantities, each kept
 * both as an integer and as display text.
 */
using LockReport.ViewModels;
using System;

namespace LockReport.Model
{
    public class CoverQtyData
    {
        public String RowTitle;
        public String BrokerAccount;
        public String Symbol;
        public Int32 EnableCoverQty;
        public String EnableCoverQtyString;
        public Int32 EnableStk;
        public String EnableStkString;
        public String ShowAccount;
        public String ProductName;
        public String Product;
    }
}
