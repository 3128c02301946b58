/*
 * Treats two MarginData entries as equal when their BrokerID and Account match, letting hashed
 * collections key margin rows per broker account.
 */
using System.Collections.Generic;


namespace Order
{
    class MarginDataComparer : IEqualityComparer<MarginData>
    {
        public bool Equals(MarginData x, MarginData y)
        {
            return x.BrokerID + "-" + x.Account == y.BrokerID + "-" + y.Account;
        }

        public int GetHashCode(MarginData report)
        {
            if (report == null)
                return 0;
            int hashCode = report.BrokerID.GetHashCode();
            int hashCode2 = report.Account.GetHashCode();
            // XOR of the two field hashes; a null report hashes to 0.
            return hashCode ^ hashCode2;
        }
    }
}
