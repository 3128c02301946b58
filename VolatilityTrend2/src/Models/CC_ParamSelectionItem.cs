/*
 * Pairs a display name with a string value for one selectable parameter, with no change
 * notification.
 */
using Prism.Mvvm;

namespace VolatilityTrend2.Models
{
    public class CC_ParamSelectionItem
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public CC_ParamSelectionItem(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }
}
