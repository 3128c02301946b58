namespace PositionModule.DataStruct
{
    /// <summary>
    /// The widget's saved layout (PositionView.GetSettingString/SetSettingString, as JSON): the tag, the
    /// close-percent choice and the grouping.
    /// </summary>
    public class LayoutSave
    {
        public object Tag { get; set; }
        public int ClosePercentSelectedIndex { get; set; }
        public PositionGroupingTypeEnum SelectedPositionGroupingType { get; set; }
    }
}
