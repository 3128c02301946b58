// Stand-in for the trading core's COM API (interop library TCTradeWrapperAPILib): the feed side of the account
// data. No account, position or margin is made up: they reach the program only once a test (or another caller)
// puts them in here, and then come back through GetAccountData and the items' getters.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TCTradeWrapperAPILib
{
    public partial class CTCTradeAPIEx
    {
        private readonly Dictionary<string, List<object>> _accountData = new Dictionary<string, List<object>>();

        private static string AccountDataKey(object type, object accountMask)
        {
            return Convert.ToString(type, CultureInfo.InvariantCulture) + "|" + Convert.ToString(accountMask, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Feed: one row of account data (an ADIAccount, ADIPosition, ADIMargin ... of the given data type) for an
        /// account mask, as the trade server would send it; raises OnAccountUpdate with the new row count.
        /// </summary>
        public void FeedAccountData(int type, string accountMask, object item)
        {
            int count;
            lock (_accountData)
            {
                List<object> rows;
                string key = AccountDataKey(type, accountMask);
                if (!_accountData.TryGetValue(key, out rows)) _accountData[key] = rows = new List<object>();
                rows.Add(item);
                count = rows.Count;
            }
            OnAccountUpdate?.Invoke(type, accountMask, count);
        }

        /// <summary>Copies row <c>a1</c> of the data fed for type <c>a0</c> and mask <c>a2</c> into <c>a3</c>; 1 when there is one, 0 otherwise.</summary>
        public int GetAccountData(object a0, object a1, object a2, object a3)
        {
            lock (_accountData)
            {
                List<object> rows;
                int index = Convert.ToInt32(a1, CultureInfo.InvariantCulture);
                if (!_accountData.TryGetValue(AccountDataKey(a0, a2), out rows) || index < 0 || index >= rows.Count) return 0;
                if (rows[index] == null || a3 == null || rows[index].GetType() != a3.GetType()) return 0;
                Store.CopyTo(rows[index], a3);
                return 1;
            }
        }
    }

    public partial class ADIAccount
    {
        /// <summary>Feed: the value a getter (e.g. "GetStringItem") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class ADIPosition
    {
        /// <summary>Feed: the value a getter (e.g. "GetItemVal", "GetItemData") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class ADIMargin
    {
        /// <summary>Feed: the value GetItemData gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class ADIExerciseStatus
    {
        /// <summary>Feed: the value GetItemData gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class adiCombinationOrderItem
    {
        /// <summary>Feed: the value GetItemData gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }

    public partial class RptSpreadOrder
    {
        /// <summary>Feed: the value a getter (e.g. "GetItemValue", "GetItemString") gives for the given arguments.</summary>
        public void FeedValue(string getter, object value, params object[] args) { Store.Put(this, getter, value, args); }
    }
}
