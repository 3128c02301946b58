// Stand-in for the trading core's COM API (interop library TCTradeWrapperAPILib): the report objects the trade
// connection fills in GetReportData, from the orders and fills it keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace TCTradeWrapperAPILib
{
    internal static class ReportFiller
    {
        /// <summary>Sets each property named in the values (converted to its type) and keeps every value as an item.</summary>
        internal static void Fill(object target, Dictionary<string, object> items, Dictionary<string, object> values)
        {
            items.Clear();
            foreach (KeyValuePair<string, object> value in values)
            {
                items[value.Key] = value.Value;
                PropertyInfo property = target.GetType().GetProperty(value.Key);
                if (property == null || !property.CanWrite) continue;
                object converted = value.Value;
                Type type = property.PropertyType;
                if (converted != null && type != typeof(object) && !type.IsInstanceOfType(converted))
                {
                    try { converted = Convert.ChangeType(converted, type, CultureInfo.InvariantCulture); }
                    catch (FormatException) { continue; }
                    catch (InvalidCastException) { continue; }
                }
                property.SetValue(target, converted, null);
            }
        }

        /// <summary>An item by name as text ("" when the report has none); "ClearAllData" empties the report.</summary>
        internal static string Item(object target, Dictionary<string, object> items, object key)
        {
            string name = Convert.ToString(key, CultureInfo.InvariantCulture);
            if (name == "ClearAllData")
            {
                foreach (PropertyInfo property in target.GetType().GetProperties())
                {
                    if (property.CanWrite && property.GetIndexParameters().Length == 0)
                    {
                        property.SetValue(target, property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null, null);
                    }
                }
                items.Clear();
                return "";
            }
            object value;
            return items.TryGetValue(name, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : "";
        }
    }

    public partial class RPTExecutionReport
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        internal void Fill(Dictionary<string, object> values) { ReportFiller.Fill(this, _items, values); }

        public string GetItemData(object a0) { return ReportFiller.Item(this, _items, a0); }
    }

    public partial class RptFilledOrder
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        internal void Fill(Dictionary<string, object> values) { ReportFiller.Fill(this, _items, values); }

        public string GetItemData(object a0) { return ReportFiller.Item(this, _items, a0); }
    }

    public partial class RPTReports
    {
        internal readonly List<string> ReportIDs = new List<string>();

        public int Count { get { return ReportIDs.Count; } }

        public string GetReportID(object a0)
        {
            int index = Convert.ToInt32(a0, CultureInfo.InvariantCulture);
            return index >= 0 && index < ReportIDs.Count ? ReportIDs[index] : "";
        }
    }
}
